// The host's handle on the stand-in engine: what Unity does on its own and a host program must drive here. Nothing in src/ calls it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class StandIn
    {
        /// <summary>Exceptions the game's scripts threw inside engine messages (logged, as the engine does).</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();

        /// <summary>Runs one frame of dt seconds (unscaled).</summary>
        public static void Step(float dt = 1f / 60f) => PlayerLoop.Step(dt);

        /// <summary>Runs frames of dt seconds for the given time.</summary>
        public static void Run(float seconds, float dt = 1f / 60f)
        {
            int frames = Mathf.Max(1, Mathf.RoundToInt(seconds / dt));
            for (int i = 0; i < frames; i++) PlayerLoop.Step(dt);
        }

        /// <summary>Empties the world: every object destroyed, clocks, input, physics, scenes and prefs back to their start.</summary>
        public static void Reset()
        {
            PlayerLoop.Reset();
            Time.Reset();
            Application.Reset();
            Exceptions.Clear();
            SceneManagement.SceneManager.Reset();
            Resources.Reset();
            PlayerPrefs.Reset();
            LayerMask.Reset();
            InputReset();
            PhysicsReset();
        }

        /// <summary>Gives the scene list of the build (index = buildIndex) and makes the first one active.</summary>
        public static void SetScenes(params string[] sceneNames) => SceneManagement.SceneManager.SetScenes(sceneNames);

        /// <summary>A prefab asset: an active GameObject outside the world (no messages, not found, kept across scene loads)
        /// whose Instantiate clones are live. Add its components and children (parented at once) after this call.</summary>
        public static GameObject Prefab(string name)
        {
            var go = new GameObject(name) { isAsset = true };
            return go;
        }

        /// <summary>Makes Resources.Load(path) return the asset.</summary>
        public static void RegisterResource(string path, Object asset) => Resources.Register(path, asset);

        /// <summary>Sets the folder behind Application.persistentDataPath (PlayerPrefs and saves) and reloads PlayerPrefs from it.</summary>
        public static void SetPersistentDataPath(string folder) { Application.persistentDataPath = folder; PlayerPrefs.Reset(); }

        internal static void BeginFrame() => InputBeginFrame();
        internal static void PhysicsStep(float dt) => PhysicsSimulate(dt);

        // Each written by its part of the stand-in: the input system and the physics.
        static partial void InputBeginFrame();
        static partial void InputReset();
        static partial void PhysicsSimulate(float dt);
        static partial void PhysicsReset();
    }
}
