/*
 * Drives the door, pressure-plate and keypad components through simulated frames and checks
 * animator parameters, audio playback, active flags and screen text. Each test resets World,
 * builds GameObjects, fills private fields by name with World.Set and advances time with
 * StandIn.Step or StandIn.Run. The Plate and Keypad helpers keep their root object inactive until
 * every field is set, so the components' activation callbacks already see their wiring. Every test
 * ends by requiring StandIn.Exceptions to be empty, so an exception raised inside any frame fails
 * the test.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

// Issue 8, jobs 9 and 10: doors and plates (OpenDoor, PressurePlate, DeclencheurPorte, AnimationDoor, DoorSound), the keypad (DigitalCode, KeyButton, DigiDoor, WaterDown).
public class DoorTests
{
    [Fact]
    public void ADoorOpensOnceWithItsSoundButNotWhileItsPlateIsPressed()
    {
        World.Reset();
        OpenDoor door = ItemsScene.Door(new Vector3(5f, 1f, 0f));
        PressurePlate plate = Plate(door, out Animator plateAnimator);
        var enemy = new GameObject("Enemy") { tag = "Enemy" };
        enemy.AddComponent<BoxCollider>().size = new Vector3(0.5f, 0.5f, 0.5f);
        // The kinematic Rigidbody keeps the enemy exactly where it is placed while still letting
        // its collider produce trigger contacts with the plate.
        enemy.AddComponent<Rigidbody>().isKinematic = true;
        enemy.transform.position = new Vector3(0f, 0.8f, 0f);
        // A tenth of a second lets physics report the trigger entry before the plate's state and
        // its "IsPressed" animator flag are read.
        StandIn.Run(0.1f);
        Assert.True(plate.isActive);
        Assert.True(plateAnimator.GetBool("IsPressed"));

        // Interact is called while the plate is pressed, and a full second later the door must
        // still be closed. This proves the plate locks the door rather than only delaying it.
        door.Interact(null);
        StandIn.Run(1f);
        Assert.False(door.isOpen);

        // Standing too low does not press it; leaving releases it.
        enemy.transform.position = new Vector3(0f, 0.4f, 0f);
        // At y 0.4 the enemy's half-unit box spans 0.15 to 0.65, which still overlaps the plate
        // trigger (-1 to 1). The test therefore expects the plate to reject this position by its
        // height, not because the enemy left the trigger.
        StandIn.Run(0.1f);
        Assert.False(plate.isActive);
        enemy.transform.position = new Vector3(0f, 0.8f, 0f);
        StandIn.Run(0.1f);
        Assert.True(plate.isActive);
        // Moving the enemy to y 10 takes it fully out of the trigger, which must clear both
        // isActive and the animator flag.
        enemy.transform.position = new Vector3(0f, 10f, 0f);
        StandIn.Run(0.1f);
        Assert.False(plate.isActive);
        Assert.False(plateAnimator.GetBool("IsPressed"));

        door.Interact(null);
        // The door's opening is delayed: it is still closed 0.3 s after Interact and open by 0.5
        // s.
        StandIn.Run(0.3f);
        Assert.False(door.isOpen);
        StandIn.Run(0.2f);
        Assert.True(door.isOpen);
        Assert.True(door.GetComponent<Animator>().GetBool("isUse"));
        AudioSource source = door.GetComponent<AudioSource>();
        Assert.True(source.isPlaying);
        StandIn.Run(1f);
        // A second Interact comes a second after the door opened. One more second later the
        // AudioSource must be silent, so this call does not leave a new sound playing.
        door.Interact(null);
        StandIn.Run(1f);
        Assert.False(source.isPlaying);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void TriggeredDoorsPlayTheirAnimationsEventsAndSounds()
    {
        World.Reset();
        var trigger = new GameObject("DeclencheurPorte");
        // The trigger starts inactive so anim can be assigned before the DeclencheurPorte is first
        // enabled. Each SetActive(true) is what sets the animator flags asserted next.
        trigger.SetActive(false);
        var declencheur = trigger.AddComponent<DeclencheurPorte>();
        declencheur.anim = new GameObject("Door").AddComponent<Animator>();
        trigger.SetActive(true);
        Assert.True(declencheur.anim.GetBool("open"));
        // With openComplete set, re-enabling the trigger sets "openComplete" on the animator
        // instead of only "open".
        declencheur.openComplete = true;
        trigger.SetActive(false);
        trigger.SetActive(true);
        Assert.True(declencheur.anim.GetBool("openComplete"));
        // The trigger stays active while the animator is not in Idle. One step after Play("Idle")
        // it switches itself off.
        StandIn.Step();
        Assert.True(trigger.activeSelf);
        declencheur.anim.Play("Idle");
        StandIn.Step();
        Assert.False(trigger.activeSelf);

        var door = new GameObject("AnimatedDoor");
        var events = door.AddComponent<AnimationDoor>();
        int finished = 0;
        events.onAnimationFinished = new UnityEvent();
        // The listener counts invocations, so the assertion below requires exactly one call per
        // TriggerEvent.
        events.onAnimationFinished.AddListener(() => finished++);
        var source = door.AddComponent<AudioSource>();
        source.clip = ItemsScene.Clip("Grince");
        var sound = door.AddComponent<DoorSound>();
        World.Set(sound, "closeClip", ItemsScene.Clip("Close"));
        StandIn.Step();
        events.TriggerEvent();
        Assert.Equal(1, finished);
        // PlaySoundDoor is called a second time 0.3 s into the first playback. If that restarted
        // the clip, the source would still be playing at 0.55 s.
        sound.PlaySoundDoor();
        StandIn.Run(0.3f);
        sound.PlaySoundDoor();
        StandIn.Run(0.25f);
        // The first play was not restarted: it ends at its clip's length.
        Assert.False(source.isPlaying);
        // PlayCloseSound starts playing on the same call, with no frame needed in between.
        sound.PlayCloseSound();
        Assert.True(source.isPlaying);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void TheKeypadPausesShowsTheDigitsAndTheRightCodeTogglesTheDoor()
    {
        World.Reset();
        PlayerController player = World.Player(out Gun gun);
        PlayerUI hud = ItemsScene.Hud();
        DigitalCode keypad = Keypad(out KeyButton[] keys, out Animator door, out TMP_Text[] screens);
        // One step lets the keypad's start-up code run before the first Interact.
        StandIn.Step();

        keypad.Interact(null);
        Assert.True(keypad.keypadUI.activeSelf);
        Assert.Equal(0f, Time.timeScale);
        Assert.True(player.playerCantMove);
        Assert.False(hud.gameObject.activeSelf);
        // Passing true to GetComponentInChildren includes inactive children, so the hands are
        // found even after the keypad has hidden them.
        Assert.False(player.GetComponentInChildren<FPSHandsIK>(true).gameObject.activeSelf);

        // Wrong code: ERR, then the input starts again.
        foreach (int digit in new[] { 1, 2, 3, 9 }) keys[digit].IsPressed();
        // Keys are indexed so that keys[d] types digit d, as built in Keypad. The wrong entry
        // appears on screen 0, and the Check key (11) puts a red "ERR" on screen 1.
        Assert.Equal("1239", screens[0].text);
        keys[11].IsPressed();
        Assert.Equal("ERR", screens[1].text);
        Assert.Equal(Color.red, screens[1].color);
        keys[5].IsPressed();
        keys[5].IsPressed();
        keys[12].IsPressed();
        // After ERR, the next digit starts a fresh entry. Of "55", Delete (12) removes only the
        // last character, leaving "5". The second Delete empties the entry again.
        Assert.Equal("5", screens[0].text);
        keys[12].IsPressed();

        foreach (int digit in new[] { 1, 2, 3, 4, 4 }) keys[digit].IsPressed();
        // Five digits were pressed but only "1234" is shown, so input stops at four characters and
        // the extra 4 is dropped.
        Assert.Equal("1234", screens[0].text);
        keys[11].IsPressed();
        // The right code shows "OK" on screen 0, sets the door's "isOpen", hides the keypad UI and
        // restores the time scale, movement and HUD.
        Assert.Equal("OK", screens[0].text);
        Assert.True(door.GetBool("isOpen"));
        Assert.False(keypad.keypadUI.activeSelf);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(player.playerCantMove);
        Assert.True(hud.gameObject.activeSelf);
        // Locked until the door has moved.
        keypad.Interact(null);
        Assert.False(keypad.keypadUI.activeSelf);

        StandIn.Run(0.7f);
        // 0.7 s later the keypad is usable again: isActivate is false and the screen is cleared.
        Assert.False(keypad.isActivate);
        Assert.Equal("", screens[0].text);
        // The same code again closes the door with its close sound.
        keypad.Interact(null);
        foreach (int digit in new[] { 1, 2, 3, 4 }) keys[digit].IsPressed();
        keys[11].IsPressed();
        Assert.False(door.GetBool("isOpen"));
        // The same code toggles "isOpen" back to false. The door's AudioSource then plays, fed by
        // the DoorSound whose closeClip Keypad set.
        Assert.True(door.GetComponent<AudioSource>().isPlaying);

        // Close (button 10) resumes the game.
        StandIn.Run(0.7f);
        keypad.Interact(null);
        // The Close key (10) dismisses the UI and restores time scale 1 without any code being
        // entered.
        keys[10].IsPressed();
        Assert.False(keypad.keypadUI.activeSelf);
        Assert.Equal(1f, Time.timeScale);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void AShotKeyTypesItsDigit()
    {
        World.Reset();
        PlayerController player = World.Player(out Gun gun);
        ItemsScene.Hud();
        DigitalCode keypad = Keypad(out KeyButton[] keys, out _, out TMP_Text[] screens);
        // Limiting the gun to the Interactable layer and putting key 7 on that layer, with a
        // 2×2×0.2 collider 4 units ahead of the camera, makes a forward shot hit that key.
        World.Set(gun, "shootableLayers", (LayerMask)LayerMask.GetMask("Interactable"));
        KeyButton seven = keys[7];
        seven.gameObject.layer = LayerMask.NameToLayer("Interactable");
        seven.gameObject.AddComponent<BoxCollider>().size = new Vector3(2f, 2f, 0.2f);
        seven.transform.position = player.cameraTransform.position + Vector3.forward * 4f;
        StandIn.Step();

        // The keypad UI was never opened, so the digit reaches the screen by shooting alone. The
        // key's "Pressed" animator flag confirms the hit.
        StandIn.Press("Player/Attack");
        StandIn.Run(0.2f);
        Assert.Equal("7", screens[0].text);
        Assert.True(seven.GetComponent<Animator>().GetBool("Pressed"));
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void TheRightCodeLowersTheWaterAndOpensTheLowDoorThenRaisesItAndOpensTheHighOne()
    {
        World.Reset();
        World.Player(out Gun gun);
        ItemsScene.Hud();
        DigitalCode keypad = Keypad(out KeyButton[] keys, out Animator firstDoor, out TMP_Text[] screens);
        var water = new GameObject("Water").AddComponent<WaterDown>();
        water.speed = 20f;
        water.doorToOpenDown = DigiDoor("LowDoor");
        water.doorToOpenUp = DigiDoor("HighDoor");
        // The water and the keypad hold references to each other. A correct code moves the water
        // instead of only the keypad's own door.
        World.Set(water, "digitalCode", keypad);
        World.Set(keypad, "water", water.gameObject);
        StandIn.Step();

        keypad.Interact(null);
        foreach (int digit in new[] { 1, 2, 3, 4 }) keys[digit].IsPressed();
        keys[11].IsPressed();
        // isDown flips during the Check press itself, before any frame runs.
        Assert.True(water.isDown);
        StandIn.Run(0.3f);
        Assert.True(keypad.isActivate);
        Assert.InRange(water.transform.position.y, -20.5f, -13f);
        StandIn.Run(0.3f);
        // After 0.6 s the water sits exactly at -22.5, so its descent stops at that height. Only
        // then is the low door opened and the keypad unlocked.
        Assert.Equal(-22.5f, water.transform.position.y);
        Assert.True(water.doorToOpenDown.GetComponent<Animator>().GetBool("isOpen"));
        Assert.False(keypad.isActivate);

        // The next code moves the low door's state and raises the water.
        StandIn.Run(0.5f);
        keypad.Interact(null);
        foreach (int digit in new[] { 1, 2, 3, 4 }) keys[digit].IsPressed();
        keys[11].IsPressed();
        Assert.False(water.doorToOpenDown.GetComponent<Animator>().GetBool("isOpen"));
        StandIn.Run(1f);
        Assert.False(water.isDown);
        // The second code closes the low door immediately. Within a second the water is back at
        // exactly -0.31, isDown is false and the high door is open.
        Assert.Equal(-0.31f, water.transform.position.y);
        Assert.True(water.doorToOpenUp.GetComponent<Animator>().GetBool("isOpen"));
        Assert.Empty(StandIn.Exceptions);
    }

    /// <summary>A plate at the origin (trigger two units high) that locks the door.</summary>
    static PressurePlate Plate(OpenDoor door, out Animator animator)
    {
        // The object stays inactive until the animator and door fields are filled, then activates.
        // The 1×2×1 trigger spans y -1 to 1 around the origin.
        var go = new GameObject("PressurePlate");
        go.SetActive(false);
        var trigger = go.AddComponent<BoxCollider>();
        trigger.isTrigger = true;
        trigger.size = new Vector3(1f, 2f, 1f);
        var plate = go.AddComponent<PressurePlate>();
        animator = go.AddComponent<Animator>();
        World.Set(plate, "animator", animator);
        World.Set(plate, "door", door.gameObject);
        go.SetActive(true);
        return plate;
    }

    /// <summary>The keypad with its screen (two texts), its door and the keys 0-9, Close (10), Check (11) and Delete (12).</summary>
    static DigitalCode Keypad(out KeyButton[] keys, out Animator door, out TMP_Text[] screens)
    {
        var go = new GameObject("Keypad");
        go.SetActive(false);
        var keypad = go.AddComponent<DigitalCode>();
        // Gives the keypad object an AudioSource, next to the sound clips assigned further down.
        go.AddComponent<AudioSource>();
        keypad.keypadUI = Program.Child("KeypadUI", go.transform).gameObject;
        keypad.keypadUI.AddComponent<Canvas>();
        // Creates two screen texts. From the tests, index 0 shows the typed digits and "OK", and
        // index 1 shows "ERR".
        keypad.screenText = screens = Enumerable.Range(0, 2).Select(i => (TMP_Text)Program.Child("Screen" + i, go.transform).gameObject.AddComponent<TextMeshProUGUI>()).ToArray();
        door = new GameObject("KeypadDoor").AddComponent<Animator>();
        door.gameObject.AddComponent<AudioSource>();
        var doorSound = door.gameObject.AddComponent<DoorSound>();
        World.Set(doorSound, "closeClip", ItemsScene.Clip("Close"));
        World.Set(keypad, "doorToOpen", door.gameObject);
        World.Set(keypad, "doorSound", doorSound);
        World.Set(keypad, "highlight", Program.Child("Model", go.transform).gameObject.AddComponent<AutoHighlight>());
        // Each clip is named after the private field it fills, so one loop covers all five sounds.
        foreach (string clip in new[] { "keySound", "checkSoundGood", "checkSoundError", "closeSound", "deleteSound" })
            World.Set(keypad, clip, ItemsScene.Clip(clip));
        keys = Enumerable.Range(0, 13).Select(i =>
        {
            var key = Program.Child("Key" + i, go.transform).gameObject.AddComponent<KeyButton>();
            key.gameObject.AddComponent<Animator>();
            // digit equals the array index, so keys[i] types i for i below 10. Indices 10, 11 and
            // 12 become Close, Check and Delete.
            World.Set(key, "digit", i);
            World.Set(key, "buttonType", i < 10 ? KeyButton.ButtonType.Key : i == 10 ? KeyButton.ButtonType.Close : i == 11 ? KeyButton.ButtonType.Check : KeyButton.ButtonType.Delete);
            return key;
        }).ToArray();
        go.SetActive(true);
        return keypad;
    }

    /// <summary>
    /// Creates a door with an Animator, where the tests read "isOpen", and a DigiDoor component.
    /// </summary>
    static GameObject DigiDoor(string name)
    {
        var door = new GameObject(name);
        door.AddComponent<Animator>();
        door.AddComponent<DigiDoor>();
        return door;
    }
}
