using UnityEngine;

public class DropdownHandler : MonoBehaviour
{
    /// <summary>
    /// The index follows dropdown order: 0 is "en", 1 is "fr". Other indices leave the language
    /// unchanged.
    /// </summary>
    public void OnLanguageDropdownChanged(int index)
    {
        switch (index)
        {
            case 0:
                LauncherData.language = "en";
                break;
            case 1:
                LauncherData.language = "fr";
                break;
        }
    }

    /// <summary>
    /// Resolution applies immediately in fullscreen and is written to LauncherData, which StartGame
    /// applies.
    /// </summary>
    public void OnResolutionDropdownChanged(int index)
    {
        switch (index)
        {
            case 0:
                Screen.SetResolution(1920, 1080, true);
                break;
            case 1:
                Screen.SetResolution(2560, 1440, true);
                break;
            default:
                return;
        }
        LauncherData.resolutionWidth = Screen.width;
        LauncherData.resolutionHeight = Screen.height;
    }
}
