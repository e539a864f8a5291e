/*
 * Tests the launcher's settings flow: dropdown changes and buttons store the chosen language,
 * resolution and quality in the static LauncherData, and StartGame applies them to the screen and
 * quality settings before loading the next scene. The other tests check that dropdown indices
 * outside the option lists are ignored and that TextMeshMultilanguage and KeyNameLocalizer follow
 * LauncherData.language.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// Issue: menus, options and input — the launcher and the language of texts and key names.
public class LauncherTests
{
    [Fact]
    public void LauncherSettingsLandInLauncherDataAndStartGameAppliesThem()
    {
        World.Reset();
        // The build list holds Launcher then SplashScreen, and StartGame ends on SplashScreen.
        StandIn.SetScenes("Launcher", "SplashScreen");
        var menu = new GameObject("MenuCanvas");
        var settings = new GameObject("SettingsCanvas");
        var launcher = new GameObject("Launcher");
        var buttons = launcher.AddComponent<LauncherButtonHandler>();
        World.Set(buttons, "menuCanvas", menu);
        World.Set(buttons, "settingsCanvas", settings);
        var dropdowns = launcher.AddComponent<DropdownHandler>();
        TMP_Dropdown language = Dropdown(launcher, "en", "fr");
        language.onValueChanged.AddListener(dropdowns.OnLanguageDropdownChanged);
        TMP_Dropdown resolution = Dropdown(launcher, "1920x1080", "2560x1440");
        resolution.onValueChanged.AddListener(dropdowns.OnResolutionDropdownChanged);
        StandIn.Step();
        Assert.True(menu.activeSelf);
        Assert.False(settings.activeSelf);
        // On its first step the launcher leaves the window at 800 by 600, windowed.
        Assert.Equal((800, 600, false), (Screen.width, Screen.height, Screen.fullScreen));

        buttons.OpenSettings();
        Assert.True(settings.activeSelf && !menu.activeSelf);
        // Setting value fires onValueChanged, so the handlers record index 1 of each list.
        language.value = 1;
        resolution.value = 1;
        buttons.SetQuality(1);
        buttons.BackToMenu();
        Assert.True(menu.activeSelf && !settings.activeSelf);
        // Index 1 gives "fr" and 2560 by 1440, and SetQuality(1) gives level 1.
        Assert.Equal(("fr", 2560, 1440, 1), (LauncherData.language, LauncherData.resolutionWidth, LauncherData.resolutionHeight, LauncherData.qualityLevel));

        // The window is reset first, so the change checked below can only come from StartGame.
        Screen.SetResolution(800, 600, false);
        // StartGame applies the stored resolution in full screen and the quality level, and the
        // next step shows the loaded scene.
        buttons.StartGame();
        StandIn.Step();
        Assert.Equal((2560, 1440, true), (Screen.width, Screen.height, Screen.fullScreen));
        Assert.Equal(1, QualitySettings.GetQualityLevel());
        Assert.Equal("SplashScreen", SceneManager.GetActiveScene().name);

        buttons.SetLanguage("en");
        Assert.Equal("en", LauncherData.language);
        buttons.QuitGame();
        Assert.True(Application.quitRequested);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void PlayAppliesTheResolutionChosenNotTheLaunchersWindow()
    {
        World.Reset();
        StandIn.SetScenes("Launcher", "SplashScreen");
        var launcher = new GameObject("Launcher");
        var buttons = launcher.AddComponent<LauncherButtonHandler>();
        World.Set(buttons, "menuCanvas", new GameObject("MenuCanvas"));
        World.Set(buttons, "settingsCanvas", new GameObject("SettingsCanvas"));
        TMP_Dropdown resolution = Dropdown(launcher, "1920x1080", "2560x1440");
        resolution.onValueChanged.AddListener(launcher.AddComponent<DropdownHandler>().OnResolutionDropdownChanged);
        StandIn.Step();

        // The resolution comes from the dropdown alone, without opening settings or going back to
        // the menu.
        resolution.value = 1;
        StandIn.Step();
        buttons.StartGame();
        StandIn.Step();
        Assert.Equal((2560, 1440, true), (Screen.width, Screen.height, Screen.fullScreen));
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void DropdownIndicesOutsideTheListChangeNothing()
    {
        World.Reset();
        var dropdowns = new GameObject("Launcher").AddComponent<DropdownHandler>();
        // The stored resolution is read before the calls so it can be compared afterwards.
        var chosen = (LauncherData.resolutionWidth, LauncherData.resolutionHeight);
        // Index 2 lies outside the two-entry lists, so nothing is changed.
        dropdowns.OnLanguageDropdownChanged(2);
        dropdowns.OnResolutionDropdownChanged(2);
        Assert.Equal(("en", 1920, 1080), (LauncherData.language, Screen.width, Screen.height));
        Assert.Equal(chosen, (LauncherData.resolutionWidth, LauncherData.resolutionHeight));
    }

    [Fact]
    public void TextsFollowTheLanguageAndKeyNamesReadInEnglish()
    {
        World.Reset();
        var label = new GameObject("Label");
        TextMeshProUGUI text = label.AddComponent<TextMeshProUGUI>();
        var multi = label.AddComponent<TextMeshMultilanguage>();
        multi.englishText = "New game";
        multi.frenchText = "Nouvelle partie";
        StandIn.Step();
        // With the default language the label shows englishText, and key names given in French
        // come back in English; a name not in the table, such as lowercase "espace", is returned
        // as it is.
        Assert.Equal("New game", text.text);
        Assert.Equal("Space", KeyNameLocalizer.Localize("Espace"));
        Assert.Equal("Up Arrow", KeyNameLocalizer.Localize("Flèche haut"));
        Assert.Equal("espace", KeyNameLocalizer.Localize("espace"));

        // Texts and key names follow LauncherData.language on the next step: under "fr" the French
        // text shows and key names stay in French.
        LauncherData.language = "fr";
        StandIn.Step();
        Assert.Equal("Nouvelle partie", text.text);
        Assert.Equal("Espace", KeyNameLocalizer.Localize("Espace"));

        // An unknown language such as "de" leaves the label on the French text and key names
        // untranslated.
        LauncherData.language = "de";
        StandIn.Step();
        Assert.Equal("Nouvelle partie", text.text);
        Assert.Equal("Espace", KeyNameLocalizer.Localize("Espace"));
        Assert.Empty(StandIn.Exceptions);
    }

    private static TMP_Dropdown Dropdown(GameObject owner, params string[] options)
    {
        // Options are added in the order given, so index 0 is the first string.
        var dropdown = new GameObject("Dropdown").AddComponent<TMP_Dropdown>();
        dropdown.transform.SetParent(owner.transform, false);
        dropdown.AddOptions(new System.Collections.Generic.List<string>(options));
        return dropdown;
    }
}
