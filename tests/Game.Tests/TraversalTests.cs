/*
 * Exercises the traversal components: the lock-on grapple and its point marker, the spring-joint
 * rope grapple, the zipline, the vine swing, and the rope builder with its cylinder follower. Each
 * test builds a player through World.Player, places colliders with Box, wires private fields
 * through World.Set, then steps the StandIn host frame by frame while pressing input actions by
 * path. Assertions check player position and velocity, joint settings, marker image states and
 * that StandIn.Exceptions stays empty. Objects whose fields must be set before they wake are built
 * inactive and switched on afterwards.
 */
using UnityEngine;
using UnityEngine.VFX;
using Xunit;

// Issue: movement and traversal. The lock-on grapple and its marker, the rope grapple, the zipline, the vine swing
// and the rope props, each run through the stand-in host.
public class TraversalTests
{
    [Fact]
    public void LockOnGrapplePullsThePlayerToThePointAndBoostsOnArrival()
    {
        PlayerController player = Player();
        GrappleSystem grapple = Grapple(player);
        // The point is 20 m straight ahead and 4 m up, inside lock range; once locked, the marker
        // is fully opaque and shows the locked image instead of the close one.
        GrapplePointUI marker = GrapplePoint(new Vector3(0f, 4f, 20f), out CanvasGroup canvas, out GameObject close, out GameObject locked);
        StandIn.Run(0.5f);
        Assert.True(grapple.HasLockTarget);
        Assert.Equal(1f, canvas.alpha);
        Assert.True(locked.activeSelf && !close.activeSelf);

        StandIn.Press("Player/Interact");
        StandIn.Step();
        Assert.True(grapple.IsGrappling);
        // 0.3 s after the press the player is expected to be still at z 0, so the pull does not
        // begin at once.
        StandIn.Run(0.3f);
        Assert.Equal(0f, player.transform.position.z, 1);

        float z = 0f, vz = 0f;
        // Steps at most 180 frames, stopping when the grapple ends, and keeps the last position
        // and forward speed seen.
        for (int i = 0; i < 180 && grapple.IsGrappling; i++) { StandIn.Step(); z = player.transform.position.z; vz = player.rb.linearVelocity.z; }
        Assert.False(grapple.IsGrappling);
        Assert.True(player.rb.useGravity);
        // The pull ends 1 to 4 m short of the point at z 20, and the arrival boost leaves about 20
        // m/s of forward speed with gravity back on.
        Assert.InRange(z, 16f, 19f);
        Assert.InRange(vz, 19f, 21f);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void LockOnGrappleWithoutItsVfxStillPullsThePlayerToThePoint()
    {
        PlayerController player = Player();
        GrappleSystem grapple = Grapple(player);
        // Clearing grappleVFX checks that the pull still completes without the effect.
        World.Set(grapple, "grappleVFX", null);
        GrapplePoint(new Vector3(0f, 4f, 20f), out _, out _, out _);
        StandIn.Run(0.5f);

        StandIn.Press("Player/Interact");
        StandIn.Step();
        for (int i = 0; i < 180 && grapple.IsGrappling; i++) StandIn.Step();
        Assert.False(grapple.IsGrappling);
        Assert.True(player.transform.position.z > 15f);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void GrapplePointOutOfRangeStaysHiddenAndInteractDoesNothing()
    {
        PlayerController player = Player();
        GrappleSystem grapple = Grapple(player);
        // At 80 m ahead the point is out of lock range, so the marker stays transparent and
        // Interact must not start a grapple.
        GrapplePoint(new Vector3(0f, 4f, 80f), out CanvasGroup canvas, out _, out _);
        StandIn.Run(0.5f);
        Assert.False(grapple.HasLockTarget);
        Assert.Equal(0f, canvas.alpha);

        StandIn.Press("Player/Interact");
        StandIn.Step();
        Assert.False(grapple.IsGrappling);
    }

    [Fact]
    public void GrappleLocksOnlyAPointInsideTheAimCone()
    {
        PlayerController player = Player();
        GrappleSystem grapple = Grapple(player);
        // The point is 15 m to the right and 10 m ahead, about 56 degrees off the camera's forward
        // axis, so it shows the close image but is not locked.
        GrapplePoint(new Vector3(15f, 1.7f, 10f), out _, out GameObject close, out GameObject locked);
        StandIn.Run(0.5f);
        Assert.False(grapple.HasLockTarget);
        Assert.True(close.activeSelf && !locked.activeSelf);

        // A horizontal look delta turns the camera toward the point, bringing it into the cone so
        // it locks within 0.2 s.
        StandIn.Press("Player/Look", new Vector2(560f, 0f));
        StandIn.Run(0.2f);
        Assert.True(grapple.HasLockTarget);
        Assert.True(locked.activeSelf);
    }

    [Fact]
    public void OnlyTheLockedGrapplePointShowsTheLockedImage()
    {
        PlayerController player = Player();
        GrappleSystem grapple = Grapple(player);
        GrapplePoint(new Vector3(0f, 1.7f, 20f), out _, out _, out GameObject aimed);
        // Two points 3 m apart are both in range; only the one straight ahead locks, and the one
        // beside it keeps the close image.
        GrapplePoint(new Vector3(3f, 1.7f, 20f), out _, out GameObject close, out GameObject beside);
        StandIn.Run(0.5f);

        Assert.True(grapple.HasLockTarget);
        Assert.True(aimed.activeSelf);
        Assert.True(close.activeSelf && !beside.activeSelf);
    }

    [Fact]
    public void RopeGrappleHangsASpringJointAndReelsIt()
    {
        PlayerController player = Player();
        // The ceiling box is centred at y 20 and is 1 m tall, so its lower face at y 19.5 is where
        // the hook is expected to attach.
        Box("Ceiling", new Vector3(0f, 20f, 10f), new Vector3(10f, 1f, 10f));
        var hook = player.gameObject.AddComponent<GrappleHook>();
        var line = Program.Child("Rope", player.transform).gameObject.AddComponent<LineRenderer>();
        World.Set(hook, "cam", player.cameraTransform);
        World.Set(hook, "line", line);
        // Pitching the camera 60 degrees up aims the hook at the ceiling.
        player.cameraTransform.localRotation = Quaternion.Euler(-60f, 0f, 0f);
        StandIn.Step();

        hook.StartGrapple();
        var joint = player.GetComponent<SpringJoint>();
        Assert.True(hook.IsGrappling());
        Assert.False(joint.autoConfigureConnectedAnchor);
        Assert.Equal(19.5f, joint.connectedAnchor.y, 2);
        float length = Vector3.Distance(player.transform.position, joint.connectedAnchor);
        // The joint limits come from the rope length at attach time: maxDistance is 0.9 of it and
        // minDistance 0.25 of it.
        Assert.Equal(length * 0.9f, joint.maxDistance, 3);
        Assert.Equal(length * 0.25f, joint.minDistance, 3);
        Assert.Equal((60f, 8f, 4.5f), (joint.spring, joint.damper, joint.massScale));
        Assert.True(line.enabled);
        Assert.Equal(joint.connectedAnchor, line.GetPosition(1));

        // Reel(1) is expected to shorten the stored length by 0.36 before the 0.9 factor is
        // applied.
        hook.Reel(1f);
        Assert.Equal((length - 0.36f) * 0.9f, joint.maxDistance, 3);

        hook.StopGrapple();
        // A frame is stepped before the joint is looked for, so a removal made with
        // Object.Destroy, which waits for the end of the frame, has taken effect.
        StandIn.Step();
        Assert.False(hook.IsGrappling());
        Assert.Null(player.GetComponent<SpringJoint>());
        Assert.False(line.enabled);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void RopeGrappleMissesWithNothingInRange()
    {
        PlayerController player = Player();
        var hook = player.gameObject.AddComponent<GrappleHook>();
        // With no collider other than the player's own, the hook has nothing to hit, and no joint
        // may be added.
        World.Set(hook, "cam", player.cameraTransform);

        hook.StartGrapple();
        Assert.False(hook.IsGrappling());
        Assert.Null(player.GetComponent<SpringJoint>());
    }

    [Fact]
    public void ReelStopsAtTheMinimumLength()
    {
        PlayerController player = Player();
        Box("Ceiling", new Vector3(0f, 20f, 10f), new Vector3(10f, 1f, 10f));
        var hook = player.gameObject.AddComponent<GrappleHook>();
        World.Set(hook, "cam", player.cameraTransform);
        player.cameraTransform.localRotation = Quaternion.Euler(-60f, 0f, 0f);
        StandIn.Step();
        hook.StartGrapple();

        // A huge reel amount is clamped: maxDistance stops at 2.5 × 0.9, so the shortest rope
        // length is 2.5.
        hook.Reel(1000f);
        Assert.Equal(2.5f * 0.9f, player.GetComponent<SpringJoint>().maxDistance, 3);
    }

    [Fact]
    public void ZiplineCarriesThePlayerAlongTheLineAndLetsGoAtTheEnd()
    {
        PlayerController player = Player();
        Zipline(player);
        StandIn.Run(0.2f);

        StandIn.Press("Player/Interact");
        StandIn.Step();
        Assert.True(player.playerCantMove);
        Assert.False(player.rb.useGravity);

        // After 1.25 s of riding the player is between z 9 and 12 and on the line, which drops 4 m
        // over 20 m, 0.2 per metre: y = 6 − (z − 1) × 0.2, so y is 4 at z 11.
        StandIn.Run(1.25f);
        Vector3 p = player.transform.position;
        Assert.InRange(p.z, 9f, 12f);
        Assert.Equal(6f - (p.z - 1f) * 0.2f, p.y, 1);

        // By about 2.75 s of riding the player has passed the bottom end at z 21 and comes off
        // between 20.5 and 22, with control and gravity restored.
        StandIn.Run(1.5f);
        Assert.False(player.playerCantMove);
        Assert.True(player.rb.useGravity);
        Assert.InRange(player.transform.position.z, 20.5f, 22f);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void JumpLeavesTheZiplineWithTheJumpImpulse()
    {
        PlayerController player = Player();
        Zipline(player);
        StandIn.Run(0.2f);
        StandIn.Press("Player/Interact");
        StandIn.Run(0.5f);

        // Jumping mid-ride releases the player with an upward speed of 3.5 to 5 m/s.
        StandIn.Press("Player/Jump");
        StandIn.Run(0.05f);
        Assert.False(player.playerCantMove);
        Assert.True(player.rb.useGravity);
        Assert.InRange(player.rb.linearVelocity.y, 3.5f, 5f);
    }

    [Fact]
    public void ZiplineWillNotStartFromTheBottomEnd()
    {
        PlayerController player = Player();
        Zipline(player);
        // The player is placed at the bottom end, z 20.5, where Interact must not start a ride.
        player.transform.position = new Vector3(0f, 2f, 20.5f);
        StandIn.Run(0.2f);

        StandIn.Press("Player/Interact");
        StandIn.Step();
        Assert.False(player.playerCantMove);
    }

    [Fact]
    public void VineSwingHangsThePlayerFromTheAnchorAndSwingsThem()
    {
        PlayerController player = Player();
        VineSwing vine = Vine(out Transform anchor);
        // The player starts at the vine trigger's centre, 5 m below the anchor at (0, 11, 0).
        player.transform.position = new Vector3(0f, 6f, 0f);
        StandIn.Step();

        StandIn.Press("Player/Interact");
        StandIn.Step();
        SpringJoint joint = player.GetComponent<SpringJoint>();
        Assert.NotNull(joint);
        Assert.Equal(anchor.position, joint.connectedAnchor);
        // Equal min and max distances hold the player at a fixed radius from the anchor.
        Assert.Equal(joint.maxDistance, joint.minDistance);
        Assert.Equal((80f, 4f, 0f), (joint.spring, joint.damper, joint.tolerance));

        StandIn.Run(0.1f);
        Vector3 v = player.rb.linearVelocity;
        // Within 0.1 s the swing gives about 6 m/s of horizontal speed.
        Assert.InRange(new Vector3(v.x, 0f, v.z).magnitude, 5.9f, 6.1f);

        float fall = player.rb.linearVelocity.y;
        StandIn.Press("Player/Jump");
        StandIn.Run(0.05f);
        Assert.False(player.playerCantMove);
        Assert.Null(player.GetComponent<SpringJoint>());
        // The jump removes the joint and adds 2 to 4 m/s upward on top of the falling speed; Vine
        // sets detachUpwardBoost to 4.
        Assert.InRange(player.rb.linearVelocity.y - fall, 2f, 4f);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void RopeBuilderChainsTheLinksAndTheCylinderSpansTheRope()
    {
        World.Reset();
        var rope = new GameObject("Rope");
        // The rope stays inactive while RopeBuilder and buildOnAwake are set, so the build runs on
        // activation over four links 0.5 m apart.
        rope.SetActive(false);
        rope.transform.position = new Vector3(0f, 10f, 0f);
        var links = new Transform[4];
        for (int i = 0; i < links.Length; i++)
        {
            links[i] = Program.Child("Link" + i, rope.transform);
            links[i].localPosition = new Vector3(0f, -0.5f * i, 0f);
        }
        World.Set(rope.AddComponent<RopeBuilder>(), "buildOnAwake", true);
        var cylinder = new GameObject("Cylinder").AddComponent<RopeCylinderFollower>();
        World.Set(cylinder, "top", links[0]);
        World.Set(cylinder, "bottom", links[3]);
        rope.SetActive(true);

        for (int i = 0; i < links.Length; i++)
        {
            Rigidbody body = links[i].GetComponent<Rigidbody>();
            Assert.Equal(0.1f, body.mass);
            // Only the top link is kinematic; each other link hinges to the link above it, and the
            // top link's hinge has no connected body.
            Assert.Equal(i == 0, body.isKinematic);
            HingeJoint hinge = links[i].GetComponent<HingeJoint>();
            Assert.Equal(i == 0 ? null : links[i - 1].GetComponent<Rigidbody>(), hinge.connectedBody);
            Assert.False(hinge.enableCollision);
        }
        // Each capsule is 0.5 m tall, the spacing between links.
        Assert.Equal((0.5f, 0.02f), (links[0].GetComponent<CapsuleCollider>().height, links[0].GetComponent<CapsuleCollider>().radius));

        StandIn.Run(0.3f);
        Assert.Equal((links[0].position + links[3].position) * 0.5f, cylinder.transform.position);
        // The cylinder sits midway between the top and bottom links, its up axis points from the
        // top link to the bottom one, and its y scale is half their distance.
        Assert.True(Vector3.Angle(links[3].position - links[0].position, cylinder.transform.up) < 0.1f);
        Assert.Equal(Vector3.Distance(links[0].position, links[3].position) * 0.5f, cylinder.transform.localScale.y, 3);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void RopeBuilderNeedsTwoLinks()
    {
        World.Reset();
        var rope = new GameObject("Rope");
        Program.Child("Link0", rope.transform);
        // A single child link is not enough for a rope, so no hinge is created.
        rope.AddComponent<RopeBuilder>().BuildRope();

        Assert.Null(rope.GetComponentInChildren<HingeJoint>());
    }

    [Fact]
    public void RopeBuilderCoversTheGapDownToTheNextLink()
    {
        Transform[] links = Rope(3);

        // Each collider's centre lies halfway to the next link down: links at 10 and 9.5 give
        // 9.75, links at 9.5 and 9 give 9.25.
        Assert.Equal(new Vector3(0f, 9.75f, 0f), links[0].GetComponent<CapsuleCollider>().bounds.center);
        Assert.Equal(new Vector3(0f, 9.25f, 0f), links[1].GetComponent<CapsuleCollider>().bounds.center);
    }

    [Fact]
    public void RopeBuilderChainsElevenDuplicatedLinksInTheirNumberOrder()
    {
        // The names run up to "Link (10)", which sorts before "Link (2)" as text, so the chain
        // must follow the numbers in the names.
        Transform[] links = Rope(11);

        for (int i = 1; i < links.Length; i++)
            Assert.Same(links[i - 1].GetComponent<Rigidbody>(), links[i].GetComponent<HingeJoint>().connectedBody);
    }

    // A rope built from its children: count links 0.5 m apart hanging down from (0, 10, 0), named as the editor names
    // duplicates (Link, Link (1), Link (2)...).
    static Transform[] Rope(int count)
    {
        World.Reset();
        var rope = new GameObject("Rope");
        var links = new Transform[count];
        for (int i = 0; i < count; i++)
        {
            links[i] = Program.Child(i == 0 ? "Link" : "Link (" + i + ")", rope.transform);
            links[i].localPosition = new Vector3(0f, 10f - 0.5f * i, 0f);
        }
        rope.AddComponent<RopeBuilder>().BuildRope();
        return links;
    }

    static PlayerController Player()
    {
        World.Reset();
        return World.Player(out _);
    }

    // The lock-on grapple on the player, as the scene sets it: grappable layer, the rope VFX and its spawn point.
    static GrappleSystem Grapple(PlayerController player)
    {
        var grapple = player.gameObject.AddComponent<GrappleSystem>();
        // grappableMask covers only the "Grapple" layer, the layer GrapplePoint puts its boxes on.
        World.Set(grapple, "grappableMask", (LayerMask)LayerMask.GetMask("Grapple"));
        World.Set(grapple, "grappleVFX", Program.Child("GrappleVFX", player.transform).gameObject.AddComponent<VisualEffect>());
        World.Set(grapple, "vfxSpawnPoint", Program.Child("Hand", player.cameraTransform));
        return grapple;
    }

    // A grapple point: a small grappable box with its marker (a canvas group and the two images) under it.
    static GrapplePointUI GrapplePoint(Vector3 position, out CanvasGroup canvas, out GameObject close, out GameObject locked)
    {
        GameObject point = Box("GrapplePoint", position, new Vector3(0.5f, 0.5f, 0.5f), "Grapple");
        Transform ui = Program.Child("Marker", point.transform);
        canvas = ui.gameObject.AddComponent<CanvasGroup>();
        close = Program.Child("Close", ui).gameObject;
        locked = Program.Child("Locked", ui).gameObject;
        var marker = ui.gameObject.AddComponent<GrapplePointUI>();
        World.Set(marker, "imageClose", close);
        World.Set(marker, "imageLocked", locked);
        return marker;
    }

    // A platform under the player and a zipline from just ahead of it (0, 6, 1) down to (0, 2, 21): the line is the
    // zipline object's scaled up axis, its collider the trigger.
    static Zipline Zipline(PlayerController player)
    {
        Box("Platform", new Vector3(0f, 4.5f, -1f), new Vector3(4f, 1f, 4f));
        player.transform.position = new Vector3(0f, 6f, 1.5f);
        Vector3 top = new Vector3(0f, 6f, 1f), bottom = new Vector3(0f, 2f, 21f);
        GameObject line = Box("Zipline", (top + bottom) * 0.5f, Vector3.one, trigger: true);
        // FromToRotation turns the box's up axis onto the bottom-to-top direction, and the y scale
        // stretches it to the length between the ends, about 20.4 m.
        line.transform.rotation = Quaternion.FromToRotation(Vector3.up, top - bottom);
        line.transform.localScale = new Vector3(1f, Vector3.Distance(top, bottom), 1f);
        return line.AddComponent<Zipline>();
    }

    // A vine: a trigger around (0, 6, 0) with its anchor 5 m above.
    static VineSwing Vine(out Transform anchor)
    {
        GameObject vine = Box("Vine", new Vector3(0f, 6f, 0f), new Vector3(3f, 3f, 3f), trigger: true);
        // The vine stays inactive while anchorPoint and detachUpwardBoost are set, so VineSwing
        // wakes with both in place.
        vine.SetActive(false);
        anchor = Program.Child("Anchor", vine.transform);
        anchor.localPosition = new Vector3(0f, 5f, 0f);
        var swing = vine.AddComponent<VineSwing>();
        World.Set(swing, "anchorPoint", anchor);
        World.Set(swing, "detachUpwardBoost", 4f);
        vine.SetActive(true);
        return swing;
    }

    static GameObject Box(string name, Vector3 position, Vector3 size, string layer = null, bool trigger = false)
    {
        var go = new GameObject(name);
        // With no layer name given, the object keeps its default layer.
        if (layer != null) go.layer = LayerMask.NameToLayer(layer);
        go.transform.position = position;
        var box = go.AddComponent<BoxCollider>();
        box.size = size;
        box.isTrigger = trigger;
        return go;
    }
}
