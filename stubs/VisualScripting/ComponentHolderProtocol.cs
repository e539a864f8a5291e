// Plain stand-in for Visual Scripting's ComponentHolderProtocol (Unity.VisualScripting): the game object behind a GameObject or a Component.
namespace Unity.VisualScripting
{
    public static class ComponentHolderProtocol
    {
        public static UnityEngine.GameObject GameObject(this UnityEngine.Object uo) =>
            uo is UnityEngine.GameObject go ? go : uo is UnityEngine.Component c ? c.gameObject : null;

        public static T AddComponent<T>(this UnityEngine.Object uo) where T : UnityEngine.Component =>
            uo.GameObject().AddComponent<T>();
    }
}
