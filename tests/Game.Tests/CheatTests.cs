/*
 * Exercises the developer cheat keys handled by CheatCode, GenerateRandomWeapon and CheatCodeCam
 * in a freshly reset world. Each test builds the objects a scene would hold, presses keys through
 * StandIn, advances frames with Step or Run, and then checks the active scene, GameManager state,
 * spawned transforms or which objects are active. Every test ends by requiring that no exception
 * was recorded. The Weapon helper supplies one ItemData per WeaponType, each with a pickup prefab,
 * for the generator's four family arrays.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// Issue: menus, options and input — the developer cheats and the free camera.
public class CheatTests
{
    /// <summary>
    /// Scene names in the order the function keys are expected to load them: F1 loads the first
    /// entry and F6 the last.
    /// </summary>
    private static readonly string[] Scenes = { "MenuRescale", "Merge", "Zone Prof", "Zone Obj1", "Zone Parcours qui va faire quoi mtn", "Sous L'ocean" };

    [Fact]
    public void FunctionKeysLoadTheirScenes()
    {
        World.Reset();
        World.Player(out _);
        // "Game" is placed first so the cheat scenes follow it; the loop below still indexes
        // Scenes directly by i.
        StandIn.SetScenes(new[] { "Game" }.Concat(Scenes).ToArray());
        for (int i = 0; i < Scenes.Length; i++)
        {
            // A CheatCode is added on every pass so that one exists in whichever scene is active
            // when the next key is pressed.
            new GameObject("CheatCode").AddComponent<CheatCode>();
            // Worked example: i = 0 presses "<Keyboard>/f1" and expects "MenuRescale", and i = 5
            // presses f6 and expects "Sous L'ocean".
            StandIn.Press("<Keyboard>/f" + (i + 1));
            StandIn.Step();
            Assert.Equal(Scenes[i], SceneManager.GetActiveScene().name);
        }
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void CheatsGiveTheWatchXpAndARandomWeaponOfEachFamily()
    {
        World.Reset();
        World.Player(out _);
        var generator = new GameObject("GenerateRandomWeapon").AddComponent<GenerateRandomWeapon>();
        // Each family array holds exactly one template, so whatever the generator picks at random
        // within a family is known in advance.
        generator.meleeWeapon = new[] { Weapon(WeaponType.Melee) };
        generator.rifleWeapon = new[] { Weapon(WeaponType.Rifle) };
        generator.pistolWeapon = new[] { Weapon(WeaponType.Pistol) };
        generator.shotGunWeapon = new[] { Weapon(WeaponType.ShotGun) };
        new GameObject("CheatCode").AddComponent<CheatCode>();
        // The watch is cleared first so the assertion after F7 shows the cheat sets it.
        GameManager.Instance.hasWatch = false;
        // This step lets the new components run their first frame before any key is pressed.
        StandIn.Step();

        // F7 and numpad plus are pressed in the same frame; together they are expected to grant
        // the watch and set currentXP to exactly 100.
        StandIn.Press("<Keyboard>/f7");
        StandIn.Press("<Keyboard>/numpadPlus");
        StandIn.Step();
        Assert.True(GameManager.Instance.hasWatch);
        Assert.Equal(100, GameManager.Instance.currentXP);

        // Each of F9 to F12 is expected to spawn one weapon drop as a child of the generator, in
        // the order the keys are pressed.
        foreach (string key in new[] { "f9", "f10", "f11", "f12" })
        {
            StandIn.Press("<Keyboard>/" + key);
            StandIn.Step();
        }
        Transform camera = Camera.main.transform;
        Assert.Equal(4, generator.transform.childCount);
        for (int i = 0; i < 4; i++)
        {
            Transform drop = generator.transform.GetChild(i);
            // Every drop is expected two units in front of the main camera, along its forward
            // vector.
            Assert.Equal(camera.position + camera.forward * 2f, drop.position);
            WeaponPickup pickup = drop.GetComponentInChildren<WeaponPickup>();
            // Child i must carry the family whose WeaponType value is i, so the four keys follow
            // the enum's order.
            Assert.Equal((WeaponType)i, pickup.itemData.weaponType);
            // The pickup's item data must be a different object from the rifle template.
            Assert.NotSame(generator.rifleWeapon[0], pickup.itemData);
        }
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void NumpadZeroSwapsToAFreeCameraAndBack()
    {
        World.Reset();
        PlayerController player = World.Player(out _);
        var hud = new GameObject("PlayerUI").AddComponent<PlayerUI>();
        GameObject ammo = Program.Child("Ammo", hud.transform).gameObject;
        hud.UIElements = new[] { ammo };
        // The cheat camera's view is a child holding a Camera, and after the first step it must be
        // inactive.
        var cheatCam = new GameObject("CheatCam").AddComponent<CheatCodeCam>();
        GameObject view = Program.Child("Camera", cheatCam.transform).gameObject;
        view.AddComponent<Camera>();
        StandIn.Step();
        Assert.False(view.activeSelf);
        Vector3 start = player.transform.position;

        StandIn.Press("<Keyboard>/numpad0");
        StandIn.Step();
        // After the toggle, both the player and the HUD element are hidden, and the free camera
        // starts at the player's position.
        Assert.False(player.gameObject.activeSelf || ammo.activeSelf);
        Assert.True(view.activeSelf);
        Assert.Equal(start, cheatCam.transform.position);
        StandIn.Hold("<Keyboard>/w");
        // Holding W for one simulated second should move about 10 units along +z; the 9.5 to 10.5
        // range allows for frame timing.
        StandIn.Run(1f);
        StandIn.Release("<Keyboard>/w");
        StandIn.Step();
        Assert.InRange(cheatCam.transform.position.z - start.z, 9.5f, 10.5f);

        StandIn.Press("<Keyboard>/numpad0");
        StandIn.Step();
        Assert.True(player.gameObject.activeSelf && ammo.activeSelf);
        Assert.False(view.activeSelf);
        // Toggling back must put the player where the free camera ended, not where the player
        // started.
        Assert.Equal(cheatCam.transform.position, player.transform.position);
        Assert.Empty(StandIn.Exceptions);
    }

    /// <summary>
    /// Builds the melee data and its random ranges for every type; the branch below adds gun data
    /// only for non-melee types.
    /// </summary>
    private static ItemData Weapon(WeaponType type)
    {
        var data = ScriptableObject.CreateInstance<ItemData>();
        data.weaponType = type;
        data.meleeData = new MeleeData(10, 0.1f, 0.5f);
        data.meleeDataRange = new MeleeDataRange
        {
            rangeMeleeDamage = new RandomRangeStat(5f, 10f),
            rangeDurationBeforeDoDamage = new RandomRangeStat(0.1f, 0.2f),
            rangeDelayBetweenSwings = new RandomRangeStat(0.4f, 0.6f)
        };
        if (type != WeaponType.Melee)
        {
            data.gunData = new GunData(10f, FireMode.Single, new BurstSettings(), 1.5f, 0.1f, 30);
            data.gunDataRange = new GunDataRange
            {
                rangeDamage = new RandomRangeStat(5f, 15f),
                rangeFireMode = new[] { FireMode.Single },
                rangeFireRate = new RandomRangeStat(0.1f, 0.3f),
                rangeAmmoMagazineMax = new RandomRangeStat(10f, 30f),
                rangeAmmoShot = new RandomRangeStat(1f, 2f)
            };
        }
        // The prefab name is built from the type, for example WeaponType.Pistol gives
        // "PistolPickup".
        data.pickupPrefab = StandIn.Prefab(type + "Pickup");
        // WeaponPickup sits on a child of the prefab, which is why the test finds it with
        // GetComponentInChildren.
        Program.Child("Pickup", data.pickupPrefab.transform).gameObject.AddComponent<WeaponPickup>();
        return data;
    }
}
