/*
 * Covers the watch menu, its page switcher, the zoom into the skill tree, the wheel zoom on the
 * tree canvas and the tree's lines. BuildWatch assembles a level around World.Player with a HUD
 * crosshair, the pause handler and a WatchManager wired to its arms and rigs. BuildZoom and
 * BuildLines add the skill-tree pieces. Tests press input actions through StandIn, then check time
 * scale, cursor state, enabled objects, watch position and line geometry as time advances.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Animations.Rigging;
using Xunit;

// Issue: menus, options and input — the watch, its pages and its skill tree, with the level's pause handler in the scene.
public class WatchTests
{
    /// <summary>
    /// Holds the references that a test needs to check after BuildWatch returns.
    /// </summary>
    private sealed class Watch
    {
        public PlayerController player;
        public Gun gun;
        public WatchManager manager;
        public Animator arms;
        public Rig arm1, arm2;
        public GameObject crossHair, description;
        public GameObject[] pages;
    }

    // The level: the core player with its swimming controller, the HUD's crosshair, the pause handler, and on the player
    // the WatchManager with its arms and the watch's pages.
    private static Watch BuildWatch()
    {
        var w = new Watch();
        w.player = World.Player(out w.gun);
        GameObject player = w.player.gameObject;
        player.AddComponent<SwimmingController>().anim = player.AddComponent<Animator>();
        var hud = new GameObject("PlayerUI").AddComponent<PlayerUI>();
        hud.UIElements = new GameObject[0];
        CrossHair crossHair = Program.Child("CrossHair", hud.transform).gameObject.AddComponent<CrossHair>();
        World.Set(crossHair, "canvaGroup", crossHair.gameObject.AddComponent<CanvasGroup>());
        w.crossHair = crossHair.gameObject;
        World.BuildPause(w.player, out _, out _);

        w.manager = player.AddComponent<WatchManager>();
        Transform hands = w.player.cameraTransform.Find("Hands");
        w.arms = hands.gameObject.AddComponent<Animator>();
        w.arm1 = Program.Child("Arm1", hands).gameObject.AddComponent<Rig>();
        w.arm2 = Program.Child("Arm2", hands).gameObject.AddComponent<Rig>();
        w.description = Program.Child("DescriptionBox", hud.transform).gameObject;
        World.Set(w.manager, "weapons", GameManager.Instance.weapons);
        World.Set(w.manager, "descriptionBox", w.description);
        World.Set(w.manager, "armsAnim", w.arms);
        World.Set(w.manager, "Arm1", w.arm1);
        World.Set(w.manager, "Arm2", w.arm2);

        Transform menu = Program.Child("WatchMenu", player.transform);
        // The menu is built inactive with only the Stats page on, so SwapWatchMenu wakes with
        // menuPages set and page 0 showing.
        menu.gameObject.SetActive(false);
        w.pages = new[] { "Stats", "Map", "Quests" }.Select(n => Program.Child(n, menu).gameObject).ToArray();
        w.pages[1].SetActive(false);
        w.pages[2].SetActive(false);
        World.Set(menu.gameObject.AddComponent<SwapWatchMenu>(), "menuPages", w.pages);
        menu.gameObject.SetActive(true);
        StandIn.Run(0.1f);
        return w;
    }

    /// <summary>
    /// Index of the first active page, or -1 when none is active.
    /// </summary>
    private static int Page(Watch w) => System.Array.FindIndex(w.pages, p => p.activeSelf);

    [Fact]
    public void StatMenuRaisesTheWatchThenStopsTimeAndItsPagesCycle()
    {
        World.Reset();
        Watch w = BuildWatch();
        StandIn.Press("Player/StatMenu");
        StandIn.Step();
        Assert.True(w.manager.watchActive);
        Assert.True(w.arms.GetBool("isWatch"));
        Assert.False(w.gun.gameObject.activeSelf || w.crossHair.activeSelf || w.description.activeSelf);
        // Raising the watch sets the isWatch animator flag and drops both arm rig weights to 0,
        // but time keeps running until the raise is over.
        Assert.Equal((0f, 0f), (w.arm1.weight, w.arm2.weight));
        Assert.Equal(1f, Time.timeScale);

        StandIn.Run(1f);
        // One second later time is stopped, the cursor is free and visible, and the weapons and
        // the player controller are disabled.
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal((CursorLockMode.None, true), (Cursor.lockState, Cursor.visible));
        Assert.False(GameManager.Instance.weapons.activeSelf || w.player.enabled);

        // Up moves one page forward, 0 to 1; down from 1 goes to 0, and down again wraps to the
        // last page, 2.
        StandIn.Press("Player/SwitchWatchMenu", new Vector2(0f, 1f));
        StandIn.Step();
        Assert.Equal(1, Page(w));
        StandIn.Press("Player/SwitchWatchMenu", new Vector2(0f, -1f));
        StandIn.Run(0.1f);
        StandIn.Press("Player/SwitchWatchMenu", new Vector2(0f, -1f));
        StandIn.Run(0.1f);
        Assert.Equal(2, Page(w));

        // Lowering restores the gun, the crosshair and the rig weights in the same step; time
        // scale and cursor lock follow one step later.
        StandIn.Press("Player/StatMenu");
        StandIn.Step();
        Assert.False(w.manager.watchActive);
        Assert.True(w.gun.gameObject.activeSelf && w.crossHair.activeSelf);
        Assert.Equal((1f, 1f), (w.arm1.weight, w.arm2.weight));
        StandIn.Step();
        Assert.Equal((1f, CursorLockMode.Locked), (Time.timeScale, Cursor.lockState));
        Assert.True(GameManager.Instance.weapons.activeSelf && w.player.enabled);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void WatchStaysDownWhileReloadingOrAnimatingAndPagesWaitForIt()
    {
        World.Reset();
        Watch w = BuildWatch();
        // Switching pages while the watch is down leaves page 0 showing.
        StandIn.Press("Player/SwitchWatchMenu", new Vector2(0f, 1f));
        StandIn.Step();
        Assert.Equal(0, Page(w));

        // While the gun reports reloading, StatMenu is ignored.
        World.Set(w.gun, "reloading", true);
        StandIn.Press("Player/StatMenu");
        StandIn.Step();
        Assert.False(w.manager.watchActive);

        World.Set(w.gun, "reloading", false);
        StandIn.Press("Player/StatMenu");
        // The second press comes 0.2 s after the first, while the watch is still moving, and the
        // watch is expected to end up raised.
        StandIn.Run(0.2f);
        StandIn.Press("Player/StatMenu");
        StandIn.Step();
        Assert.True(w.manager.watchActive);
        Assert.Empty(StandIn.Exceptions);
    }

    /// <summary>
    /// The watch's local offsets under the camera at rest and fully zoomed onto the skill tree.
    /// </summary>
    static readonly Vector3 Rest = new Vector3(0.3f, -0.3f, 0.4f), Zoomed = new Vector3(0.178f, -0.019f, 0.453f);

    // The skill tree's SkillManager, and the watch at rest under the camera with ZoomWatch opening that manager.
    private static Transform BuildZoom(Watch w)
    {
        var skills = new GameObject("SkillManager");
        // The manager stays inactive while its point text and description box are set.
        skills.SetActive(false);
        var skillManager = skills.AddComponent<SkillManager>();
        skillManager.pointText = Program.Child("Points", skills.transform).gameObject.AddComponent<TextMeshProUGUI>();
        World.Set(skillManager, "descriptionBox", Program.Child("Description", skills.transform).gameObject);
        skills.SetActive(true);
        Transform watch = Program.Child("Watch", w.player.cameraTransform);
        watch.localPosition = Rest;
        var zoom = watch.gameObject.AddComponent<ZoomWatch>();
        World.Set(zoom, "watch", watch);
        zoom.manager = skills;
        StandIn.Step();
        return watch;
    }

    [Fact]
    public void SkillTreeZoomsTheWatchInAndOpensItsMenuThenBackOut()
    {
        World.Reset();
        Watch w = BuildWatch();
        Transform watch = BuildZoom(w);

        StandIn.Press("Player/SkillTree");
        StandIn.Run(0.15f);
        // isMoving and isZoomed are static, so every ZoomWatch shares them and they carry over
        // between tests.
        Assert.True(ZoomWatch.isMoving);
        // 0.15 s in, the watch is partway along its path; by 0.4 s it sits at Zoomed, with time
        // stopped and the player disabled.
        Assert.InRange(watch.localPosition.z, 0.41f, 0.45f);
        StandIn.Run(0.25f);
        Assert.Equal(Zoomed, watch.localPosition);
        Assert.Equal(0f, Time.timeScale);
        Assert.False(w.player.enabled);

        StandIn.Press("Player/SkillTree");
        StandIn.Step();
        // Zooming out restores time and the player at once, and the watch slides back to Rest over
        // the next 0.4 s.
        Assert.Equal(1f, Time.timeScale);
        Assert.True(w.player.enabled);
        StandIn.Run(0.4f);
        Assert.Equal(Rest, watch.localPosition);
        Assert.False(ZoomWatch.isZoomed || ZoomWatch.isMoving);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void WatchSentBackToRestMidZoomStillAnswersTheSkillTreeKey()
    {
        World.Reset();
        Watch w = BuildWatch();
        Transform watch = BuildZoom(w);
        StandIn.Press("Player/SkillTree");
        StandIn.Run(0.15f);
        // SetStartPos snaps the watch back to Rest mid-zoom, and the next SkillTree press must
        // then zoom in again rather than out.
        watch.GetComponent<ZoomWatch>().SetStartPos();
        Assert.Equal(Rest, watch.localPosition);

        StandIn.Press("Player/SkillTree");
        StandIn.Run(0.4f);
        Assert.Equal(Zoomed, watch.localPosition);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void SkillTreeZoomsInAndOutWithTheWatchRaisedAndTheLinesColourMoves()
    {
        World.Reset();
        Watch w = BuildWatch();
        Transform watch = BuildZoom(w);
        var line = new GameObject("Line");
        line.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("HDRP/Unlit"));
        line.AddComponent<LineMaterial>();
        StandIn.Press("Player/StatMenu");
        StandIn.Run(1f);
        Assert.Equal(0f, Time.timeScale);

        // The raised watch has already stopped time, yet the zoom is expected to reach Zoomed
        // within 0.4 s and the line colour to keep changing.
        StandIn.Press("Player/SkillTree");
        StandIn.Run(0.4f);
        Assert.Equal(Zoomed, watch.localPosition);
        Color early = line.GetComponent<Renderer>().material.GetColor("_EmissiveColor");
        StandIn.Run(0.2f);
        Assert.NotEqual(early, line.GetComponent<Renderer>().material.GetColor("_EmissiveColor"));

        StandIn.Press("Player/SkillTree");
        StandIn.Run(0.4f);
        Assert.Equal(Rest, watch.localPosition);
        // Zooming out while the watch is raised still brings time scale back to 1.
        Assert.Equal(1f, Time.timeScale);
        Assert.False(ZoomWatch.isZoomed || ZoomWatch.isMoving);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void WheelZoomsAboutThePointUnderTheCursorWithinItsLimits()
    {
        World.Reset();
        var canvas = new GameObject("SkillTreeCanvas").AddComponent<Canvas>();
        var content = Program.Child("Content", canvas.transform).gameObject.AddComponent<RectTransform>();
        // The content is anchored at (960, 540), and the cursor is 100 px to its right.
        content.anchoredPosition = new Vector2(960f, 540f);
        var zoom = content.gameObject.AddComponent<UIScaleZoom>();
        zoom.contentRect = content;
        StandIn.Hold("<Mouse>/position", new Vector2(1060f, 540f));
        StandIn.Press("<Mouse>/scroll", new Vector2(0f, 200f));
        StandIn.Run(0.1f);
        // A scroll of 200 gives scale 1.2; the point under the cursor stays put, so the content
        // moves left by 100 × 0.2, to 940.
        Assert.Equal(1.2f, content.localScale.x, 3);
        Assert.Equal(940f, content.anchoredPosition.x, 3);

        StandIn.Press("<Mouse>/scroll", new Vector2(0f, 5000f));
        StandIn.Run(0.1f);
        Assert.Equal(new Vector3(2f, 2f, 1f), content.localScale);
        // A scroll of 5000 is clamped at scale 2; the cursor is 120 px from 940 at scale 1.2,
        // which is 100 in local units, so at scale 2 it is 200 px away and x becomes 860.
        Assert.Equal(860f, content.anchoredPosition.x, 3);
        StandIn.Press("<Mouse>/scroll", new Vector2(0f, -5000f));
        StandIn.Run(0.1f);
        // Scrolling back by 5000 is clamped at the lower limit, 0.5.
        Assert.Equal(0.5f, content.localScale.x);
        Assert.Empty(StandIn.Exceptions);
    }

    // The skill tree's lines: under a canvas, the root icon "CenterSkill" at (100, 100), one icon at each offset from it,
    // and the LineManager with its line prefab (LineUI, LineMaterial) over those icons.
    private static Transform BuildLines(params Vector2[] offsets)
    {
        GameObject line = StandIn.Prefab("Line");
        line.AddComponent<RectTransform>();
        line.AddComponent<LineUI>();
        line.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("HDRP/Unlit"));
        line.AddComponent<LineMaterial>();
        var canvas = new GameObject("Canvas").AddComponent<Canvas>();
        Transform root = Program.Child("CenterSkill", canvas.transform).gameObject.AddComponent<RectTransform>();
        root.position = new Vector3(100f, 100f, 0f);
        var tree = Program.Child("Lines", canvas.transform).gameObject;
        // The Lines object stays inactive until LineManager has its prefab and icon list, so it
        // builds its lines on activation.
        tree.SetActive(false);
        tree.AddComponent<RectTransform>();
        var lines = tree.AddComponent<LineManager>();
        World.Set(lines, "linePrefab", line);
        World.Set(lines, "iconSkills", offsets.Select((d, i) =>
        {
            Transform icon = Program.Child("Icon" + i, canvas.transform).gameObject.AddComponent<RectTransform>();
            // Each icon's world position is the root's position plus its offset.
            icon.position = root.position + (Vector3)d;
            return icon.gameObject;
        }).ToList());
        tree.SetActive(true);
        return tree.transform;
    }

    [Fact]
    public void EachLineRunsFromTheCentreSkillToItsIcon()
    {
        World.Reset();
        var offsets = new[] { new Vector2(300f, 400f), new Vector2(-300f, 400f), new Vector2(-300f, -400f), new Vector2(0f, -200f) };
        Transform tree = BuildLines(offsets);
        for (int i = 0; i < offsets.Length; i++)
        {
            var line = (RectTransform)tree.GetChild(i);
            Vector2 d = offsets[i];
            // Each line sits midway between the root and its icon, is turned to the icon's angle
            // and is as long as the offset, 5 high: offset (300, 400) gives position (250, 300,
            // 63), about 53.13 degrees and width 500.
            Assert.Equal(new Vector3(100f + d.x / 2f, 100f + d.y / 2f, 63f), line.anchoredPosition3D);
            Assert.Equal(Quaternion.Euler(0f, 0f, Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg), line.localRotation);
            Assert.Equal(new Vector2(d.magnitude, 5f), line.sizeDelta);
        }
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void OneLinePerSkillIconAndTheLinesColourDrifts()
    {
        World.Reset();
        // Three zero offsets put every icon on the root, yet one line per icon is still expected.
        Transform tree = BuildLines(new Vector2[3]);
        Assert.Equal(3, tree.childCount);

        // Renderer.material returns this renderer's own material instance, so the colour read here
        // belongs to this line.
        Material material = tree.GetChild(0).GetComponent<Renderer>().material;
        StandIn.Run(0.1f);
        Color early = material.GetColor("_EmissiveColor");
        StandIn.Run(0.5f);
        Color later = material.GetColor("_EmissiveColor");
        // The emissive colour must not be black and must differ between 0.1 s and 0.6 s.
        Assert.NotEqual(Color.black, early);
        Assert.NotEqual(early, later);
        Assert.Empty(StandIn.Exceptions);
    }
}
