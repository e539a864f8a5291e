// Plain stand-in for Unity's Application, Screen, Cursor and QualitySettings: values the game reads and sets; nothing is shown.
namespace UnityEngine
{
    public static class Application
    {
        static string dataPath;
        public static bool isPlaying => true;
        public static bool quitRequested { get; private set; }
        public static string persistentDataPath
        {
            // As the engine, the folder exists once asked for.
            get => System.IO.Directory.CreateDirectory(dataPath ??= System.IO.Path.Combine(System.IO.Path.GetTempPath(), "standin-persistent")).FullName;
            internal set => dataPath = value;
        }
        // As the engine, the preferences are written to disk on quitting.
        public static void Quit() { quitRequested = true; PlayerPrefs.Save(); }
        // A new run: not quitting, the cursor, screen, quality level and listener volume at their start values.
        internal static void Reset()
        {
            quitRequested = false;
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            Screen.Apply(1920, 1080, true);
            QualitySettings.SetQualityLevel(2, false);
            AudioListener.volume = 1f;
        }
        public static bool CanStreamedLevelBeLoaded(string levelName) => SceneManagement.SceneManager.IndexOf(levelName) >= 0;
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; set; } = true;
        static System.Action pending;
        // As the engine, the new resolution takes effect at the end of the frame.
        public static void SetResolution(int width, int height, bool fullscreen) => pending = () => Apply(width, height, fullscreen);
        internal static void Apply(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; fullScreen = fullscreen; pending = null; }
        internal static void EndOfFrame() => pending?.Invoke();
    }

    public static class QualitySettings
    {
        static int level = 2;
        public static string[] names { get; } = { "Low", "Medium", "High" };
        public static int GetQualityLevel() => level;
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) => level = Mathf.Clamp(index, 0, names.Length - 1);
    }
}
