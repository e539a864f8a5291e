// Plain stand-in for Unity's AudioMixerGroup (UnityEngine.Audio): a named asset that sources route to; no mixing is done.
namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }
}
