/*
 * Drives PlayerInteract, PlayerUI, UiInfoWeapon and the prompt components through built scenes:
 * objects are placed in or out of the player's sight, frames are stepped, and the prompt, the info
 * panel and the chosen target are checked. The sight point (0, 1.7, 2) is hit by the ray and (0,
 * 1.7, -5) is not, so moving an object there takes it out of sight. Input is pressed by action or
 * control path, and each test ends with no logged exceptions.
 */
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
        // One step with the closed door in sight is enough for the interact prompt to show.
        Assert.True(hud.interactText.activeSelf);

        StandIn.Press("Player/Interact");
        // Half a second of frames after the Interact press lets the door's opening finish.
        StandIn.Run(0.5f);
        Assert.True(door.isOpen);
        Assert.True(door.animator.GetBool("openComplete"));
        // An open door is skipped.
        Assert.Null(interact.GetObjectToInteract());

        door.transform.position = new Vector3(0f, 1.7f, -5f);
        StandIn.Step();
        // With nothing in sight the prompt is hidden again.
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

        // The item data is set after the pickup is placed, and one step is still enough for the
        // panel to show it.
        Assert.True(info.isShowingInfo);
        Assert.Equal("Shotgun", World.Get<TextMeshProUGUI>(info, "textName").text);
        // The comparison image shows the sprite named "more" for the 40-damage shotgun against the
        // held weapon.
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

        // Each interactable is put in a played or busy state: a cinematic with switchLightColor
        // and cantReplay set, an activated keypad, a puzzle already entered and an opened loot
        // box.
        var cinematic = ItemsScene.Interactable<StartCinetique>("Cinematic", sight);
        cinematic.switchLightColor = true;
        cinematic.cantReplay = true;
        var keypad = ItemsScene.Interactable<DigitalCode>("Keypad", sight);
        keypad.isActivate = true;
        var puzzle = ItemsScene.Interactable<EnterInRotate>("Puzzle", sight);
        puzzle.isInEnigme = true;
        var box = ItemsScene.Interactable<LootBox>("LootBox", sight);
        box.isOpened = true;
        // The prompt is forced on first, so the check after the loop shows that skipping these
        // objects also hid it.
        hud.interactText.SetActive(true);
        foreach (MonoBehaviour busy in new MonoBehaviour[] { cinematic, keypad, puzzle, box })
        {
            // Only one object stands at the sight point at a time; each is moved back out before
            // the next.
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
        // The key sprite's rect is 200 by 100, so the prompt takes its 2:1 aspect as a scale of
        // (2, 1, 1); the square Xbox sprite gives a unit scale.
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

        // A gamepad press makes the gamepad the last used device, so the next step swaps to the
        // Xbox sprite.
        StandIn.Press("<Gamepad>/buttonSouth");
        StandIn.Step();
        Assert.Same(xbox, button.image.sprite);
        Assert.Equal(Vector3.one, prompt.transform.localScale);
        // InteractButton picks its sprite only when enabled.
        display.enabled = false;
        button.image.sprite = null;
        // Turning the prompt off and on re-enables InteractButton, which sets the gamepad sprite
        // again while the handler stays disabled.
        prompt.SetActive(false);
        prompt.SetActive(true);
        Assert.Same(xbox, button.image.sprite);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void AnUnknownGamepadFromTheStartShowsTheKeySprite()
    {
        World.Reset();
        StandIn.Press("<Gamepad>/buttonSouth");
        StandIn.Step();
        // The current gamepad's displayName is overwritten through reflection with a name the
        // handler has no sprite for; only keyboardKey is wired, so it falls back to the key sprite
        // and its 2:1 scale.
        typeof(UnityEngine.InputSystem.InputControl).GetProperty("displayName").SetValue(UnityEngine.InputSystem.Gamepad.current, "Wireless Gamepad");
        var key = new Sprite { name = "key", textureRect = new Rect(0f, 0f, 200f, 100f) };
        var prompt = new GameObject("Prompt");
        prompt.SetActive(false);
        Image image = prompt.AddComponent<Image>();
        World.Set(prompt.AddComponent<ButtonDisplayHandler>(), "keyboardKey", key);
        prompt.SetActive(true);
        StandIn.Run(0.1f);
        Assert.Same(key, image.sprite);
        Assert.Equal(new Vector3(2f, 1f, 1f), prompt.transform.localScale);
        Assert.Empty(StandIn.Exceptions);
    }
}
