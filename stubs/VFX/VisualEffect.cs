// Plain stand-in for the Visual Effect Graph component (UnityEngine.VFX): accepts play, stop, events and exposed properties, and shows nothing.
namespace UnityEngine.VFX
{
    public class VisualEffect : Behaviour
    {
        public void Play() { }
        public void Stop() { }
        public void SendEvent(string eventName) { }
        public void SetFloat(string name, float f) { }
        public void SetVector3(string name, Vector3 v) { }
    }
}
