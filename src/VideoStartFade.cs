/*
 * Waits for the VideoPlayer on this object to start, then asks SceneFader to fade out its black
 * overlay, only once.
 */
using UnityEngine;
using UnityEngine.Video;

public class VideoStartFade : MonoBehaviour
{
    private VideoPlayer vPlayer;

    void Start()
    {
        vPlayer = GetComponent<VideoPlayer>();
        vPlayer.started += OnVideoStarted;
    }

    void OnVideoStarted(VideoPlayer source)
    {
        if (SceneFader.Instance != null) SceneFader.Instance.StartFadeIn();
        // Unsubscribing means later restarts of the video do not trigger the fade again.
        vPlayer.started -= OnVideoStarted;
    }
}
