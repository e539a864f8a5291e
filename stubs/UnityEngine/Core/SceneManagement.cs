// Plain stand-in for Unity's SceneManager: loading a scene destroys what is not kept, sets the active scene from the host's scene list and raises sceneLoaded. Scenes hold nothing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal string sceneName;
        internal int index;
        public string name => sceneName;
        public int buildIndex => index;
    }

    public static class SceneManager
    {
        static readonly List<string> buildScenes = new List<string>();
        static readonly List<AsyncOperation> pending = new List<AsyncOperation>();
        static Scene active = new Scene { sceneName = "", index = -1 };
        internal static readonly Scene DontDestroyScene = new Scene { sceneName = "DontDestroyOnLoad", index = -1 };

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        internal static void SetScenes(IEnumerable<string> names) { buildScenes.Clear(); buildScenes.AddRange(names); }
        internal static int IndexOf(string name) => buildScenes.IndexOf(name);
        internal static void Reset() { buildScenes.Clear(); pending.Clear(); active = new Scene { sceneName = "", index = -1 }; sceneLoaded = null; }

        public static Scene GetActiveScene() => active;

        public static void LoadScene(string sceneName) => Load(sceneName, IndexOf(sceneName));
        public static void LoadScene(int sceneBuildIndex) => Load(buildScenes.ElementAtOrDefault(sceneBuildIndex), sceneBuildIndex);

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation();
            int index = IndexOf(sceneName);
            op.onFinish = () => Load(sceneName, index);
            pending.Add(op);
            return op;
        }

        // Called by the frame loop: an asynchronous load completes on the next frame once its activation is allowed.
        internal static void FinishPending()
        {
            foreach (AsyncOperation op in pending.ToArray())
                if (op.allowSceneActivation) { pending.Remove(op); op.Finish(); }
        }

        static void Load(string sceneName, int index)
        {
            if (index < 0 || sceneName == null)
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            // The old scene is torn down at once in this stub; Unity finishes a LoadScene call in
            // the next frame, so the old objects last out the current one.
            foreach (GameObject go in PlayerLoop.AllObjects().Where(g => g.transform.parent == null && !g.keptOnLoad)) PlayerLoop.DestroyNow(go);
            active = new Scene { sceneName = sceneName, index = index };
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
        }
    }
}
