/*
 * Builds small scenes with a clock, a frame-time counter, a camera-following menu canvas and a
 * scale-cancelling child, steps them with StandIn and checks the text, labels and transforms they
 * produce.
 */
using TMPro;
using UnityEngine;
using Xunit;

// Issue: menus, options and input — the HUD helpers: clock, frame time, the menu canvas that follows its camera, a child keeping its scale.
public class HudHelperTests
{
    [Fact]
    public void ClockShowsTheTimeAndTheFrameTimeIsDrawn()
    {
        World.Reset();
        var clock = new GameObject("Clock");
        TextMeshProUGUI text = clock.AddComponent<TextMeshProUGUI>();
        clock.AddComponent<CurrentTime>();
        // FpsCalculateur is fetched by name from the assembly that holds CurrentTime and added as
        // a component.
        new GameObject("Fps").AddComponent(typeof(CurrentTime).Assembly.GetType("FpsCalculateur"));
        StandIn.Run(2f);
        Assert.Matches(@"^\d\d:\d\d:\d\d$", text.text);
        // 16.7 ms is one frame at 60 fps, 1000 / 60 rounded to one decimal.
        Assert.Equal(new[] { "16.7 ms (60 fps)" }, StandIn.GuiLabels);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void MenuCanvasFollowsItsCameraTargetAndAChildKeepsItsOwnScale()
    {
        World.Reset();
        var target = new GameObject("CameraTarget").transform;
        target.SetPositionAndRotation(new Vector3(0f, 1f, 0f), Quaternion.Euler(0f, 90f, 0f));
        var canvas = new GameObject("MenuCanvas");
        var smooth = new GameObject("SmoothUI").AddComponent<SmoothUI>();
        World.Set(smooth, "canvaMenu", canvas);
        StandIn.Step();
        Assert.Equal(Vector3.zero, canvas.transform.position);

        smooth.cameraTarget = target;
        StandIn.Step();
        // After one step the canvas has moved only part of the way from y 0 toward the target's y
        // of 1.
        Assert.InRange(canvas.transform.position.y, 0.1f, 0.3f);
        Assert.Equal(target.rotation, canvas.transform.rotation);
        StandIn.Run(1f);
        // With the target yawed 90 degrees its forward is +x, so the canvas settles 0.5 ahead of
        // it at (0.5, 1, 0).
        Assert.True(Vector3.Distance(new Vector3(0.5f, 1f, 0f), canvas.transform.position) < 0.01f);

        var parent = new GameObject("Watch");
        parent.transform.localScale = new Vector3(2f, 4f, 0.5f);
        var child = new GameObject("Icon");
        child.SetActive(false);
        child.transform.SetParent(parent.transform, false);
        child.AddComponent<IgnoreScale>();
        child.SetActive(true);
        StandIn.Step();
        // Each axis is the reciprocal of the parent's: 1/2, 1/4 and 1/0.5.
        Assert.Equal(new Vector3(0.5f, 0.25f, 2f), child.transform.localScale);
        Assert.Equal(Vector3.one, child.transform.lossyScale);
        Assert.Empty(StandIn.Exceptions);
    }
}
