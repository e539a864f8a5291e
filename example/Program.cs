// The start: does the engine's part for the game's core, as a scene would. It builds a floor, the GameManager and the
// player with the components its scripts need, holds Move forward, presses Jump, fires, and prints what the game computed.
using System;
using System.Reflection;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.InputSystem;

public static class Program
{
    static void Main()
    {
        Gun gun = BuildCore();
        StandIn.Run(0.5f);
        PlayerController controller = GameManager.Instance.playerController;
        Report("Start", controller, gun);

        StandIn.Hold("Player/Move", new Vector2(0f, 1f));
        StandIn.Run(2f);
        Report("After 2 s of Move forward", controller, gun);
        StandIn.Release("Player/Move");

        StandIn.Press("Player/Jump");
        StandIn.Run(0.25f);
        Report("0.25 s after Jump", controller, gun);
        StandIn.Run(1.5f);
        Report("1.5 s later", controller, gun);

        StandIn.Press("Player/Attack");
        StandIn.Run(0.2f);
        Report("After firing", controller, gun);
        Console.WriteLine($"Exceptions in the game's scripts: {StandIn.Exceptions.Count}");
    }

    /// <summary>What the game's scene holds for its core: the floor, the GameManager and the player with a gun. Returns the gun.
    /// A caller may add what its scene holds beside it before the player wakes.</summary>
    public static Gun BuildCore(Action<Gun> beforeWaking = null)
    {
        StandIn.SetScenes("Game");
        UnityEngine.SceneManagement.SceneManager.LoadScene("Game");

        // Le sol
        var floor = new GameObject("Floor") { layer = LayerMask.NameToLayer("Ground") };
        floor.AddComponent<BoxCollider>().size = new Vector3(100f, 1f, 100f);
        floor.transform.position = new Vector3(0f, -0.5f, 0f);

        new GameObject("GameManager").AddComponent<GameManager>();

        // Le joueur, construit inactif comme un prefab puis active
        var player = new GameObject("Player") { tag = "Player" };
        player.SetActive(false);
        player.transform.position = new Vector3(0f, 1f, 0f);
        player.AddComponent<CapsuleCollider>().height = 2f;
        var controller = player.AddComponent<PlayerController>();
        controller.ground = LayerMask.GetMask("Ground");
        controller.collisionStandup = Child("CollisionStandup", player.transform).gameObject;
        controller.collisionCrouch = Child("CollisionCrouch", player.transform).gameObject;
        controller.vcamTarget = Child("CameraTarget", player.transform);
        controller.vcamTarget.localPosition = new Vector3(0f, 0.7f, 0f);
        Transform camera = Child("Main Camera", controller.vcamTarget);
        camera.gameObject.AddComponent<Camera>();
        camera.gameObject.tag = "MainCamera";
        controller.cameraTransform = camera;
        controller.vCam = Child("CinemachineCamera", player.transform).gameObject.AddComponent<CinemachineCamera>();
        player.AddComponent<PlayerInput>();
        var steps = new[] { AudioClip.Create("Step", 11025, 1, 44100, false) };
        Set(player.AddComponent<PlayerAudio>(), "defaultSurface", new PlayerAudio.SurfaceAudio { walkClips = steps, sprintClips = steps, landClips = steps });
        Set(player.AddComponent<EmitWaterParticle>(), "ripple", Child("Ripples", player.transform).gameObject.AddComponent<ParticleSystem>());
        player.AddComponent<PlayerHealth>();
        player.AddComponent<WallRun>();
        player.AddComponent<CameraDetection>();
        player.AddComponent<TargetingSystem>();

        // L'arme : un Gun dans le WeaponInventory, sous la camera
        Transform holder = Child("Header Weapon", camera);
        var inventory = holder.gameObject.AddComponent<WeaponInventory>();
        var movement = holder.gameObject.AddComponent<WeaponMovement>();
        movement.player = controller;
        movement.weaponParent = holder;
        holder.gameObject.AddComponent<GunSoundManager>();
        var gunObject = Child("Gun", holder).gameObject;
        Child("Point Light", Child("FirePoint", gunObject.transform)).gameObject.AddComponent<Light>();
        var gun = gunObject.AddComponent<Gun>();
        gun.itemData = ScriptableObject.CreateInstance<ItemData>();
        gun.itemData.weaponType = WeaponType.Rifle;
        gun.itemData.gunData = new GunData(10f, FireMode.Single, new BurstSettings(), 1.5f, 0.1f, 30);
        gun.itemData.gunData.ammoShot = 1;
        gun.ammoMagazineCurrent = 30;
        inventory.weapons[0] = gun;
        Set(inventory, "go_Weapons", new[] { gunObject, null, null });
        Set(inventory, "weaponMovement", movement);
        Set(inventory, "handIk", Child("Hands", camera).gameObject.AddComponent<FPSHandsIK>());

        beforeWaking?.Invoke(gun);
        player.SetActive(true);
        return gun;
    }

    public static Transform Child(string name, Transform parent)
    {
        var t = new GameObject(name).transform;
        t.SetParent(parent, false);
        return t;
    }

    // A scene sets the serialized private fields, a base class's too; here reflection does.
    public static void Set(object target, string field, object value) => Field(target.GetType(), field).SetValue(target, value);

    public static FieldInfo Field(Type type, string name)
    {
        for (; type != null; type = type.BaseType)
        {
            FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
            if (field != null) return field;
        }
        return null;
    }

    static void Report(string when, PlayerController player, Gun gun) =>
        Console.WriteLine($"{when}: position {player.transform.position}, grounded {player.IsGrounded()}, magazine {gun.AmmoMagazineCurrent}/{gun.itemData.gunData.ammoMagazineMax}");
}
