// Shared set-up: every test starts from an empty stand-in world, and builds the game's objects as the example does.
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class World
{
    /// <summary>Empties the world, with saved state in a fresh folder and the game's statics as a new run has them.</summary>
    public static void Reset()
    {
        StandIn.Reset();
        string folder = Path.Combine(Path.GetTempPath(), "game-tests", Path.GetRandomFileName());
        StandIn.SetPersistentDataPath(folder);
        SetStatic(typeof(WeaponInventory), "_hasPersistedWeaponData", false);
        SetStatic(typeof(SeekerBullet), "_waitingForBlend", false);
        SetStatic(typeof(IndicatorInstancier), "instance", null);
        SetStatic(typeof(LauncherData), "language", "en");
        ZoneDialogue.ResetAllPlayedDialogues();
        Gun.leGunPasEstActifAttentionLesFilles = false;
        PlayerRespawnHandler.isRespawning = false;
        SetStatic(typeof(ZoomWatch), "isZoomed", false);
        SetStatic(typeof(Inventory), "_persistedItems", null);
    }

    /// <summary>The floor, the GameManager and the player with a gun, as the example builds them; runs the first frames.</summary>
    public static PlayerController Player(out Gun gun)
    {
        gun = Program.BuildCore();
        StandIn.Run(0.5f);
        return GameManager.Instance.playerController;
    }

    public static void Set(object target, string field, object value) => Program.Set(target, field, value);

    public static T Get<T>(object target, string field) => (T)Program.Field(target.GetType(), field).GetValue(target);

    static void SetStatic(System.Type type, string field, object value) =>
        type.GetField(field, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).SetValue(null, value);

    // The player walks into a trigger zone (or out, back to the start), and the zone's trigger messages run.
    public static void Enter(PlayerController player, Component zone) => Enter(player, zone.gameObject);

    public static void Enter(PlayerController player, GameObject zone)
    {
        player.transform.position = zone.transform.position;
        StandIn.Run(0.04f);
    }

    public static void Leave(PlayerController player)
    {
        player.transform.position = Vector3.up;
        StandIn.Run(0.04f);
    }

    // The pause menu of a level: its canvas, the blur pass on a custom pass volume, and PausingHandler driving them.
    public static PausingHandler BuildPause(PlayerController player, out Canvas canvas, out Material blur)
    {
        var handler = new GameObject("PauseHandler");
        handler.SetActive(false);
        var pausing = handler.AddComponent<PausingHandler>();
        canvas = Program.Child("PauseMenu", handler.transform).gameObject.AddComponent<Canvas>();
        var volume = handler.AddComponent<CustomPassVolume>();
        blur = new Material(Shader.Find("FullScreen/Blur"));
        volume.customPasses.Add(new FullScreenCustomPass { fullscreenPassMaterial = blur });
        World.Set(pausing, "pauseMenuCanvas", canvas);
        World.Set(pausing, "playerControllerComponent", player);
        World.Set(pausing, "volume", volume);
        handler.SetActive(true);
        StandIn.Step();
        return pausing;
    }
}

/// <summary>What the scenes of issue 8 hold around the player, built in code.</summary>
internal static class ItemsScene
{
    /// <summary>The player's HUD: PlayerUI with its interact prompt and the weapon info panel, found by GameManager by name.</summary>
    public static PlayerUI Hud()
    {
        var hud = new GameObject("PlayerUI").AddComponent<PlayerUI>();
        hud.interactText = Program.Child("InteractText", hud.transform).gameObject;
        hud.UIElements = new[] { Program.Child("Ammo", hud.transform).gameObject, Program.Child("NoAmmo", hud.transform).gameObject, Program.Child("CrossHair", hud.transform).gameObject };
        Fill(Program.Child("UiInfoWeapon", hud.transform).gameObject.AddComponent<UiInfoWeapon>());
        return hud;
    }

    /// <summary>PlayerInteract on the player's camera, with the player's Inventory, aiming at the "Interactable" layer.</summary>
    public static PlayerInteract Interact()
    {
        PlayerController player = GameManager.Instance.playerController;
        Inventory inventory = player.GetComponent<Inventory>() ?? player.gameObject.AddComponent<Inventory>();
        var interact = player.cameraTransform.gameObject.AddComponent<PlayerInteract>();
        interact.interactableLayerMask = LayerMask.GetMask("Interactable");
        World.Set(interact, "Inventory", inventory);
        return interact;
    }

    /// <summary>An object with a box collider on the interact layer and the given component.</summary>
    public static T Interactable<T>(string name, Vector3 position) where T : Component
    {
        var go = new GameObject(name) { layer = LayerMask.NameToLayer("Interactable") };
        go.transform.position = position;
        go.AddComponent<BoxCollider>();
        return go.AddComponent<T>();
    }

    /// <summary>A door with its animator and highlight.</summary>
    public static OpenDoor Door(Vector3 position)
    {
        var door = Interactable<OpenDoor>("Door", position);
        door.animator = door.gameObject.AddComponent<Animator>();
        World.Set(door, "highlight", door.gameObject.AddComponent<AutoHighlight>());
        World.Set(door, "openSound", Clip("Open"));
        return door;
    }

    public static ItemData Item(string name)
    {
        var item = ScriptableObject.CreateInstance<ItemData>();
        item.itemName = name;
        item.itemIcon = new Sprite { name = name };
        return item;
    }

    public static ItemData Weapon(string name, float damage)
    {
        ItemData item = Item(name);
        item.weaponType = WeaponType.Pistol;
        item.gunData = new GunData(damage, FireMode.Single, new BurstSettings(), 1f, 0.5f, 6);
        return item;
    }

    public static AudioClip Clip(string name) => AudioClip.Create(name, 22050, 1, 44100, false);

    /// <summary>A slot button with the "Image/ItemImage" icon child the inventory screens draw into.</summary>
    public static Button Slot(string name, Transform parent)
    {
        var button = Program.Child(name, parent).gameObject.AddComponent<Button>();
        button.gameObject.AddComponent<Image>();
        Program.Child("ItemImage", Program.Child("Image", button.transform)).gameObject.AddComponent<Image>();
        Program.Child("PosInfo", button.transform);
        return button;
    }

    public static Image Icon(Button slot) => slot.transform.Find("Image/ItemImage").GetComponent<Image>();

    /// <summary>Gives every unset UI field of a panel (texts, images, panels, sprites) an object of its own, as the prefab does.</summary>
    public static void Fill(MonoBehaviour panel)
    {
        foreach (FieldInfo field in panel.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
        {
            if (field.GetValue(panel) is Object set && set) continue;
            if (typeof(Graphic).IsAssignableFrom(field.FieldType))
                field.SetValue(panel, Program.Child(field.Name, panel.transform).gameObject.AddComponent(field.FieldType));
            else if (field.FieldType == typeof(GameObject))
                field.SetValue(panel, new GameObject(field.Name, typeof(RectTransform)) { transform = { parent = panel.transform } });
            else if (field.FieldType == typeof(Sprite))
                field.SetValue(panel, new Sprite { name = field.Name.Replace("Stat", "") });
        }
    }
}
