/*
 * Drives the menu scene's components through timed steps and checks positions, alphas and scene
 * names at set moments: the decor's back-and-forth motion, the credits scroll with and without
 * looping, the logo splash that ends by loading the menu scene, and the black overlay that fades
 * when a video first plays. Each test starts from World.Reset and builds its objects inactive
 * where fields must be set first.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;

// Issue 9, jobs 10 to 13: the menu decor's motion, the credits, the splash screen and the fade in on video start.
public class MenuSceneTests
{
    [Fact]
    public void MenuDecorMovesTurnsAndScalesThenReversesEveryDuration()
    {
        World.Reset();
        var decor = new GameObject("Decor");
        // Kept inactive until speed and duration are set, because Unity runs Awake and OnEnable on
        // a component only once its object becomes active.
        decor.SetActive(false);
        var motion = decor.AddComponent<MapMovement>();
        World.Set(motion, "speed", 0.6f);
        World.Set(motion, "duration", 1f);
        decor.SetActive(true);

        StandIn.Step();
        Assert.Equal(0.01f, decor.transform.position.x, 4);
        StandIn.Run(0.5f);
        Assert.Equal(-0.29f, decor.transform.position.y, 2);
        Assert.Equal(0.71f, decor.transform.localScale.z, 2);
        Assert.InRange(decor.transform.eulerAngles.x, 359f, 360f);
        StandIn.Run(1f);
        Assert.InRange(decor.transform.position.z, -0.31f, -0.27f);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void CreditsStartBelowTheViewAndScrollUpThenLoop()
    {
        World.Reset();
        ScrollingCredits credits = Credits(out RectTransform content, loop: true);
        // With timeScale at 0 the content must still rise 500 in one second (-850 to -350), so the
        // scroll cannot depend on scaled time.
        Time.timeScale = 0f;

        credits.gameObject.SetActive(true);
        Assert.Equal(-850f, content.anchoredPosition.y);
        StandIn.Run(1f);
        Assert.Equal(-350f, content.anchoredPosition.y, 0);
        // Another 2.05 seconds would carry it to -350 + 1025 = 675, above the 650 to 660 top, so
        // with looping it must have wrapped back near the -850 start.
        StandIn.Run(2.05f);
        Assert.InRange(content.anchoredPosition.y, -850f, -800f);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void CreditsWithoutLoopStopAtTheTopAndRestartWhenEnabledAgain()
    {
        World.Reset();
        ScrollingCredits credits = Credits(out RectTransform content, loop: false);

        credits.gameObject.SetActive(true);
        // 3.5 seconds at 500 would take it from -850 to 900; without looping it must stop at the
        // top, 650 to 660, and stay there.
        StandIn.Run(3.5f);
        float top = content.anchoredPosition.y;
        Assert.InRange(top, 650f, 660f);
        StandIn.Run(1f);
        Assert.Equal(top, content.anchoredPosition.y);

        credits.gameObject.SetActive(false);
        credits.gameObject.SetActive(true);
        // Disabling and enabling again must put the content back at -850 at once.
        Assert.Equal(-850f, content.anchoredPosition.y);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void SplashFadesEachLogoInAndOutThenLoadsTheMenu()
    {
        World.Reset();
        StandIn.SetScenes("Splash", "MenuRescale");
        SceneManager.LoadScene("Splash");
        var go = new GameObject("Splash");
        go.SetActive(false);
        var splash = go.AddComponent<SplashScreenAnimationHandler>();
        RawImage first = new GameObject("Logo1").AddComponent<RawImage>(), second = new GameObject("Logo2").AddComponent<RawImage>();
        World.Set(splash, "logos", new[] { first, second });
        splash.fadeInDuration = splash.animDuration = splash.fadeOutDuration = 1f;
        go.SetActive(true);

        // With every duration at 1, each logo fades in for 1 s, holds 1 s and fades out 1 s: the
        // first is half in at 0.5 s, full at 1.5 s and half out at 2.5 s; at 3.5 s the second,
        // started at 3 s, is half in.
        StandIn.Run(0.5f);
        Assert.Equal(0.5f, first.color.a, 1);
        Assert.Equal(0f, second.color.a);
        StandIn.Run(1f);
        Assert.Equal(1f, first.color.a);
        StandIn.Run(1f);
        Assert.Equal(0.5f, first.color.a, 1);
        StandIn.Run(1f);
        Assert.InRange(first.color.a, 0f, 0.02f);
        Assert.InRange(second.color.a, 0.4f, 0.6f);
        Assert.Equal("Splash", SceneManager.GetActiveScene().name);
        // The second logo finishes at 6 s, so by 6.1 s the menu scene must be active.
        StandIn.Run(2.6f);
        Assert.Equal("MenuRescale", SceneManager.GetActiveScene().name);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void VideoStartFadesOutTheBlackOverlayOnlyOnTheFirstStart()
    {
        World.Reset();
        new GameObject("SceneFader").AddComponent<SceneFader>();
        GameObject black = GameObject.Find("BlackScreen");
        Assert.Equal(Color.black, black.GetComponent<Image>().color);
        var video = new GameObject("Video").AddComponent<VideoPlayer>();
        video.gameObject.AddComponent<VideoStartFade>();
        // No fade before the video plays: after a second the overlay is still fully opaque.
        StandIn.Run(1f);
        Assert.Equal(1f, black.GetComponent<Image>().color.a);

        video.Play();
        StandIn.Run(0.5f);
        // The second Play must not restart the fade: 0.75 s after the first start the alpha must
        // be near 0.25, timed from the first Play, and by 1.05 s the overlay must be inactive.
        video.Play();
        StandIn.Run(0.25f);
        Assert.InRange(black.GetComponent<Image>().color.a, 0.2f, 0.3f);
        StandIn.Run(0.3f);
        Assert.False(black.activeSelf);
        Assert.Empty(StandIn.Exceptions);
    }

    // The credits panel, inactive until shown: content 800 tall in a viewport 600 tall, scrolling 500 per second.
    static ScrollingCredits Credits(out RectTransform content, bool loop)
    {
        var go = new GameObject("Credits");
        go.SetActive(false);
        var credits = go.AddComponent<ScrollingCredits>();
        RectTransform viewport = Program.Child("Viewport", go.transform).gameObject.AddComponent<Image>().rectTransform;
        viewport.sizeDelta = new Vector2(400f, 600f);
        content = Program.Child("Content", viewport).gameObject.AddComponent<Image>().rectTransform;
        content.sizeDelta = new Vector2(400f, 800f);
        // Fields are set by name while the object is inactive, so enabling sees them.
        World.Set(credits, "m_ScrollSpeed", 500f);
        World.Set(credits, "m_Loop", loop);
        World.Set(credits, "m_ContentRect", content);
        World.Set(credits, "m_ViewportRect", viewport);
        World.Set(credits, "m_CreditsText", Program.Child("Text", content).gameObject.AddComponent<TMPro.TextMeshProUGUI>());
        return credits;
    }
}
