/*
 * Builds the 3D menu scene in code and walks it through the title screen, the head look that turns
 * the camera rig, the hover highlight and label of the object at the centre of view, and the
 * actions a click hands to MainMenuManager. Each action moves the rig to the object's focus point
 * and narrows the field of view before opening a panel, loading Merge or quitting, and Back
 * reverses the move. IsBusy is true while the title screen or a camera move runs, and clicks are
 * then ignored. Timings are checked by running StandIn for set numbers of seconds.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// Issue: menus, options and input — the title screen, the 3D menu's look and pick, and its actions.
public class MainMenuTests
{
    /// <summary>
    /// Handles to everything BuildMenu makes, so the tests can drive and check the scene.
    /// </summary>
    private sealed class Menu
    {
        public MainMenuManager manager;
        public MenuHeadLook look;
        public Transform rig, pitch;
        public Camera camera;
        public GameObject title, cursor, overlay, options, credits;
        public InteractableObject ahead, right;
        public CanvasGroup aheadLabel, rightLabel;
        public Renderer aheadRenderer;
        public AudioSource music;
    }

    // The menu scene: a camera rig turned by MenuHeadLook and moved by MenuCameraController, the manager with its panels,
    // an Options object straight ahead and a Credits object 35 degrees to the right, 5 m away.
    private static Menu BuildMenu()
    {
        // MenuRescale is loaded as the active scene, and Merge is in the build list for New Game.
        StandIn.SetScenes("MenuRescale", "Merge");
        SceneManager.LoadScene("MenuRescale");
        var m = new Menu();
        var scene = new GameObject("Scene");
        // The scene root stays inactive until all components are wired, so they start with their
        // fields set.
        scene.SetActive(false);

        m.rig = Program.Child("CameraRig", scene.transform);
        m.rig.position = new Vector3(0f, 1f, 0f);
        m.pitch = Program.Child("Main Camera", m.rig);
        m.pitch.gameObject.tag = "MainCamera";
        m.camera = m.pitch.gameObject.AddComponent<Camera>();
        m.pitch.gameObject.AddComponent<MenuRaycaster>();
        m.look = m.rig.gameObject.AddComponent<MenuHeadLook>();
        // The head look yaws the rig and pitches this child camera.
        World.Set(m.look, "m_CameraPitch", m.pitch);
        var cameraController = m.rig.gameObject.AddComponent<MenuCameraController>();
        World.Set(cameraController, "m_Camera", m.camera);

        m.manager = Program.Child("MenuManager", scene.transform).gameObject.AddComponent<MainMenuManager>();
        m.title = Program.Child("Title", scene.transform).gameObject;
        m.cursor = Program.Child("CustomCursor", scene.transform).gameObject;
        m.overlay = Program.Child("Overlay", scene.transform).gameObject;
        m.options = Program.Child("Options", scene.transform).gameObject;
        m.credits = Program.Child("Credits", scene.transform).gameObject;
        m.music = m.manager.gameObject.AddComponent<AudioSource>();
        // A ten-second clip, 441000 samples at 44100 Hz, so the music is still playing when it is
        // checked.
        m.music.clip = AudioClip.Create("Music", 441000, 1, 44100, false);
        World.Set(m.manager, "m_CameraController", cameraController);
        World.Set(m.manager, "m_HeadLook", m.look);
        World.Set(m.manager, "m_BackgroundMusic", m.music);
        World.Set(m.manager, "m_CustomCursor", m.cursor);
        World.Set(m.manager, "m_TitleScreenPanel", m.title);
        World.Set(m.manager, "m_OverlayBlocker", m.overlay);
        World.Set(m.manager, "m_OptionsPanel", m.options);
        World.Set(m.manager, "m_CreditsPanel", m.credits);

        m.ahead = Interactable("Television", InteractableObject.MenuAction.Options, new Vector3(0f, 1f, 5f), scene.transform, out m.aheadLabel, out m.aheadRenderer);
        // The Credits object sits on a 5 m circle at 35 degrees: (5 sin 35°, 1, 5 cos 35°), about
        // (2.87, 1, 4.10).
        float yaw = 35f * Mathf.Deg2Rad;
        m.right = Interactable("Bookshelf", InteractableObject.MenuAction.Credits, new Vector3(5f * Mathf.Sin(yaw), 1f, 5f * Mathf.Cos(yaw)), scene.transform, out m.rightLabel, out _);
        scene.SetActive(true);
        StandIn.Step();
        return m;
    }

    private static InteractableObject Interactable(string name, InteractableObject.MenuAction action, Vector3 position, Transform parent,
        out CanvasGroup label, out Renderer renderer)
    {
        Transform t = Program.Child(name, parent);
        t.position = position;
        t.gameObject.AddComponent<BoxCollider>();
        var interactable = t.gameObject.AddComponent<InteractableObject>();
        World.Set(interactable, "m_Action", action);
        Transform focus = Program.Child("Focus", t);
        // The focus point is 1.5 m in front of the object toward -z; the rig moves there when the
        // object is picked.
        focus.position = position - new Vector3(0f, 0f, 1.5f);
        World.Set(interactable, "m_FocusPoint", focus);
        var visual = t.gameObject.AddComponent<InteractableVisual>();
        label = Program.Child("Label", t).gameObject.AddComponent<CanvasGroup>();
        // Labels start hidden and fade in while their object is hovered.
        label.alpha = 0f;
        World.Set(visual, "m_LabelCanvasGroup", label);
        renderer = t.gameObject.AddComponent<MeshRenderer>();
        var glow = t.gameObject.AddComponent<AutoHighlight>();
        // The highlight material's _GlowStrenght float is what Glow reads to tell a hovered object
        // from an idle one.
        glow.highlightMaterial = new Material(Shader.Find("Glow"));
        visual.autoHighlight = new[] { glow };
        return interactable;
    }

    private static Menu AtMenu()
    {
        Menu m = BuildMenu();
        // A key press dismisses the title screen, and 0.1 s lets the manager unlock.
        StandIn.Press("<Keyboard>/space");
        StandIn.Run(0.1f);
        return m;
    }

    private static float Glow(Renderer renderer) => renderer.material.GetFloat("_GlowStrenght");

    [Fact]
    public void TitleScreenWaitsForAKeyThenLooksAndShowsTheCursor()
    {
        World.Reset();
        Menu m = BuildMenu();
        Assert.True(m.title.activeSelf);
        Assert.False(m.options.activeSelf || m.credits.activeSelf || m.overlay.activeSelf || m.cursor.activeSelf);
        Assert.True(m.manager.IsBusy);
        Assert.Equal((CursorLockMode.Locked, false), (Cursor.lockState, Cursor.visible));
        Assert.True(m.music.isPlaying);

        // Mouse movement held during the title screen must not turn the rig.
        StandIn.Hold("<Mouse>/delta", new Vector2(100f, 0f));
        StandIn.Run(0.2f);
        Assert.Equal(0f, m.rig.localEulerAngles.y, 3);
        StandIn.Release("<Mouse>/delta");

        StandIn.Press("<Keyboard>/space");
        StandIn.Step();
        Assert.False(m.title.activeSelf);
        // The title hides on the step of the press, but the manager stays busy for one more step.
        Assert.True(m.manager.IsBusy);
        StandIn.Step();
        Assert.False(m.manager.IsBusy);
        Assert.True(m.cursor.activeSelf);
        Assert.Equal((CursorLockMode.Locked, false), (Cursor.lockState, Cursor.visible));
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void MenuLookTurnsWithinLimitsHoversTheCentredObjectAndAClickHandsItOn()
    {
        World.Reset();
        Menu m = AtMenu();
        StandIn.Run(0.3f);
        // 0.3 s of hover is enough for the label fade to reach 1.
        Assert.Equal(1f, m.aheadLabel.alpha, 3);
        Assert.Equal(0.5f, Glow(m.aheadRenderer));

        StandIn.Hold("<Mouse>/delta", new Vector2(1000f, 0f));
        StandIn.Run(1f);
        StandIn.Release("<Mouse>/delta");
        StandIn.Run(0.3f);
        // Yaw is clamped to 35 degrees either way, so a large mouse move stops exactly on the
        // Credits object.
        Assert.Equal(35f, m.rig.localEulerAngles.y, 1);
        Assert.Equal(0f, m.aheadLabel.alpha);
        Assert.Equal(0f, Glow(m.aheadRenderer));
        Assert.Equal(1f, m.rightLabel.alpha, 3);

        StandIn.Press("<Mouse>/leftButton");
        StandIn.Run(0.5f);
        // The click hands the hovered object to the manager, which within 0.5 s moves the rig to
        // its focus point and narrows the field of view to 35.
        Assert.Equal(m.right.FocusPoint.position, m.rig.position);
        Assert.Equal(35f, m.camera.fieldOfView, 3);
        Assert.True(m.credits.activeSelf);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void HeadLookClampsPitchTakesTheGamepadAndFreezesUnderAPanel()
    {
        World.Reset();
        Menu m = AtMenu();
        StandIn.Hold("<Mouse>/delta", new Vector2(0f, 1000f));
        StandIn.Run(1f);
        StandIn.Release("<Mouse>/delta");
        // Pitch is clamped, and 340 is -20 degrees in Unity's 0 to 360 euler range.
        Assert.Equal(340f, m.pitch.localEulerAngles.x, 1);

        StandIn.Hold("<Gamepad>/leftStick", new Vector2(-1f, 0f));
        StandIn.Run(1f);
        // The stick turns the rig left to the -35 degree limit, read as 325.
        Assert.InRange(m.rig.localEulerAngles.y, 324.9f, 325.1f);
        StandIn.Release("<Gamepad>/leftStick");

        // With a panel open the head look ignores input, so the yaw stays put.
        m.options.SetActive(true);
        StandIn.Hold("<Mouse>/delta", new Vector2(1000f, 0f));
        StandIn.Run(0.5f);
        Assert.InRange(m.rig.localEulerAngles.y, 324.9f, 325.1f);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void OptionsOpensAtItsObjectAndBackReturnsTheCamera()
    {
        World.Reset();
        Menu m = AtMenu();
        Vector3 start = m.rig.position;
        // The second call comes while the first move is running and is ignored; only Options goes
        // ahead.
        m.manager.HandleInteraction(m.ahead);
        m.manager.HandleInteraction(m.right);
        StandIn.Run(0.1f);
        Assert.False(m.options.activeSelf);
        // Mid-move the field of view lies between its start of 60 and its target of 35, and the
        // panel is not yet open.
        Assert.InRange(m.camera.fieldOfView, 35.1f, 59.9f);
        StandIn.Run(0.3f);
        Assert.Equal(m.ahead.FocusPoint.position, m.rig.position);
        Assert.Equal(35f, m.camera.fieldOfView, 3);
        Assert.True(m.options.activeSelf && m.overlay.activeSelf);
        Assert.False(m.manager.IsBusy);
        Assert.Equal((CursorLockMode.None, true, false), (Cursor.lockState, Cursor.visible, m.cursor.activeSelf));

        // Back closes the panel at once and starts the return; the manager stays busy until the
        // rig is home, at a field of view of 60, within 0.4 s.
        StandIn.Press("UI/Back");
        StandIn.Step();
        Assert.False(m.options.activeSelf || m.overlay.activeSelf);
        Assert.True(m.manager.IsBusy);
        StandIn.Run(0.4f);
        Assert.Equal(start, m.rig.position);
        Assert.Equal(60f, m.camera.fieldOfView, 3);
        Assert.False(m.manager.IsBusy);
        Assert.Equal((CursorLockMode.Locked, false, true), (Cursor.lockState, Cursor.visible, m.cursor.activeSelf));
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void NewGameInsertsTheTapeThenLoadsMergeThroughTheLoadingManager()
    {
        World.Reset();
        Menu m = AtMenu();
        var loading = new GameObject("LoadingManager");
        loading.SetActive(false);
        var loader = loading.AddComponent<LoadingManager>();
        Image screen = Program.Child("Screen", loading.transform).gameObject.AddComponent<Image>();
        World.Set(loader, "screen", screen);
        World.Set(loader, "logo", Program.Child("Logo", loading.transform).gameObject);
        loading.SetActive(true);
        Transform tape = Program.Child("Tape", m.manager.transform);
        Transform slot = Program.Child("Slot", m.manager.transform);
        slot.position = new Vector3(0f, 0.5f, 1f);
        World.Set(m.manager, "m_VhsCassette", tape);
        World.Set(m.manager, "m_VhsTargetPosition", slot);
        World.Set(m.ahead, "m_Action", InteractableObject.MenuAction.NewGame);

        m.manager.HandleInteraction(m.ahead);
        StandIn.Run(0.5f);
        // Half a second in, the tape is partway toward the slot's y of 0.5.
        Assert.InRange(tape.position.y, 0.2f, 0.3f);
        StandIn.Run(0.9f);
        Assert.Equal(slot.position, tape.position);
        Assert.Equal(m.ahead.FocusPoint.position, m.rig.position);
        StandIn.Run(0.5f);
        // The loading manager has started but the active scene is still MenuRescale; Merge becomes
        // active 3.5 s later.
        Assert.True(loader.isLoading);
        Assert.Equal("MenuRescale", SceneManager.GetActiveScene().name);

        StandIn.Run(3.5f);
        Assert.Equal("Merge", SceneManager.GetActiveScene().name);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void NewGameWithoutTapeLoadsMergeAtOnceOrUnlocksWhenItIsNotBuilt()
    {
        World.Reset();
        Menu m = AtMenu();
        World.Set(m.ahead, "m_Action", InteractableObject.MenuAction.NewGame);
        // With Merge left out of the build list, New Game cannot load it, so the manager unlocks
        // and shows the cursor again.
        StandIn.SetScenes("MenuRescale");
        m.manager.HandleInteraction(m.ahead);
        StandIn.Run(0.5f);
        Assert.False(m.manager.IsBusy);
        Assert.True(m.cursor.activeSelf);

        // With Merge back and no tape wired, New Game loads it within half a second.
        StandIn.SetScenes("MenuRescale", "Merge");
        m.manager.HandleInteraction(m.ahead);
        StandIn.Run(0.5f);
        Assert.Equal("Merge", SceneManager.GetActiveScene().name);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void AfterNewGameThePauseMenuShowsTheCursorAndContinueHidesIt()
    {
        World.Reset();
        Menu m = AtMenu();
        World.Set(m.ahead, "m_Action", InteractableObject.MenuAction.NewGame);
        m.manager.HandleInteraction(m.ahead);
        StandIn.Run(0.5f);
        // A player and a pause menu are built after Merge loads, to check that the cursor, hidden
        // in the menu, follows the pause menu.
        PlayerController player = World.Player(out _);
        World.BuildPause(player, out Canvas canvas, out _);
        var buttons = canvas.gameObject.AddComponent<PauseButtonHandler>();
        canvas.gameObject.AddComponent<AudioSource>();

        StandIn.Press("Player/Pause");
        StandIn.Run(0.1f);
        Assert.Equal((CursorLockMode.None, true), (Cursor.lockState, Cursor.visible));
        buttons.ContinueButton();
        StandIn.Step();
        Assert.Equal((CursorLockMode.Locked, false), (Cursor.lockState, Cursor.visible));
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void QuitOpensTheDoorZoomsThenQuits()
    {
        World.Reset();
        Menu m = AtMenu();
        var door = new GameObject("Door").AddComponent<Animator>();
        World.Set(m.manager, "m_DoorAnimator", door);
        World.Set(m.right, "m_Action", InteractableObject.MenuAction.Quit);
        m.manager.HandleInteraction(m.right);
        StandIn.Step();
        // Quit first sets the door animator's isOpen, then moves the rig; quit is requested only
        // after the extra half second.
        Assert.True(door.GetBool("isOpen"));
        StandIn.Run(1f);
        Assert.Equal(m.right.FocusPoint.position, m.rig.position);
        Assert.False(Application.quitRequested);
        StandIn.Run(0.5f);
        Assert.True(Application.quitRequested);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void ClicksWhileBusyOrWithoutManagerAreIgnored()
    {
        World.Reset();
        Menu m = BuildMenu();
        // Without a key press the manager is still on the title screen and busy, so the click
        // moves nothing.
        m.manager.HandleInteraction(m.ahead);
        StandIn.Run(0.5f);
        Assert.Equal(new Vector3(0f, 1f, 0f), m.rig.position);
        Assert.False(m.options.activeSelf);

        // With the manager destroyed, Interact must not throw.
        Object.DestroyImmediate(m.manager.gameObject);
        m.ahead.Interact();
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void PanelButtonsSwapPanelsCloseThroughTheManagerLoadAndQuit()
    {
        World.Reset();
        Menu m = AtMenu();
        var buttons = m.manager.gameObject.AddComponent<MainMenuButtonHandler>();
        World.Set(buttons, "titlePanel", m.title);
        World.Set(buttons, "settingsPanel", m.options);
        World.Set(buttons, "creditsPanel", m.credits);
        // The title panel is shown again so that SettingsButton can be seen to hide it.
        m.title.SetActive(true);
        buttons.SettingsButton();
        Assert.True(m.options.activeSelf && !m.title.activeSelf);
        // BackToTitle closes the settings through the manager, which runs the camera return and
        // stays busy for up to 0.4 s.
        buttons.BackToTitle();
        Assert.False(m.options.activeSelf);
        Assert.True(m.manager.IsBusy);
        StandIn.Run(0.4f);
        Assert.False(m.manager.IsBusy);
        buttons.CreditsButton();
        Assert.True(m.credits.activeSelf);

        buttons.QuitGame();
        Assert.True(Application.quitRequested);
        // PlayButton loads Merge, active on the next step.
        buttons.PlayButton();
        StandIn.Step();
        Assert.Equal("Merge", SceneManager.GetActiveScene().name);
        Assert.Empty(StandIn.Exceptions);
    }
}
