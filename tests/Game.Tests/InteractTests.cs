using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Issue 8, job 1: the player interacts with what the camera looks at (PlayerInteract, PlayerUI, UiInfoWeapon, InteractButton, ButtonDisplayHandler).
public class InteractTests
{
    [Fact]
    public void InteractRunsOnTheDoorInSightAndThePromptFollowsIt()
    {
        World.Reset();
        World.Player(out Gun gun);
        PlayerUI hud = ItemsScene.Hud();
        PlayerInteract interact = ItemsScene.Interact();
        OpenDoor door = ItemsScene.Door(new Vector3(0f, 1.7f, 2f));
        StandIn.Step();
        Assert.True(hud.interactText.activeSelf);

        StandIn.Press("Player/Interact");
        StandIn.Run(0.5f);
        Assert.True(door.isOpen);
        Assert.True(door.animator.GetBool("openComplete"));
        // An open door is skipped.
        Assert.Null(interact.GetObjectToInteract());

        door.transform.position = new Vector3(0f, 1.7f, -5f);
        StandIn.Step();
        Assert.False(hud.interactText.activeSelf);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void AWeaponPickupInSightShowsItsInfoAgainstTheHeldWeaponUntilTheRayHitsNothing()
    {
        World.Reset();
        World.Player(out Gun gun);
        PlayerUI hud = ItemsScene.Hud();
        ItemsScene.Interact();
        UiInfoWeapon info = hud.GetComponentInChildren<UiInfoWeapon>();
        var pickup = ItemsScene.Interactable<WeaponPickup>("Pickup", new Vector3(0f, 1.7f, 2f));
        pickup.itemData = ItemsScene.Weapon("Shotgun", damage: 40f);
        StandIn.Step();

        Assert.True(info.isShowingInfo);
        Assert.Equal("Shotgun", World.Get<TextMeshProUGUI>(info, "textName").text);
        Assert.Equal("more", World.Get<Image>(info, "imageMoreLessDamage").sprite.name);

        pickup.transform.position = new Vector3(0f, 1.7f, -5f);
        StandIn.Step();
        Assert.False(info.isShowingInfo);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void PlayedOrBusyInteractablesAreSkipped()
    {
        World.Reset();
        World.Player(out Gun gun);
        PlayerUI hud = ItemsScene.Hud();
        PlayerInteract interact = ItemsScene.Interact();
        StandIn.Step();
        Vector3 sight = new Vector3(0f, 1.7f, 2f);

        var cinematic = ItemsScene.Interactable<StartCinetique>("Cinematic", sight);
        cinematic.switchLightColor = true;
        cinematic.cantReplay = true;
        var keypad = ItemsScene.Interactable<DigitalCode>("Keypad", sight);
        keypad.isActivate = true;
        var puzzle = ItemsScene.Interactable<EnterInRotate>("Puzzle", sight);
        puzzle.isInEnigme = true;
        var box = ItemsScene.Interactable<LootBox>("LootBox", sight);
        box.isOpened = true;
        hud.interactText.SetActive(true);
        foreach (MonoBehaviour busy in new MonoBehaviour[] { cinematic, keypad, puzzle, box })
        {
            busy.transform.position = sight;
            Assert.Null(interact.GetObjectToInteract());
            busy.transform.position = new Vector3(0f, 1.7f, -5f);
        }
        Assert.False(hud.interactText.activeSelf);

        // A cinematic that can be replayed is still offered.
        cinematic.cantReplay = false;
        cinematic.transform.position = sight;
        Assert.Same(cinematic, interact.GetObjectToInteract());
        Assert.True(hud.interactText.activeSelf);
    }

    [Fact]
    public void PromptSpritesFollowTheDevice()
    {
        World.Reset();
        var key = new Sprite { name = "key", textureRect = new Rect(0f, 0f, 200f, 100f) };
        var xbox = new Sprite { name = "xbox", textureRect = new Rect(0f, 0f, 100f, 100f) };
        var prompt = new GameObject("Prompt");
        prompt.SetActive(false);
        var button = prompt.AddComponent<InteractButton>();
        button.image = prompt.AddComponent<Image>();
        button.buttonKeySprite = key;
        button.buttonGamepadSprite = xbox;
        var display = prompt.AddComponent<ButtonDisplayHandler>();
        World.Set(display, "keyboardKey", key);
        World.Set(display, "xboxButton", xbox);
        prompt.SetActive(true);
        StandIn.Step();
        Assert.Same(key, button.image.sprite);
        Assert.Equal(new Vector3(2f, 1f, 1f), prompt.transform.localScale);

        StandIn.Press("<Gamepad>/buttonSouth");
        StandIn.Step();
        Assert.Same(xbox, button.image.sprite);
        Assert.Equal(Vector3.one, prompt.transform.localScale);
        // InteractButton picks its sprite only when enabled.
        display.enabled = false;
        button.image.sprite = null;
        prompt.SetActive(false);
        prompt.SetActive(true);
        Assert.Same(xbox, button.image.sprite);
        Assert.Empty(StandIn.Exceptions);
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
