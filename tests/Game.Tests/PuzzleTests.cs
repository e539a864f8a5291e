/*
 * Covers the loot box, the rotation puzzle, the cinematic switch and the objects enabled after the
 * tutorial. The LootBox helper builds the whole drop chain: an ammo prefab registered as a
 * resource, a GenerateRandomWeapon whose every weapon family holds one rifle, and a box whose
 * animator, sound, drop count and ammo chance are set through World.Set. Tests call Interact or
 * Break, then advance time to check when, where and how many drops appear. The puzzle and
 * cinematic tests check timed state changes after Interact, including inputs that must be ignored.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// Issue 8, jobs 8, 11, 12 and 13: the loot box, the rotation puzzle, the cinematic switch and the objects after the tutorial.
public class PuzzleTests
{
    [Fact]
    public void AnOpenedLootBoxDropsItsAmmoOneByOneAboveItself()
    {
        World.Reset();
        Inventory inventory = new GameObject("Player").AddComponent<Inventory>();
        // An ammo chance of 1 makes every drop ammo, and two drops are configured.
        LootBox box = LootBox(ammoChance: 1f, drops: 2, out Animator animator);
        StandIn.Step();

        // The box is interacted with twice, but the final count of exactly two drops shows the
        // second call adds none.
        box.Interact(inventory);
        box.Interact(inventory);
        Assert.True(box.isOpened);
        Assert.True(box.GetComponent<AudioSource>().isPlaying);
        Assert.True(animator.GetBool("Open"));
        // There is no drop at 0.9 s, and the first one appears between 0.9 and 1.05 s.
        StandIn.Run(0.9f);
        Assert.Equal(0, GenerateRandomWeapon.instance.transform.childCount);

        StandIn.Run(0.15f);
        Transform ammo = GenerateRandomWeapon.instance.transform.GetChild(0);
        Assert.Equal("Ammo(Clone)", ammo.name);
        // Each drop spawns 2.5 units up, within half a unit of the box's vertical axis, with a
        // horizontal speed of 5 whose x part is never negative.
        Assert.Equal(2.5f, ammo.position.y, 3);
        Assert.InRange(new Vector2(ammo.position.x, ammo.position.z).magnitude, 0f, 0.5f);
        Rigidbody body = ammo.GetComponent<Rigidbody>();
        Assert.Equal(5f, new Vector3(body.linearVelocity.x, 0f, body.linearVelocity.z).magnitude, 2);
        Assert.True(body.linearVelocity.x >= 0f);
        // The drop's collider starts disabled and is enabled within 0.25 s, so a fresh drop does
        // not collide straight away.
        Assert.False(ammo.GetComponent<Collider>().enabled);
        StandIn.Run(0.25f);
        Assert.True(ammo.GetComponent<Collider>().enabled);

        // By 1.8 s both drops exist, and two more seconds add none, so dropping stops at the
        // configured count.
        StandIn.Run(0.5f);
        Assert.Equal(2, GenerateRandomWeapon.instance.transform.childCount);
        StandIn.Run(2f);
        Assert.Equal(2, GenerateRandomWeapon.instance.transform.childCount);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void WithoutAmmoTheBoxDropsARandomWeaponPickup()
    {
        World.Reset();
        LootBox box = LootBox(ammoChance: 0f, drops: 1, out _);
        StandIn.Step();
        // A null inventory is accepted on the weapon path.
        box.Interact(null);
        StandIn.Run(1.1f);
        WeaponPickup pickup = GenerateRandomWeapon.instance.GetComponentInChildren<WeaponPickup>();
        // Every family holds the same rifle, so the pickup must be that rifle, with its damage
        // rolled inside its 10 to 20 range.
        Assert.Equal("Rifle", pickup.itemData.itemName);
        Assert.InRange(pickup.itemData.gunData.damage, 10f, 20f);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void ABoxBrokenByShotsStillDropsItsLoot()
    {
        World.Reset();
        LootBox box = LootBox(ammoChance: 1f, drops: 2, out _);
        var fragment = box.gameObject.AddComponent<FragmentOnImpact>();
        fragment.dropLoot = true;
        StandIn.Step();
        // Breaking the box with dropLoot set must still produce both drops and disable its
        // collider. After four seconds the box itself is destroyed, which Unity's overloaded bool
        // conversion reports as false.
        fragment.Break(box.transform.position);
        StandIn.Run(2f);
        Assert.False(box.GetComponent<Collider>().enabled);
        Assert.Equal(2, GenerateRandomWeapon.instance.transform.childCount);
        StandIn.Run(2f);
        Assert.False(box);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void TheRotationPuzzleSwapsInTurnsItsTargetWithMoveAndSwapsBackOnInteract()
    {
        World.Reset();
        var puzzle = new GameObject("Puzzle").AddComponent<EnterInRotate>();
        var animator = puzzle.gameObject.AddComponent<Animator>();
        Program.Child("Model", puzzle.transform).gameObject.AddComponent<AutoHighlight>();
        var view = new GameObject("PuzzleView");
        view.SetActive(false);
        var rotate = view.AddComponent<RotateObject>();
        rotate.objectToRotate = new GameObject("Target").transform;
        var playerView = new GameObject("PlayerView");
        // The objects in rotateObject have their active state flipped together: the puzzle view
        // starts off and the player view starts on.
        puzzle.rotateObject = new[] { view, playerView };
        StandIn.Step();

        // Entry is delayed: the isUse flag is set at once, but the views swap only after about
        // half a second.
        puzzle.Interact(null);
        Assert.True(animator.GetBool("isUse"));
        StandIn.Run(0.5f);
        Assert.True(puzzle.isInEnigme);
        Assert.True(view.activeSelf);
        Assert.False(playerView.activeSelf);

        StandIn.Hold("Player/Move", new Vector2(0f, 1f));
        StandIn.Run(0.5f);
        StandIn.Release("Player/Move");
        // Half a second of vertical input tilts the target 50 degrees. Its right axis stays
        // horizontal, so the tilt is about that axis; horizontal input then tips right out of the
        // horizontal plane.
        Assert.Equal(50f, Vector3.Angle(Vector3.up, rotate.objectToRotate.up), 0);
        Assert.Equal(0f, rotate.objectToRotate.right.y, 3);
        StandIn.Hold("Player/Move", new Vector2(1f, 0f));
        StandIn.Step();
        StandIn.Release("Player/Move");
        Assert.True(rotate.objectToRotate.right.y != 0f);

        // Interact leaves the puzzle within one step, swapping the views back and clearing isUse.
        StandIn.Press("Player/Interact");
        StandIn.Step();
        Assert.False(puzzle.isInEnigme);
        Assert.False(view.activeSelf);
        Assert.True(playerView.activeSelf);
        Assert.False(animator.GetBool("isUse"));
        // Re-entry waits for the exit's cooldown.
        puzzle.Interact(null);
        StandIn.Run(0.5f);
        Assert.False(puzzle.isInEnigme);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void ASecondInteractDuringTheEntryDelayDoesNotSwapTheObjectsBack()
    {
        World.Reset();
        var puzzle = new GameObject("Puzzle").AddComponent<EnterInRotate>();
        puzzle.gameObject.AddComponent<Animator>();
        Program.Child("Model", puzzle.transform).gameObject.AddComponent<AutoHighlight>();
        var playerView = new GameObject("PlayerView");
        puzzle.rotateObject = new[] { playerView };
        StandIn.Step();

        puzzle.Interact(null);
        StandIn.Run(0.2f);
        // A second Interact 0.2 s into the entry delay must neither cancel the entry nor flip the
        // views back.
        puzzle.Interact(null);
        StandIn.Run(0.5f);
        Assert.True(puzzle.isInEnigme);
        Assert.False(playerView.activeSelf);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void TheCinematicStartsOnInteractAndItsLightTurnsGreenHalfASecondLater()
    {
        World.Reset();
        var cinematic = new GameObject("Cinematic");
        cinematic.SetActive(false);
        var trigger = new GameObject("CinematicSwitch").AddComponent<StartCinetique>();
        // The cinematic object is assigned by field name through World.Set.
        World.Set(trigger, "cinematic", cinematic);
        trigger.cantReplay = true;
        var light = trigger.gameObject.AddComponent<SwitchColorLight>();
        light.lightToSwitch = new GameObject("Light").AddComponent<Light>();
        light.lightToSwitch.color = Color.red;
        StandIn.Step();

        trigger.Interact(null);
        Assert.True(cinematic.activeSelf);
        Assert.True(trigger.switchLightColor);
        // The light is still red at 0.4 s and green by 0.6 s, so the colour switch waits about
        // half a second after Interact.
        StandIn.Run(0.4f);
        Assert.Equal(Color.red, light.lightToSwitch.color);
        StandIn.Run(0.2f);
        Assert.Equal(Color.green, light.lightToSwitch.color);

        // It cannot be played again, and the light is switched once.
        cinematic.SetActive(false);
        light.lightToSwitch.color = Color.red;
        trigger.Interact(null);
        StandIn.Run(1f);
        Assert.False(cinematic.activeSelf);
        Assert.Equal(Color.red, light.lightToSwitch.color);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void AfterTheTutorialItsObjectsAreEnabled()
    {
        World.Reset();
        new GameObject("GameManager").AddComponent<GameManager>();
        GameManager.Instance.finishedTuto = true;
        var objects = new[] { new GameObject("Bridge"), new GameObject("Door") };
        objects[0].SetActive(false);
        // Already active, or listed twice: still active.
        new GameObject("EnableObjects").AddComponent<EnableObjects>().objetActiver = objects;
        new GameObject("EnableObjects").AddComponent<EnableObjects>().objetActiver = objects;
        StandIn.Step();
        Assert.All(objects, o => Assert.True(o.activeSelf));

        // Before the end of the tutorial nothing changes.
        GameManager.Instance.finishedTuto = false;
        foreach (GameObject o in objects) o.SetActive(false);
        new GameObject("EnableObjects").AddComponent<EnableObjects>().objetActiver = objects;
        StandIn.Step();
        Assert.All(objects, o => Assert.False(o.activeSelf));
        Assert.Empty(StandIn.Exceptions);
    }

    /// <summary>A loot box at the origin with its animator and sound; the weapon generator holds one rifle for every family,
    /// and Resources holds the ammo prefab.</summary>
    static LootBox LootBox(float ammoChance, int drops, out Animator animator)
    {
        // With gravity off, the drop keeps the height and velocity it spawned with, which the
        // assertions check.
        GameObject ammo = StandIn.Prefab("Ammo");
        ammo.AddComponent<BoxCollider>();
        ammo.AddComponent<Rigidbody>().useGravity = false;
        StandIn.RegisterResource("AmmoPrefab/Ammo", ammo);

        // The rifle gets melee, gun and pickup data, so whichever family the generator picks, it
        // can yield a rifle pickup.
        ItemData rifle = ItemsScene.Weapon("Rifle", 10f);
        rifle.meleeData = new MeleeData(5, 0.1f, 0.5f);
        rifle.meleeDataRange = new MeleeDataRange { rangeMeleeDamage = new RandomRangeStat(5f, 10f) };
        rifle.gunDataRange = new GunDataRange
        {
            rangeDamage = new RandomRangeStat(10f, 20f), rangeFireMode = new[] { FireMode.Single },
            rangeFireRate = new RandomRangeStat(0.1f, 0.5f), rangeAmmoShot = new RandomRangeStat(1f, 1f), rangeAmmoMagazineMax = new RandomRangeStat(10f, 30f)
        };
        rifle.pickupPrefab = StandIn.Prefab("RiflePickup");
        rifle.pickupPrefab.AddComponent<BoxCollider>();
        rifle.pickupPrefab.AddComponent<WeaponPickup>().root = rifle.pickupPrefab;
        var generator = new GameObject("GenerateRandomWeapon").AddComponent<GenerateRandomWeapon>();
        generator.meleeWeapon = generator.rifleWeapon = generator.pistolWeapon = generator.shotGunWeapon = new[] { rifle };

        var box = new GameObject("LootBox");
        box.AddComponent<BoxCollider>();
        // The box stays inactive while its fields are set, because Unity delays Awake and OnEnable
        // on an inactive object until it is activated at the end.
        box.SetActive(false);
        var loot = box.AddComponent<LootBox>();
        animator = box.AddComponent<Animator>();
        World.Set(loot, "animator", animator);
        World.Set(loot, "openSound", ItemsScene.Clip("Open"));
        World.Set(loot, "itemDrop", drops);
        World.Set(loot, "ammoDropChance", ammoChance);
        box.SetActive(true);
        return loot;
    }
}
