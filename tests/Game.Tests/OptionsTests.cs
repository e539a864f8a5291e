/*
 * Tests for the options panel, the swap between the controls and options panels, and the controls
 * list with its key rebinding. Each test runs in a simulated Unity world that World.Reset clears.
 * StandIn steps frames and presses inputs, and each test checks that StandIn.Exceptions stayed
 * empty. BuildOptions and BuildControls build their panel inactive, fill the serialized references
 * with World.Set, and only then activate it, so the components start with every field in place.
 * Restart carries the persistent-data folder across a reset, so preferences and rebinds saved in
 * one run are read by the next.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

// Issue: menus, options and input — the options panel and the rebinding of controls.
public class OptionsTests
{
    /// <summary>
    /// Handles to one built options panel, so a test can move the widgets and read back the texts
    /// and the look sensitivity that the controller writes.
    /// </summary>
    private sealed class Options
    {
        public OptionsMenuController controller;
        public Slider volume, sensitivity;
        public TextMeshProUGUI volumeText, sensitivityText;
        public Toggle fullscreen;
        public TMP_Dropdown quality;
        public MenuHeadLook look;
    }

    // The options panel as the menu scene holds it, built inactive and then shown.
    private static Options BuildOptions()
    {
        var o = new Options();
        var panel = new GameObject("OptionsPanel");
        // The panel stays inactive until every reference below is set, so the controller's startup
        // runs only at the final SetActive(true), with all of its fields filled.
        panel.SetActive(false);
        o.controller = panel.AddComponent<OptionsMenuController>();
        o.volume = Program.Child("Volume", panel.transform).gameObject.AddComponent<Slider>();
        o.sensitivity = Program.Child("Sensitivity", panel.transform).gameObject.AddComponent<Slider>();
        // With this range, a saved sensitivity of 0 is expected to come back as the 0.001 floor.
        o.sensitivity.minValue = 0.001f;
        o.sensitivity.maxValue = 0.1f;
        o.volumeText = Program.Child("VolumeValue", panel.transform).gameObject.AddComponent<TextMeshProUGUI>();
        o.sensitivityText = Program.Child("SensitivityValue", panel.transform).gameObject.AddComponent<TextMeshProUGUI>();
        o.fullscreen = Program.Child("Fullscreen", panel.transform).gameObject.AddComponent<Toggle>();
        o.quality = Program.Child("Quality", panel.transform).gameObject.AddComponent<TMP_Dropdown>();
        // The head-look component sits on its own object outside the panel and is reached only
        // through m_MenuHeadLook.
        o.look = new GameObject("CameraRig").AddComponent<MenuHeadLook>();
        // World.Set writes the controller's serialized fields by name, as the scene's inspector
        // wiring would.
        World.Set(o.controller, "m_MasterVolumeSlider", o.volume);
        World.Set(o.controller, "m_MasterVolumeValueText", o.volumeText);
        World.Set(o.controller, "m_LookSensitivitySlider", o.sensitivity);
        World.Set(o.controller, "m_LookSensitivityValueText", o.sensitivityText);
        World.Set(o.controller, "m_FullscreenToggle", o.fullscreen);
        World.Set(o.controller, "m_QualityDropdown", o.quality);
        World.Set(o.controller, "m_MenuHeadLook", o.look);
        panel.SetActive(true);
        return o;
    }

    // Next start of the game: a fresh world on the same saved data.
    private static void Restart()
    {
        // The folder is captured before World.Reset and handed back afterwards, so the next world
        // reads the same saved data.
        string folder = Application.persistentDataPath;
        World.Reset();
        StandIn.SetPersistentDataPath(folder);
    }

    [Fact]
    public void OptionsAreAppliedShownSavedAndReadBackAtTheNextStart()
    {
        World.Reset();
        Options o = BuildOptions();
        // Defaults when nothing is saved: volume 1 shown as 100%, sensitivity 0.08, and quality on
        // the last of the three levels.
        Assert.Equal(("100%", "0.08"), (o.volumeText.text, o.sensitivityText.text));
        Assert.Equal(new[] { "Low", "Medium", "High" }, o.quality.options.Select(x => x.text));
        Assert.Equal(2, o.quality.value);

        // Setting the widget values fires their change events, and the controller applies each one
        // at once. A volume of 0.756 is shown as 76% after rounding.
        o.volume.value = 0.756f;
        o.sensitivity.value = 0.05f;
        o.fullscreen.isOn = false;
        o.quality.value = 0;
        // The last argument compares to 3 decimal places.
        Assert.Equal(0.756f, AudioListener.volume, 3);
        Assert.Equal(("76%", "0.05"), (o.volumeText.text, o.sensitivityText.text));
        Assert.Equal(0.05f, World.Get<float>(o.look, "m_LookSensitivity"), 3);
        Assert.False(Screen.fullScreen);
        Assert.Equal(0, QualitySettings.GetQualityLevel());

        // The second panel must load every value saved above and apply it to the audio, the
        // screen, the quality level and the head look.
        Restart();
        Options again = BuildOptions();
        Assert.Equal(0.756f, again.volume.value, 3);
        Assert.Equal(0.756f, AudioListener.volume, 3);
        Assert.Equal(("76%", "0.05"), (again.volumeText.text, again.sensitivityText.text));
        Assert.Equal(0.05f, World.Get<float>(again.look, "m_LookSensitivity"), 3);
        Assert.False(again.fullscreen.isOn || Screen.fullScreen);
        Assert.Equal((0, 0), (again.quality.value, QualitySettings.GetQualityLevel()));
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void SavedQualityIsClampedAndSensitivityKeepsItsFloor()
    {
        World.Reset();
        // A saved quality of 5 is past the three options, and a saved sensitivity of 0 is below
        // the slider minimum. The expected results are index 2 and 0.001.
        PlayerPrefs.SetInt("Options_QualityIndex", 5);
        PlayerPrefs.SetFloat("Options_LookSensitivity", 0f);
        Options o = BuildOptions();
        Assert.Equal((2, 2), (o.quality.value, QualitySettings.GetQualityLevel()));
        Assert.Equal(0.001f, World.Get<float>(o.look, "m_LookSensitivity"));
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void ControlsAndOptionsPanelsSwapSoExactlyOneShows()
    {
        World.Reset();
        var swap = new GameObject("Settings").AddComponent<OpenControlsOption>();
        var controls = new GameObject("Controls");
        var options = new GameObject("Options");
        // Both panels start active, so each call must turn one on and the other off.
        World.Set(swap, "ControlsCommand", controls);
        World.Set(swap, "OptionCommand", options);
        swap.OpenControl();
        Assert.True(controls.activeSelf && !options.activeSelf);
        swap.CloseControl();
        Assert.True(options.activeSelf && !controls.activeSelf);
    }

    /// <summary>
    /// Handles to the built controls panel: the list generator, the rebind popup and its
    /// current-binding label.
    /// </summary>
    private sealed class Controls
    {
        public ControlsListGenerator list;
        public GameObject popup;
        public TextMeshProUGUI current;
    }

    // The controls panel: a row prefab with its name and two rebind buttons, the list's content and the rebind popup.
    private static Controls BuildControls()
    {
        var c = new Controls();
        // Row and Key find each row and its labels through these child names: ActionNameText, and
        // KeyboardButton and GamepadButton, each with a RebindUI and a Text child.
        GameObject row = StandIn.Prefab("ActionEntry");
        Program.Child("ActionNameText", row.transform).gameObject.AddComponent<TextMeshProUGUI>();
        foreach (string button in new[] { "KeyboardButton", "GamepadButton" })
        {
            Transform b = Program.Child(button, row.transform);
            b.gameObject.AddComponent<RebindUI>();
            Program.Child("Text", b).gameObject.AddComponent<TextMeshProUGUI>();
        }
        c.popup = new GameObject("RebindPopup");
        // The current-binding label sits under Background inside the popup.
        c.current = Program.Child("CurrentBindingText", Program.Child("Background", c.popup.transform)).gameObject.AddComponent<TextMeshProUGUI>();
        c.popup.SetActive(false);
        var panel = new GameObject("ControlsPanel");
        panel.SetActive(false);
        c.list = panel.AddComponent<ControlsListGenerator>();
        // The list reads the project-wide actions asset, the same one the rebind tests query
        // through InputSystem.actions.
        c.list.inputActions = InputSystem.actions;
        c.list.actionEntryPrefab = row;
        c.list.contentParent = Program.Child("Content", panel.transform);
        c.list.rebindPopup = c.popup;
        panel.SetActive(true);
        // One step lets the list build its rows before the caller reads them.
        StandIn.Step();
        return c;
    }

    /// <summary>
    /// Picks the nth row with this label, because a composite such as Move gives several rows of
    /// one name (W, then Up Arrow). ElementAt throws when fewer rows match.
    /// </summary>
    private static Transform Row(Controls c, string name, int nth = 0) =>
        c.list.contentParent.Cast<Transform>().Where(r => r.Find("ActionNameText").GetComponent<TMP_Text>().text == name).ElementAt(nth);

    /// <summary>
    /// Reads the label of one of the row's two buttons.
    /// </summary>
    private static string Key(Transform row, string button) => row.Find(button + "/Text").GetComponent<TMP_Text>().text;

    [Fact]
    public void ControlsListShowsOneRowPerPlayerBindingWithItsKeyboardAndGamepadKeys()
    {
        World.Reset();
        Controls c = BuildControls();
        // One row per player binding: 29 in all.
        Assert.Equal(29, c.list.contentParent.childCount);
        Transform jump = Row(c, "Jump");
        Assert.Equal(("Space", "A"), (Key(jump, "KeyboardButton"), Key(jump, "GamepadButton")));
        Transform up = Row(c, "Move (up)");
        Assert.Equal(("W", "Left Stick"), (Key(up, "KeyboardButton"), Key(up, "GamepadButton")));
        Assert.Equal("Up Arrow", Key(Row(c, "Move (up)", 1), "KeyboardButton"));
        // Dash has no gamepad binding, so its gamepad button is hidden.
        Assert.False(Row(c, "Dash").Find("GamepadButton").gameObject.activeSelf);
        Assert.Equal("Delta", Key(Row(c, "Look"), "KeyboardButton"));
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void RebindingAKeySavesItLoadRebindAppliesItAtTheNextStartAndResetRemovesIt()
    {
        World.Reset();
        Controls c = BuildControls();
        Transform jump = Row(c, "Jump");
        // Starting a rebind opens the popup showing the current key and disables the action while
        // it listens.
        jump.Find("KeyboardButton").GetComponent<RebindUI>().StartRebind();
        Assert.True(c.popup.activeSelf);
        Assert.Equal("Actuel : Space", c.current.text);
        Assert.False(InputSystem.actions.FindAction("Jump").enabled);

        // After k is pressed and 0.2 s pass, binding 0 takes the new path. The label reads K, the
        // popup closes, the action is enabled again, and the override is saved under "rebinds".
        StandIn.Press("<Keyboard>/k");
        StandIn.Run(0.2f);
        InputAction action = InputSystem.actions.FindAction("Jump");
        Assert.Equal("<Keyboard>/k", action.bindings[0].effectivePath);
        Assert.Equal("K", Key(jump, "KeyboardButton"));
        Assert.False(c.popup.activeSelf);
        Assert.True(action.enabled);
        Assert.Contains("<Keyboard>/k", PlayerPrefs.GetString("rebinds"));
        StandIn.Press("<Keyboard>/k");
        StandIn.Step();
        Assert.True(action.WasPressedThisFrame());

        // The fresh world shows the default space key until a LoadRebind is activated, which
        // applies the saved override again.
        Application.Quit();
        Restart();
        Assert.Equal("<Keyboard>/space", InputSystem.actions.FindAction("Jump").bindings[0].effectivePath);
        var loader = new GameObject("LoadRebind");
        loader.SetActive(false);
        loader.AddComponent<LoadRebind>().inputActions = InputSystem.actions;
        loader.SetActive(true);
        Assert.Equal("<Keyboard>/k", InputSystem.actions.FindAction("Jump").bindings[0].effectivePath);

        c = BuildControls();
        Assert.Equal("K", Key(Row(c, "Jump"), "KeyboardButton"));
        // Resetting drops the override, deletes the saved key and rebuilds the list with the same
        // 29 rows.
        c.list.ResetAllBindings();
        StandIn.Step();
        Assert.Equal("<Keyboard>/space", InputSystem.actions.FindAction("Jump").bindings[0].effectivePath);
        Assert.False(PlayerPrefs.HasKey("rebinds"));
        Assert.Equal(29, c.list.contentParent.childCount);
        Assert.Equal("Space", Key(Row(c, "Jump"), "KeyboardButton"));
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void EscapeCancelsARebindAndLeavesTheBinding()
    {
        World.Reset();
        Controls c = BuildControls();
        Transform up = Row(c, "Move (up)");
        up.Find("GamepadButton").GetComponent<RebindUI>().StartRebind();
        // Escape ends the listening without a change: the popup closes, Move is enabled again, the
        // label is kept and nothing is saved.
        StandIn.Press("<Keyboard>/escape");
        StandIn.Run(0.2f);
        Assert.False(c.popup.activeSelf);
        Assert.True(InputSystem.actions.FindAction("Move").enabled);
        Assert.Equal("Left Stick", Key(up, "GamepadButton"));
        Assert.False(PlayerPrefs.HasKey("rebinds"));
        Assert.Empty(StandIn.Exceptions);
    }
}
