// Plain stand-in for Unity's Resources, ScriptableObject and TextAsset: Load returns what the host registered under a path (StandIn.RegisterResource).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();

        internal static void Register(string path, Object asset) => registered[path] = asset;
        internal static void Reset() => registered.Clear();

        public static Object Load(string path) => registered.TryGetValue(path, out Object o) && Object.Alive(o) ? o : null;
        public static T Load<T>(string path) where T : Object => Load(path) as T;
        /// <summary>
        /// Built-in resources exist here only if registered under that path; Unity ships them with
        /// the engine.
        /// </summary>
        public static T GetBuiltinResource<T>(string path) where T : Object => Load<T>(path);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            ObjectCloner.InitSerialized(so);
            so.name = "";
            return so;
        }
    }

    public class TextAsset : Object
    {
        public TextAsset() : this("") { }
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
    }
}
