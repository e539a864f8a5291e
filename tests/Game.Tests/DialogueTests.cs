/*
 * Drives branching dialogue from start to finish. A ZoneDialogue trigger loads a registered JSON
 * conversation by name and hands it to a DialogueManager, which types each line into a
 * TextMeshProUGUI. The manager shows choice buttons wired to choix components, plays voice, answer
 * and typing sounds, and at the end closes, re-enables the player and activates the zone's
 * objects. The Zone and Manager helpers build scene-shaped objects and assign private fields
 * through World.Set. Tests enter and leave the zone, press inputs, run time, and check text,
 * buttons, player state, cursor state and the HUD.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

// Issue 9, job 1: branching dialogue through ZoneDialogue, DialogueManager and choix.
public class DialogueTests
{
    /// <summary>
    /// Node "0" offers "Yes", which answers "Sure" and goes to node 1, and "No", which answers
    /// "Never" and ends at -1. Node 1 has no choices and is the last line. At a Speed of 0.02,
    /// "Hello there" (11 characters) takes about 0.22 s to type, well inside the 1.5 s runs.
    /// </summary>
    const string Conversation = @"{
        ""0"": { ""Dialogue"": ""Hello there"", ""Speed"": 0.02, ""VoiceIndex"": 0, ""choiceNames"": [""Yes"", ""No""],
                 ""choiceDialogues"": [""Sure"", ""Never""], ""choiceTargets"": [1, -1], ""ChoiceIndexes"": [0, 1] },
        ""1"": { ""Dialogue"": ""Good"", ""Speed"": 0.02, ""VoiceIndex"": -1, ""choiceNames"": [],
                 ""choiceDialogues"": [], ""choiceTargets"": [] } }";

    [Fact]
    public void ConversationTypesBranchesOnAChoiceAndEndsWithTheZoneObjects()
    {
        World.Reset();
        PlayerController player = World.Player(out _);
        DialogueManager manager = Manager(player, out Button[] buttons, out TextMeshProUGUI text);
        ZoneDialogue zone = Zone(manager, "Intro", out GameObject watch);
        // The watch flag is cleared so the end of the conversation is shown to set it.
        GameManager.Instance.hasWatch = false;

        World.Enter(player, zone);
        StandIn.Run(0.1f);
        // With stopsPlayer left true, entering the zone disables the player controller.
        Assert.False(player.enabled);
        Assert.True(manager.paroleAudioSource.isPlaying);
        // While typing, the text is expected to contain characters between 'А' and 'я' instead of
        // the final line.
        Assert.Contains(text.text, c => c >= 'А' && c <= 'я');
        StandIn.Run(1.5f);
        Assert.Equal("Hello there", text.text);

        // Once the line is fully typed, a click reveals the choices; only the first two buttons
        // are checked, matching the two choices.
        Click();
        Assert.All(buttons.Take(2), b => Assert.True(b.gameObject.activeSelf));
        StandIn.Run(1.5f);
        // Choice labels are typed as well, so they hold their final text only after time has run.
        Assert.Equal("No", buttons[1].GetComponentInChildren<TextMeshProUGUI>().text);

        // Invoking the button runs choix.Choix. The answer sound starts, "Sure" is typed, and the
        // next clicks move to node 1 and then close the dialogue.
        buttons[0].onClick.Invoke();
        Assert.True(manager.repondAudioSource.isPlaying);
        StandIn.Run(1.5f);
        Assert.Equal("Sure", text.text);
        Click();
        StandIn.Run(1.5f);
        Assert.Equal("Good", text.text);

        Click();
        StandIn.Run(0.2f);
        // Closing deactivates the panel, gives control back and activates the zone's object, which
        // here also sets hasWatch.
        Assert.False(manager.gameObject.activeSelf);
        Assert.True(player.enabled);
        Assert.True(watch.activeSelf);
        Assert.True(GameManager.Instance.hasWatch);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void GamepadChoicesWorkAgainInTheNextConversationAfterOneThatEnded()
    {
        World.Reset();
        PlayerController player = World.Player(out _);
        DialogueManager manager = Manager(player, out Button[] buttons, out TextMeshProUGUI text);
        ZoneDialogue zone = Zone(manager, "Intro", out _);

        for (int visit = 0; visit < 2; visit++)
        {
            World.Enter(player, zone);
            StandIn.Run(1.5f);
            Click();
            StandIn.Run(0.2f);
            StandIn.Press("Choice2");
            StandIn.Run(1.5f);
            Assert.Equal("Never", text.text);
            Click();
            StandIn.Step();
            Assert.False(manager.gameObject.activeSelf);
            Assert.True(player.enabled);
            World.Leave(player);
        }
        Assert.Empty(StandIn.Exceptions);
    }

    /// <summary>
    /// "Choice2" pressed 0.1 s after the first choice, while "Sure" is still typing, must not
    /// replace it; the conversation still ends through node 1.
    /// </summary>
    [Fact]
    public void AnotherGamepadChoiceWhileTheAnswerTypesIsIgnored()
    {
        World.Reset();
        PlayerController player = World.Player(out _);
        DialogueManager manager = Manager(player, out Button[] buttons, out TextMeshProUGUI text);
        ZoneDialogue zone = Zone(manager, "Intro", out _);

        // The first answer is picked with the gamepad, the second with the mouse.
        for (int visit = 0; visit < 2; visit++)
        {
            World.Enter(player, zone);
            StandIn.Run(1.5f);
            Click();
            StandIn.Run(0.2f);
            if (visit == 0)
                StandIn.Press("Choice1");
            else
                buttons[0].onClick.Invoke();
            StandIn.Run(0.1f);
            StandIn.Press("Choice2");
            StandIn.Run(1.5f);
            Assert.Equal("Sure", text.text);
            Click();
            StandIn.Run(1.5f);
            Assert.Equal("Good", text.text);
            Click();
            StandIn.Step();
            World.Leave(player);
        }
        Assert.Empty(StandIn.Exceptions);
    }

    /// <summary>
    /// With looping off, the first entry plays and SkipDialogue closes it in one frame. The second
    /// entry opens nothing but still activates the watch, which the test had switched off before.
    /// </summary>
    [Fact]
    public void NonLoopingDialoguePlaysOnceButItsEndActionsRunOnEachEntry()
    {
        World.Reset();
        PlayerController player = World.Player(out _);
        DialogueManager manager = Manager(player, out _, out _);
        ZoneDialogue zone = Zone(manager, "Once", out GameObject watch, loop: false);

        World.Enter(player, zone);
        StandIn.Run(0.2f);
        Assert.True(manager.gameObject.activeSelf);
        StandIn.Press("SkipDialogue");
        StandIn.Step();
        Assert.False(manager.gameObject.activeSelf);
        Assert.True(player.enabled);
        World.Leave(player);
        watch.SetActive(false);

        World.Enter(player, zone);
        StandIn.Run(0.2f);
        Assert.False(manager.gameObject.activeSelf);
        Assert.True(watch.activeSelf);
        Assert.Empty(StandIn.Exceptions);
    }

    /// <summary>
    /// With stopsPlayer false the player keeps control. Leaving clears isPlayerInZone at once, but
    /// the panel stays open 0.5 s later and is closed, with the text emptied, 2 s after leaving.
    /// </summary>
    [Fact]
    public void LeavingTheZoneClosesTheDialogueOnlyOnceTheLineAndItsSoundsAreDone()
    {
        World.Reset();
        PlayerController player = World.Player(out _);
        DialogueManager manager = Manager(player, out _, out TextMeshProUGUI text);
        ZoneDialogue zone = Zone(manager, "Walk", out _, stopsPlayer: false);

        World.Enter(player, zone);
        StandIn.Run(0.1f);
        Assert.True(player.enabled);
        World.Leave(player);
        Assert.False(zone.isPlayerInZone);
        StandIn.Run(0.5f);
        Assert.True(manager.gameObject.activeSelf);
        StandIn.Run(1.5f);
        Assert.False(manager.gameObject.activeSelf);
        Assert.Equal("", text.text);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void TheHudHidesDuringAConversationAndShowsAfterItInEachLevel()
    {
        // Each level is loaded anew (BuildCore loads the scene), with the manager inactive and the last level's one gone.
        for (int level = 0; level < 2; level++)
        {
            // Each level starts from a reset world and builds a new player, HUD and manager.
            World.Reset();
            PlayerController player = World.Player(out _);
            PlayerUI hud = ItemsScene.Hud();
            ZoneDialogue zone = Zone(Manager(player, out _, out _), "Intro", out _);

            World.Enter(player, zone);
            // All HUD elements are hidden as soon as the zone is entered, before any time has run.
            Assert.All(hud.UIElements, e => Assert.False(e.activeSelf));
            StandIn.Press("SkipDialogue");
            StandIn.Step();
            // After the skip, HUD elements 0 and 2 are shown again.
            Assert.True(hud.UIElements[0].activeSelf && hud.UIElements[2].activeSelf);
        }
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void LeavingTheZoneWhileTheChoicesShowClosesTheDialogueOnceItsSoundsStop()
    {
        // Leaving while the choices are visible closes the dialogue within 1.5 s, and the cursor
        // is locked again.
        World.Reset();
        PlayerController player = World.Player(out _);
        DialogueManager manager = Manager(player, out Button[] buttons, out _);
        ZoneDialogue zone = Zone(manager, "Walk", out _, stopsPlayer: false);

        World.Enter(player, zone);
        StandIn.Run(1.5f);
        Click();
        Assert.True(buttons[0].gameObject.activeSelf);
        World.Leave(player);
        StandIn.Run(1.5f);
        Assert.False(manager.gameObject.activeSelf);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void WithoutAnUnlockedCursorClickIsIgnoredAndTheLineStaysUntilTheEnd()
    {
        World.Reset();
        PlayerController player = World.Player(out _);
        DialogueManager manager = Manager(player, out Button[] buttons, out TextMeshProUGUI text);
        ZoneDialogue zone = Zone(manager, "Locked", out _);
        // unlockCursor is turned off, so the cursor stays locked for the whole conversation.
        World.Set(zone, "unlockCursor", false);

        World.Enter(player, zone);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        StandIn.Run(0.1f);
        // A click 0.1 s in does not finish the line, and a click after the line is typed does not
        // reveal the choices.
        Click();
        Assert.NotEqual("Hello there", text.text);
        StandIn.Run(1.5f);
        Click();
        Assert.False(buttons[0].gameObject.activeSelf);
        Assert.Empty(StandIn.Exceptions);
    }

    /// <summary>
    /// Presses the dialogue's "Click" input and runs one frame so it is handled before the next
    /// assertion.
    /// </summary>
    static void Click()
    {
        StandIn.Press("Click");
        StandIn.Step();
    }

    static ZoneDialogue Zone(DialogueManager manager, string name, out GameObject watch, bool loop = true, bool stopsPlayer = true)
    {
        // Every dialogue name maps to the same conversation text under "Dialogues/en/".
        StandIn.RegisterResource("Dialogues/en/" + name, new TextAsset(Conversation));
        var go = new GameObject("ZoneDialogue");
        // The trigger is a 4 × 4 × 4 box centred at (0, 1, 20).
        go.transform.position = new Vector3(0f, 1f, 20f);
        var box = go.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = new Vector3(4f, 4f, 4f);
        var zone = go.AddComponent<ZoneDialogue>();
        watch = new GameObject("Watch");
        // The watch starts inactive so the tests can see the end of the dialogue activate it.
        watch.SetActive(false);
        World.Set(zone, "dialogueName", name);
        World.Set(zone, "dialogue", manager);
        World.Set(zone, "stopsPlayer", stopsPlayer);
        World.Set(zone, "allowDialogueLoop", loop);
        World.Set(zone, "objectsToActivateOnDialogueEnd", new[] { watch });
        return zone;
    }

    // The dialogue panel as the scene holds it: inactive until a zone activates it.
    static DialogueManager Manager(PlayerController player, out Button[] buttons, out TextMeshProUGUI text)
    {
        var go = new GameObject("DialogueManager");
        // The object is inactive before components are added, so the manager wakes only when a
        // zone activates it.
        go.SetActive(false);
        var manager = go.AddComponent<DialogueManager>();
        text = Program.Child("Text", go.transform).gameObject.AddComponent<TextMeshProUGUI>();
        World.Set(manager, "dialogue", text);
        World.Set(manager, "dialoguePanel", go.AddComponent<Image>());
        World.Set(manager, "skipButton", Program.Child("Skip", go.transform).gameObject);
        buttons = new Button[3];
        for (int i = 0; i < 3; i++)
        {
            var button = Program.Child("Choice" + i, go.transform).gameObject.AddComponent<Button>();
            Program.Child("Label", button.transform).gameObject.AddComponent<TextMeshProUGUI>();
            // Each button's click runs the Choix method of a choix component on that same button.
            button.onClick.AddListener(button.gameObject.AddComponent<choix>().Choix);
            buttons[i] = button;
        }
        World.Set(manager, "buttons", buttons);
        World.Set(manager, "playerControllerComponent", player);
        World.Set(manager, "weaponMovementComponent", player.GetComponentInChildren<WeaponMovement>());
        // Each clip has 44100 samples on one channel at 44100 Hz, which makes it one second long.
        AudioClip Clip(string name) => AudioClip.Create(name, 44100, 1, 44100, false);
        manager.paroleAudioSource = Program.Child("Voice", go.transform).gameObject.AddComponent<AudioSource>();
        manager.repondAudioSource = Program.Child("Answer", go.transform).gameObject.AddComponent<AudioSource>();
        manager.textAudioSource = Program.Child("Typing", go.transform).gameObject.AddComponent<AudioSource>();
        manager.textAudioClip = Clip("Typing");
        manager.textAudioSource.clip = manager.textAudioClip;
        manager.paroleAudioClip = new[] { Clip("Voice") };
        // One answer clip per choice, in the same order as the buttons.
        manager.repondAudioClip = new[] { Clip("Yes"), Clip("No") };
        manager.glitchSound = Clip("Glitch");
        return manager;
    }
}
