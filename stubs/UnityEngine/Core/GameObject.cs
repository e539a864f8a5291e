// Plain stand-in for Unity's GameObject: components (RequireComponent honoured), activation with OnEnable/OnDisable, tags, layers and the static look-ups.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal Transform transformComponent;
        [NonSerialized] internal bool active = true;
        [NonSerialized] internal bool keptOnLoad;
        [NonSerialized] internal bool isAsset;
        [NonSerialized] internal Scene sceneOwner;
        [NonSerialized] string tagName = "Untagged";
        [NonSerialized] int layerIndex;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, new Type[0]) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = components.Contains(typeof(RectTransform));
            transformComponent = rect ? new RectTransform() : new Transform();
            transformComponent.owner = this;
            this.components.Add(transformComponent);
            sceneOwner = SceneManager.GetActiveScene();
            PlayerLoop.Register(this);
            foreach (Type t in components) if (t != typeof(RectTransform) && t != typeof(Transform)) AddComponent(t);
        }

        // Built without registration nor components, for Instantiate.
        internal GameObject(bool forClone) { }

        public Transform transform => transformComponent;
        public GameObject gameObject => this;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && !destroyed && (transformComponent.parent == null ? !isAsset : transformComponent.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Any string is stored as the tag here, unlike Unity, which throws for a tag that is not
        /// defined in the project's tag list.
        /// </summary>
        public string tag { get => tagName; set => tagName = value; }
        /// <summary>
        /// Any number is stored as the layer here, whereas Unity accepts only layers 0 to 31.
        /// </summary>
        public int layer { get => layerIndex; set => layerIndex = value; }
        public Scene scene => keptOnLoad ? SceneManager.DontDestroyScene : sceneOwner;
        public bool CompareTag(string tag) => tagName == tag;

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool before = activeInHierarchy;
            active = value;
            if (before != activeInHierarchy) PlayerLoop.ActivationChanged(this, !before);
        }

        // Components
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && GetComponent(t) == null && !t.IsAbstract) AddComponent(t);
            if (componentType == typeof(RectTransform)) return transformComponent as RectTransform ?? SwapToRectTransform();
            var c = (Component)Activator.CreateInstance(componentType, true);
            ObjectCloner.InitSerialized(c);
            c.owner = this;
            components.Add(c);
            if (activeInHierarchy) PlayerLoop.Awaken(c);
            return c;
        }

        // As the engine does, a RectTransform takes the place of the plain Transform, keeping its pose, parent and children.
        RectTransform SwapToRectTransform()
        {
            Transform old = transformComponent;
            var rt = new RectTransform { owner = this, localPosition = old.localPosition, localRotation = old.localRotation, localScale = old.localScale };
            rt.parentTransform = old.parentTransform;
            if (rt.parentTransform != null) rt.parentTransform.children[rt.parentTransform.children.IndexOf(old)] = rt;
            foreach (Transform child in old.children) { child.parentTransform = rt; rt.children.Add(child); }
            components[components.IndexOf(old)] = rt;
            transformComponent = rt;
            old.destroyed = true;
            return rt;
        }

        public T GetComponent<T>() => transformComponent.GetComponent<T>();
        public Component GetComponent(Type type) => transformComponent.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => transformComponent.TryGetComponent(out component);
        public T[] GetComponents<T>() => transformComponent.GetComponents<T>();
        public T GetComponentInChildren<T>() => transformComponent.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => transformComponent.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => transformComponent.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => transformComponent.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => transformComponent.GetComponentInParent<T>();
        public T GetComponentInParent<T>(bool includeInactive) => transformComponent.GetComponentInParent<T>(includeInactive);

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => transformComponent.SendMessage(methodName, value, options);
        public void SendMessage(string methodName, SendMessageOptions options) => transformComponent.SendMessage(methodName, null, options);
        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => transformComponent.BroadcastMessage(methodName, parameter, options);

        // Look-ups
        public static GameObject Find(string name)
        {
            if (name.Contains('/'))
            {
                string[] parts = name.TrimStart('/').Split('/', 2);
                foreach (GameObject root in PlayerLoop.AllObjects().Where(g => g.transform.parent == null && g.activeInHierarchy && g.name == parts[0]))
                {
                    Transform t = parts.Length > 1 ? root.transform.Find(parts[1]) : root.transform;
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return PlayerLoop.AllObjects().FirstOrDefault(g => g.activeInHierarchy && g.name == name);
        }
        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
        /// <summary>
        /// An undefined tag simply finds nothing here, whereas Unity throws for it.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => PlayerLoop.AllObjects().FirstOrDefault(g => g.activeInHierarchy && g.tagName == tag);
        public static GameObject[] FindGameObjectsWithTag(string tag) => PlayerLoop.AllObjects().Where(g => g.activeInHierarchy && g.tagName == tag).ToArray();
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
}
