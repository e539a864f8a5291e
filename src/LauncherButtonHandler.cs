/*
 * Switches the launcher between its menu and settings screens and starts the game with the choices
 * stored in LauncherData. The launcher itself runs in an 800×600 window; the Set methods only
 * record values, which StartGame applies.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LauncherButtonHandler : MonoBehaviour
{
    [Header("UI References")]
    [SerializeField] private GameObject menuCanvas;
    [SerializeField] private GameObject settingsCanvas;

    public void Start()
    {
        menuCanvas.SetActive(true);
        settingsCanvas.SetActive(false);
        Screen.SetResolution(800, 600, false);
    }

    public void StartGame()
    {
        // The resolution and quality level come from LauncherData, and the resolution is always
        // set to fullscreen.
        Screen.SetResolution(LauncherData.resolutionWidth, LauncherData.resolutionHeight, true);
        SceneManager.LoadScene("SplashScreen");
        QualitySettings.SetQualityLevel(LauncherData.qualityLevel, true);
    }

    public void OpenSettings()
    {
        settingsCanvas.SetActive(true);
        menuCanvas.SetActive(false);
    }

    public void BackToMenu()
    {
        menuCanvas.SetActive(true);
        settingsCanvas.SetActive(false);
    }

    public void QuitGame()
    {
        Application.Quit();
    }

    public void SetLanguage(string lang)
    {
        LauncherData.language = lang;
    }

    public void SetResolution(int width, int height)
    {
        LauncherData.resolutionWidth = width;
        LauncherData.resolutionHeight = height;
    }

    public void SetQuality(int qualityIndex)
    {
        LauncherData.qualityLevel = qualityIndex;
    }
}
