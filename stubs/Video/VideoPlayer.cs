// Plain stand-in for Unity's VideoPlayer (UnityEngine.Video): Play raises started; no video is decoded or shown.
namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public new event EventHandler started;

        public void Play() => started?.Invoke(this);
    }
}
