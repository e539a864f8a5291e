/// <summary>
/// Static launcher settings with defaults, readable across scenes without any instance.
/// </summary>
public class LauncherData
{
    public static string language = "en";
    public static int resolutionWidth = 1920;
    public static int resolutionHeight = 1080;
    public static int qualityLevel = 0;
}
