/*
 * Builds a fresh player for each test, drives its input actions by name through StandIn.Press,
 * Hold and Release, advances time, and checks the Rigidbody's velocity and gravity and kinematic
 * flags, the transform and the audio sources. Move input (0, 1) shows up as world +z, so forward
 * speeds are read from linearVelocity.z. Level pieces are box colliders made by Box, placed on a
 * named layer or set as triggers, and DriftOnStairs measures how far a still player slides on a
 * slope with and without StairAntiSlip.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// Issue: movement and traversal. The player's own moves (PlayerController, PlayerAudio), spawn placement, dash, wall run,
// ledge grab, ladder, wind tunnel, stairs and the slide boost platform, each run through the stand-in host.
public class MovementTests
{
    /// <summary>
    /// Stick value for straight ahead; the tests read its effect on the z axis.
    /// </summary>
    static readonly Vector2 Forward = new Vector2(0f, 1f);

    [Fact]
    public void MoveSprintAndCrouchSetTheSpeedAndFootstepsPlay()
    {
        PlayerController player = Player();
        AudioSource steps = World.Get<AudioSource>(player.GetComponent<PlayerAudio>(), "footstepSource");

        StandIn.Hold("Player/Move", Forward);
        // Walking settles at 5 along z; sprint raises it to 7.5 and crouch lowers it to 2.
        StandIn.Run(0.5f);
        Assert.Equal(5f, player.rb.linearVelocity.z, 1);
        Assert.True(steps.isPlaying);

        StandIn.Press("Player/Sprint");
        StandIn.Run(0.3f);
        Assert.True(player.IsSprint);
        Assert.Equal(7.5f, player.rb.linearVelocity.z, 1);

        // A second Sprint press turns sprint off, so the crouch below is a plain crouch at 2 and
        // not a slide.
        StandIn.Press("Player/Sprint");
        StandIn.Hold("Player/Crouch");
        StandIn.Run(1f);
        Assert.False(player.IsSprint);
        Assert.True(player.isCrouched);
        Assert.Equal(2f, player.rb.linearVelocity.z, 1);
        // Crouching swaps the active collider: the crouch one on, the standing one off.
        Assert.True(player.collisionCrouch.activeSelf && !player.collisionStandup.activeSelf);

        StandIn.Release("Player/Crouch");
        StandIn.Release("Player/Move");
        // Releasing both must bring the player to rest within 0.3 s, stand it up and stop the
        // footsteps.
        StandIn.Run(0.3f);
        Assert.False(player.isCrouched);
        Assert.Equal(0f, player.rb.linearVelocity.magnitude, 2);
        Assert.False(steps.isPlaying);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void EachFootstepPlaysToItsEndBeforeTheNextIsPicked()
    {
        PlayerController player = Player();
        PlayerAudio audio = player.GetComponent<PlayerAudio>();
        audio.currentSurface.walkClips = new[] { ItemsScene.Clip("Step1"), ItemsScene.Clip("Step2"), ItemsScene.Clip("Step3") };
        AudioSource steps = World.Get<AudioSource>(audio, "footstepSource");

        StandIn.Hold("Player/Move", Forward);
        StandIn.Run(0.2f);
        // The first clip picked must stay on the source for ten more steps, so no new clip is
        // picked while one plays.
        AudioClip first = steps.clip;
        for (int i = 0; i < 10; i++)
        {
            StandIn.Step();
            Assert.Same(first, steps.clip);
        }
    }

    [Fact]
    public void CrouchWhileSprintingSlidesThenTheSlideRunsOut()
    {
        PlayerController player = Player();
        // 88200 samples at 44100 Hz make a two-second slide clip.
        var slideClip = AudioClip.Create("Slide", 88200, 1, 44100, false);
        player.GetComponent<PlayerAudio>().onSlideClip = slideClip;
        AudioSource steps = World.Get<AudioSource>(player.GetComponent<PlayerAudio>(), "footstepSource");
        StandIn.Hold("Player/Move", Forward);
        StandIn.Press("Player/Sprint");
        StandIn.Run(0.5f);

        // Crouch after half a second of sprinting must turn into a slide on the next step, at 24
        // to 25.5, far above the 7.5 sprint speed.
        StandIn.Hold("Player/Crouch");
        StandIn.Step();
        Assert.True(player.isSliding);
        Assert.InRange(player.rb.linearVelocity.z, 24f, 25.5f);
        Assert.Same(slideClip, steps.clip);
        Assert.True(steps.isPlaying);

        // A second later the slide has lost some speed but goes on; by 1.6 s it has ended and the
        // player is not left crouched although Crouch is still held.
        StandIn.Run(1f);
        Assert.True(player.isSliding);
        Assert.InRange(player.rb.linearVelocity.z, 20f, 22.5f);

        StandIn.Run(0.6f);
        Assert.False(player.isSliding);
        Assert.False(player.isCrouched);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void JumpRisesAtJumpForceAndJumpAndLandSoundsPlay()
    {
        PlayerController player = Player();
        PlayerAudio audio = player.GetComponent<PlayerAudio>();
        // 4410 samples at 44100 Hz make a 0.1 s clip, so it has stopped on otherSource 0.2 s
        // later; otherSource playing again after touchdown is the landing sound.
        World.Set(audio, "jumpVocalClips", new[] { AudioClip.Create("Hop", 4410, 1, 44100, false) });
        AudioSource other = World.Get<AudioSource>(audio, "otherSource");

        StandIn.Press("Player/Jump");
        StandIn.Step();
        StandIn.Step();
        Assert.InRange(player.rb.linearVelocity.y, 4f, 5f);
        Assert.True(other.isPlaying);

        StandIn.Run(0.2f);
        Assert.False(player.IsGrounded());
        Assert.False(other.isPlaying);
        StandIn.Run(0.2f);
        Assert.True(player.IsGrounded());
        Assert.True(other.isPlaying);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void LookTurnsTheBodyAndPitchesTheCameraTarget()
    {
        PlayerController player = Player();

        // A look value of (300, 100) over 0.1 s must give 30 degrees of yaw on the body and -10 of
        // pitch on vcamTarget; DeltaAngle turns a reading of 350 into -10.
        StandIn.Press("Player/Look", new Vector2(300f, 100f));
        StandIn.Run(0.1f);

        Assert.Equal(30f, player.transform.eulerAngles.y, 1);
        Assert.Equal(-10f, Mathf.DeltaAngle(0f, player.vcamTarget.localEulerAngles.x), 1);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void SlowMouseLookKeepsTheMouseSensitivityWithAGamepadPluggedIn()
    {
        PlayerController player = Player();
        // Holding the right stick at zero makes a gamepad present before the mouse moves.
        StandIn.Hold("<Gamepad>/rightStick", Vector2.zero);
        StandIn.Step();

        // A mouse delta of 1 must turn the body 0.1 degrees, the same rate per unit as in the look
        // test.
        StandIn.Press("<Mouse>/delta", new Vector2(1f, 0f));
        StandIn.Run(0.1f);
        Assert.Equal(0.1f, player.transform.eulerAngles.y, 2);

        // A full right stick for 0.1 s then adds about 15 degrees, reaching 15.1.
        StandIn.Hold("<Gamepad>/rightStick", new Vector2(1f, 0f));
        StandIn.Run(0.1f);
        Assert.Equal(15.1f, player.transform.eulerAngles.y, 0);
    }

    [Fact]
    public void JumpIsRefusedInTheAirAndJustAfterASlide()
    {
        PlayerController player = Player();
        StandIn.Press("Player/Jump");
        StandIn.Run(0.2f);
        // Vertical speed 0.2 s into the jump; a second press in the air must not raise it, so it
        // keeps dropping.
        float vy = player.rb.linearVelocity.y;
        StandIn.Press("Player/Jump");
        StandIn.Run(0.05f);
        Assert.True(player.rb.linearVelocity.y < vy);

        StandIn.Run(1.5f);
        StandIn.Hold("Player/Move", Forward);
        StandIn.Press("Player/Sprint");
        StandIn.Run(0.3f);
        StandIn.Press("Player/Crouch");
        StandIn.Run(0.05f);
        Assert.True(player.isSliding);
        // Pressing Crouch again ends the slide, and a jump right after must leave vertical speed
        // at 0.
        StandIn.Press("Player/Crouch");
        StandIn.Step();
        Assert.False(player.isSliding);
        StandIn.Press("Player/Jump");
        StandIn.Run(0.05f);
        Assert.Equal(0f, player.rb.linearVelocity.y, 1);
    }

    [Fact]
    public void SpawnPointPlacesThePlayerOnceTheTutorialIsFinished()
    {
        World.Reset();
        Program.BuildCore();
        var spawn = new GameObject("SpawnPoint");
        spawn.transform.position = new Vector3(3f, 1f, 7f);
        // With finishedTuto set, the player must be moved onto the SpawnPoint on the next step.
        GameManager.Instance.finishedTuto = true;
        StandIn.Step();

        Assert.Equal(new Vector3(3f, 1f, 7f), GameManager.Instance.playerController.transform.position);
    }

    [Fact]
    public void SpawnPointIsIgnoredBeforeTheTutorialIsFinished()
    {
        World.Reset();
        Program.BuildCore();
        new GameObject("SpawnPoint").transform.position = new Vector3(3f, 1f, 7f);
        StandIn.Step();

        // Without finishedTuto the player must keep its z of 0 despite the SpawnPoint at z 7.
        Assert.Equal(0f, GameManager.Instance.playerController.transform.position.z, 2);
    }

    [Theory]
    [InlineData("Merge", 10f)]
    [InlineData("Ailleurs", -5f)]
    public void InZoneProfThePreviousSceneChoosesTheDoor(string previous, float z)
    {
        World.Reset();
        Program.BuildCore();
        PlayerController player = Object.FindFirstObjectByType<PlayerController>();
        // Kept across the load so the player found before the load is the one checked after it.
        Object.DontDestroyOnLoad(player.gameObject);
        StandIn.SetScenes("Game", "Zone Prof");
        SceneManager.LoadScene("Zone Prof");
        new GameObject("Floor").AddComponent<BoxCollider>().size = new Vector3(200f, 1f, 200f);
        new GameObject("SpawnPoint").transform.position = new Vector3(0f, 1f, -5f);
        new GameObject("RedDoor").transform.position = new Vector3(0f, 1f, 10f);
        GameManager.Instance.previousScene = previous;
        StandIn.Step();

        Assert.Equal(z, player.transform.position.z, 2);
    }

    [Fact]
    public void DashLaunchesForwardWithoutGravityThenNeedsCooldownAndGround()
    {
        PlayerController player = Player();
        var dash = player.gameObject.AddComponent<Dash>();
        World.Set(dash, "rb", player.rb);

        // A dash sets 50 along z with gravity off; 0.25 s later gravity is back, speed is at most
        // about 10 and the player is 7 to 10 along z.
        StandIn.Press("Player/Dash");
        StandIn.Run(0.05f);
        Assert.False(player.rb.useGravity);
        Assert.Equal(50f, player.rb.linearVelocity.z, 1);

        StandIn.Run(0.2f);
        Assert.True(player.rb.useGravity);
        Assert.InRange(player.rb.linearVelocity.z, 0f, 10.01f);
        float z = player.transform.position.z;
        Assert.InRange(z, 7f, 10f);

        // A press inside the cooldown must do nothing; after 3 more seconds a dash gives 50 again.
        StandIn.Press("Player/Dash");
        StandIn.Run(0.1f);
        Assert.True(player.rb.useGravity);
        Assert.InRange(player.rb.linearVelocity.z, 0f, 10f);

        StandIn.Run(3f);
        StandIn.Press("Player/Dash");
        StandIn.Run(0.05f);
        Assert.Equal(50f, player.rb.linearVelocity.z, 1);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void DashWaitsForGroundAfterAnAirDash()
    {
        PlayerController player = Player();
        var dash = player.gameObject.AddComponent<Dash>();
        World.Set(dash, "rb", player.rb);
        // Cooldown 0, so only the ground rule can refuse the second dash; starting at height 30
        // the player is still in the air 0.3 s after the first.
        World.Set(dash, "dashCooldown", 0f);
        player.transform.position = new Vector3(0f, 30f, 0f);
        StandIn.Step();

        StandIn.Press("Player/Dash");
        StandIn.Run(0.3f);
        StandIn.Press("Player/Dash");
        StandIn.Run(0.05f);
        Assert.True(player.rb.useGravity);
        Assert.True(player.rb.linearVelocity.z < 20f);
    }

    [Fact]
    public void WallRunHoldsThePlayerOnTheWallAndWallJumpPushesAway()
    {
        PlayerController player = Player();
        WallRun wallRun = player.GetComponent<WallRun>();
        wallRun.wallLayer = LayerMask.GetMask("Wall");
        // The wall's near face is at x 0.6 (centre 1.1, thickness 1), just right of the player at
        // x 0, which starts falling at 3.
        Box("Wall", new Vector3(1.1f, 10f, 20f), new Vector3(1f, 20f, 60f), "Wall");
        player.transform.position = new Vector3(0f, 10f, 0f);
        player.rb.linearVelocity = new Vector3(0f, -3f, 0f);

        StandIn.Hold("Player/Move", Forward);
        StandIn.Run(0.05f);
        Assert.True(wallRun.isWallRunning);
        Assert.False(player.rb.useGravity);

        // After a second on the wall the player keeps 5 to 10 along z, sinks no faster than 2.5
        // and the camera tilts past 10 degrees.
        StandIn.Run(1f);
        Assert.True(wallRun.isWallRunning);
        Assert.InRange(player.rb.linearVelocity.z, 5f, 10f);
        Assert.InRange(player.rb.linearVelocity.y, -2.5f, 0f);
        Assert.True(player.cameraTilt > 10f);

        // A wall jump ends the run, restores gravity and pushes 11 to 12 toward -x, away from the
        // wall, with 9 to 12 upward.
        StandIn.Press("Player/Jump");
        StandIn.Run(0.1f);
        Assert.False(wallRun.isWallRunning);
        Assert.True(player.rb.useGravity);
        Assert.InRange(player.rb.linearVelocity.y, 9f, 12f);
        Assert.InRange(player.rb.linearVelocity.x, -12f, -11f);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void WallRunEndsAfterItsMaxTime()
    {
        PlayerController player = Player();
        WallRun wallRun = player.GetComponent<WallRun>();
        wallRun.wallLayer = LayerMask.GetMask("Wall");
        // With a 0.5 s limit the run is on at 0.3 s and off by 0.8 s.
        wallRun.maxWallRunTime = 0.5f;
        Box("Wall", new Vector3(1.1f, 20f, 20f), new Vector3(1f, 40f, 60f), "Wall");
        player.transform.position = new Vector3(0f, 20f, 0f);

        StandIn.Hold("Player/Move", Forward);
        StandIn.Run(0.3f);
        Assert.True(wallRun.isWallRunning);
        StandIn.Run(0.5f);
        Assert.False(wallRun.isWallRunning);
        Assert.True(player.rb.useGravity);
    }

    [Fact]
    public void LedgeGrabLiftsThePlayerOntoTheLedgeAndGivesBackTheController()
    {
        PlayerController player = Player();
        var ledge = player.gameObject.AddComponent<LedgeGrab>();
        ledge.controller = player;
        ledge.climbableLayer = LayerMask.GetMask("Climbable");
        ledge.debugMode = false;
        // Block top at y 1.6, front face at z 2; Climbable joins the ground mask so the player can
        // stand on top after the climb.
        Box("Block", new Vector3(0f, 0.8f, 4f), new Vector3(4f, 1.6f, 4f), "Climbable");
        player.ground = LayerMask.GetMask("Ground", "Climbable");

        StandIn.Hold("Player/Move", Forward);
        StandIn.Run(0.25f);
        StandIn.Release("Player/Move");
        Assert.False(player.enabled);
        Assert.True(player.rb.isKinematic);

        StandIn.Run(0.25f);
        Assert.InRange(player.transform.position.y, 1.3f, 2.6f);

        StandIn.Run(0.3f);
        Assert.True(player.enabled);
        Assert.False(player.rb.isKinematic);
        StandIn.Run(1f);
        Assert.True(player.transform.position.z > 2f);
        // The climb ends at y 2.6, one above the 1.6 top; the chest-high case ends at 3.2 on a 2.2
        // top, the same offset.
        Assert.Equal(2.6f, player.transform.position.y, 1);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void LedgeGrabAlsoTakesAChestHighLedge()
    {
        PlayerController player = Player();
        var ledge = player.gameObject.AddComponent<LedgeGrab>();
        ledge.controller = player;
        ledge.climbableLayer = LayerMask.GetMask("Climbable");
        ledge.debugMode = false;
        Box("Block", new Vector3(0f, 1.1f, 4f), new Vector3(4f, 2.2f, 4f), "Climbable");
        player.ground = LayerMask.GetMask("Ground", "Climbable");

        StandIn.Hold("Player/Move", Forward);
        StandIn.Run(0.25f);
        StandIn.Release("Player/Move");
        Assert.False(player.enabled);
        StandIn.Run(2f);
        Assert.True(player.enabled);
        Assert.Equal(3.2f, player.transform.position.y, 1);
    }

    [Fact]
    public void LedgeGrabIgnoresAWallTallerThanTheHead()
    {
        PlayerController player = Player();
        var ledge = player.gameObject.AddComponent<LedgeGrab>();
        ledge.controller = player;
        ledge.climbableLayer = LayerMask.GetMask("Climbable");
        ledge.debugMode = false;
        // This wall's top is at y 4, out of reach, so no grab must start and the controller stays
        // enabled.
        Box("Wall", new Vector3(0f, 2f, 1.5f), new Vector3(4f, 4f, 1f), "Climbable");

        StandIn.Run(0.5f);
        Assert.True(player.enabled);
        Assert.False(player.rb.isKinematic);
    }

    [Fact]
    public void LadderClimbsWithMoveAndJumpDetachesWithAPushBack()
    {
        PlayerController player = Player();
        // The ladder trigger spans z 0 to 1 and y 0 to 6, just in front of the player.
        Ladder ladder = Box("Ladder", new Vector3(0f, 3f, 0.5f), new Vector3(1f, 6f, 1f), trigger: true).AddComponent<Ladder>();
        StandIn.Step();

        StandIn.Hold("Player/Move", Forward);
        StandIn.Run(0.5f);
        Assert.True(player.isClimbing);
        Assert.False(player.rb.useGravity);
        // Holding forward on the ladder climbs at exactly 5 upward with gravity off.
        Assert.Equal(new Vector3(0f, 5f, 0f), player.rb.linearVelocity);

        StandIn.Release("Player/Move");
        StandIn.Step();
        StandIn.Press("Player/Jump");
        StandIn.Run(0.05f);
        Assert.False(player.isClimbing);
        Assert.True(player.rb.useGravity);
        // Jumping off must push back past -3 along z and upward faster than 2.
        Assert.True(player.rb.linearVelocity.z < -3f && player.rb.linearVelocity.y > 2f);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void ClimbingDownToTheGroundStepsOffTheLadder()
    {
        PlayerController player = Player();
        Box("Ladder", new Vector3(0f, 3f, 0.5f), new Vector3(1f, 6f, 1f), trigger: true).AddComponent<Ladder>();
        StandIn.Hold("Player/Move", Forward);
        StandIn.Run(0.3f);
        Assert.True(player.isClimbing);

        // Holding back climbs down; on reaching the ground the player steps off and walks back
        // past z -1.5.
        StandIn.Hold("Player/Move", -Forward);
        StandIn.Run(1.5f);
        Assert.False(player.isClimbing);
        Assert.True(player.rb.useGravity);
        Assert.True(player.transform.position.z < -1.5f);
    }

    [Fact]
    public void JumpingOffTheLadderWhileHoldingForwardLetsGo()
    {
        PlayerController player = Player();
        Box("Ladder", new Vector3(0f, 3f, 0.5f), new Vector3(1f, 6f, 1f), trigger: true).AddComponent<Ladder>();
        StandIn.Hold("Player/Move", Forward);
        StandIn.Run(0.5f);

        StandIn.Press("Player/Jump");
        StandIn.Run(0.1f);
        Assert.False(player.isClimbing);
        Assert.True(player.rb.useGravity);
    }

    [Fact]
    public void LeavingTheLadderTriggerDetaches()
    {
        PlayerController player = Player();
        // This ladder is only 3 tall, so two seconds of climbing carry the player above it and out
        // of the trigger.
        Box("Ladder", new Vector3(0f, 1.5f, 0.5f), new Vector3(1f, 3f, 1f), trigger: true).AddComponent<Ladder>();
        StandIn.Hold("Player/Move", Forward);
        StandIn.Run(2f);

        Assert.False(player.isClimbing);
        Assert.True(player.rb.useGravity);
    }

    [Fact]
    public void WindTunnelLiftsThePlayerWithACappedVerticalSpeed()
    {
        PlayerController player = Player();
        // The tunnel spans y 0 to 30; the cap of 6 shows as 5.5 to 6 upward after a second.
        Box("Tunnel", new Vector3(0f, 15f, 0f), new Vector3(4f, 30f, 4f), trigger: true).AddComponent<WindTunnel>().maxVerticalSpeed = 6f;

        StandIn.Run(1f);
        Assert.True(player.transform.position.y > 3f);
        Assert.InRange(player.rb.linearVelocity.y, 5.5f, 6f);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void EnteringTheWindTunnelCancelsTheFall()
    {
        PlayerController player = Player();
        Box("Tunnel", new Vector3(0f, 20f, 0f), new Vector3(4f, 30f, 4f), trigger: true).AddComponent<WindTunnel>();
        // Starts at 40, above the tunnel top at 35, falling at 20; the tunnel must stop that fall
        // within 0.25 s.
        player.transform.position = new Vector3(0f, 40f, 0f);
        player.rb.linearVelocity = new Vector3(0f, -20f, 0f);

        StandIn.Run(0.25f);
        Assert.InRange(player.rb.linearVelocity.y, -1f, 2f);
    }

    [Fact]
    public void StairAntiSlipKeepsAStandingPlayerInPlace()
    {
        Assert.InRange(DriftOnStairs(antiSlip: true), 0f, 0.02f);
        // Without StairAntiSlip the same setup must drift more than 0.1.
        Assert.True(DriftOnStairs(antiSlip: false) > 0.1f);
    }

    [Fact]
    public void SlidePlatformRaisesTheSlideSpeedAndPushesOnExit()
    {
        PlayerController player = Player();
        // The trigger spans z 5 to 35; after a second the speed must be at least 2 above the entry
        // speed and no more than maxSpeed 28.
        var platform = Box("SlidePlatform", new Vector3(0f, 1f, 20f), new Vector3(4f, 2f, 30f), trigger: true).AddComponent<InclinedSlidePlatform>();
        platform.maxSpeed = 28f;
        StandIn.Hold("Player/Move", Forward);
        StandIn.Press("Player/Sprint");
        StandIn.Run(0.5f);
        StandIn.Hold("Player/Crouch");
        StandIn.Run(0.1f);
        float entry = player.rb.linearVelocity.z;

        StandIn.Run(1f);
        Assert.True(player.isSliding);
        Assert.InRange(player.rb.linearVelocity.z, entry + 2f, 28f);

        while (player.transform.position.z < 36f) StandIn.Step();
        // Stepping until z 36 takes the player past the far end at 35; the exit push must give
        // more than 5 upward.
        StandIn.Run(0.05f);
        Assert.True(player.rb.linearVelocity.y > 5f);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void SlideJumpOnThePlatformGivesTheExitBoostOnce()
    {
        PlayerController player = Player();
        Box("SlidePlatform", new Vector3(0f, 1f, 25f), new Vector3(4f, 2f, 40f), trigger: true).AddComponent<InclinedSlidePlatform>();
        StandIn.Hold("Player/Move", Forward);
        StandIn.Press("Player/Sprint");
        StandIn.Run(0.5f);
        StandIn.Hold("Player/Crouch");
        StandIn.Run(0.3f);

        // A jump from a slide on the platform must end the slide and give 13 to 14.5 upward, well
        // above the 4 to 5 of a plain jump.
        StandIn.Press("Player/Jump");
        StandIn.Run(0.03f);
        Assert.False(player.isSliding);
        Assert.InRange(player.rb.linearVelocity.y, 13f, 14.5f);
    }

    // The player standing still on a 20 degree Stair-layer slope for two seconds: how far it slid.
    static float DriftOnStairs(bool antiSlip)
    {
        PlayerController player = Player();
        player.ground = LayerMask.GetMask("Ground", "Stair");
        GameObject stairs = Box("Stairs", Vector3.zero, new Vector3(10f, 1f, 20f), "Stair");
        stairs.transform.position = new Vector3(0f, 5f, 30f);
        // A slab 1 thick tilted -20 degrees about x; the player starts 1.6 along its up axis from
        // the centre, 1.1 above the top face.
        stairs.transform.rotation = Quaternion.Euler(-20f, 0f, 0f);
        player.transform.position = stairs.transform.position + stairs.transform.up * 1.6f;
        if (antiSlip)
        {
            var antiSlipComponent = player.gameObject.AddComponent<StairAntiSlip>();
            // A feet child 0.7 below the player's origin is given to StairAntiSlip as groundCheck.
            World.Set(antiSlipComponent, "groundCheck", Program.Child("Feet", player.transform));
            World.Get<Transform>(antiSlipComponent, "groundCheck").localPosition = new Vector3(0f, -0.7f, 0f);
        }
        // Half a second to land and settle before the drift is measured over two more.
        StandIn.Run(0.5f);
        Vector3 start = player.transform.position;
        StandIn.Run(2f);
        return Vector3.Distance(start, player.transform.position);
    }

    static PlayerController Player()
    {
        // Reset first so no object or state from an earlier test is left over.
        World.Reset();
        return World.Player(out _);
    }

    static GameObject Box(string name, Vector3 position, Vector3 size, string layer = null, bool trigger = false)
    {
        var go = new GameObject(name);
        // A null layer leaves the object on the default layer.
        if (layer != null) go.layer = LayerMask.NameToLayer(layer);
        go.transform.position = position;
        var box = go.AddComponent<BoxCollider>();
        box.size = size;
        box.isTrigger = trigger;
        return go;
    }
}
