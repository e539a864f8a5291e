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
    /// Resolution applies in fullscreen at the end of the frame, and the size chosen is written to
    /// LauncherData, which StartGame applies.
    /// </summary>
    public void OnResolutionDropdownChanged(int index)
    {
        switch (index)
        {
            case 0:
                Screen.SetResolution(LauncherData.resolutionWidth = 1920, LauncherData.resolutionHeight = 1080, true);
                break;
            case 1:
                Screen.SetResolution(LauncherData.resolutionWidth = 2560, LauncherData.resolutionHeight = 1440, true);
                break;
            default:
                return;
        }
    }
}
