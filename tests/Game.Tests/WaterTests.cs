/*
 * Drives a player through a deep pool and, separately, a flat water surface. It checks swimming
 * drag and speed, diving, breath and drowning damage, the delayed exit jump, ripple particles, the
 * ripple render textures and the ambient water clip timer. Each test rebuilds the world, holds or
 * presses named input actions and advances time. It then reads component state, some of it private
 * through World.Get and World.Set. Swimmer and WaterSurface assemble the scenes and rely on
 * World.Reset having run first.
 */
using UnityEngine;
using Xunit;

// Issue: movement and traversal. Swimming with breath and drowning, water ripples and the ambient water sound, each
// run through the stand-in host.
public class WaterTests
{
    static readonly Vector2 Forward = new Vector2(0f, 1f);

    [Fact]
    public void WalkingIntoDeepWaterSwimsDivesDrownsAndRises()
    {
        // Swimmer has already run 0.1 s, so the player stands on the floor 2 m short of z 50,
        // where the water volume begins.
        PlayerController player = Swimmer(out SwimmingController swim, out HeadDetector head);
        PlayerHealth health = player.GetComponent<PlayerHealth>();
        // Recorded before any water, so the drowning step can be checked as an exact 10-point
        // loss.
        float fullHealth = health.currentHealth;

        // One second of forward input carries the player past z 50 into the water; a linear
        // damping of 3 marks the swimming state.
        StandIn.Hold("Player/Move", Forward);
        StandIn.Run(1f);
        Assert.True(swim.IsSwimming);
        Assert.Equal(3f, player.rb.linearDamping);

        // Two more seconds with the head out: the body floats with its origin near y -0.3 and
        // swims forward at about 3 m/s, against 5 m/s on land in the exit test.
        StandIn.Run(2f);
        Assert.False(swim.IsUnderwater);
        Assert.Equal(-0.3f, player.transform.position.y, 1);
        Assert.InRange(player.rb.linearVelocity.z, 2.5f, 3.5f);

        StandIn.Release("Player/Move");
        // Crouch while swimming dives; after 1.5 s the head trigger is inside the volume and
        // breath has begun to drop.
        StandIn.Hold("Player/Crouch");
        StandIn.Run(1.5f);
        Assert.True(swim.IsUnderwater);
        Assert.True(head.headUnderwater);
        Assert.True(swim.BreathNormalized < 1f);

        // Breath is cut to 0.5 so it runs out early in the 2.6 s window; over that window health
        // must fall by exactly 10.
        World.Set(swim, "currentBreath", 0.5f);
        StandIn.Run(2.6f);
        Assert.Equal(fullHealth - 10f, health.currentHealth);

        StandIn.Release("Player/Crouch");
        // Jump held under water rises; after release the swimmer settles back at the same surface
        // height, head out.
        StandIn.Hold("Player/Jump");
        StandIn.Run(2f);
        StandIn.Release("Player/Jump");
        StandIn.Run(1f);
        Assert.False(swim.IsUnderwater);
        Assert.False(head.headUnderwater);
        Assert.Equal(-0.3f, player.transform.position.y, 1);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void LeavingTheWaterRestoresDragAndMovement()
    {
        PlayerController player = Swimmer(out SwimmingController swim, out _);
        StandIn.Hold("Player/Move", Forward);
        StandIn.Run(1f);
        Assert.True(swim.IsSwimming);

        StandIn.Release("Player/Move");
        // Moved onto the floor at z 40, ten metres outside the volume that starts at z 50.
        player.transform.position = new Vector3(0f, 1f, 40f);
        StandIn.Run(0.3f);
        Assert.False(swim.IsSwimming);
        // Drag returns to 0 and JustExitedWater is raised within the same 0.3 s.
        Assert.Equal(0f, player.rb.linearDamping);
        Assert.True(swim.JustExitedWater);

        StandIn.Hold("Player/Move", Forward);
        StandIn.Run(0.5f);
        // Land speed of 5 m/s returns, compared with 2.5 to 3.5 m/s while swimming.
        Assert.Equal(5f, player.rb.linearVelocity.z, 1);
    }

    [Fact]
    public void BreathRunsDownOnlyWithTheHeadUnderAndComesBackAtTheSurface()
    {
        PlayerController player = Swimmer(out SwimmingController swim, out _);
        StandIn.Hold("Player/Move", Forward);
        // Three seconds of surface swimming never put the head under, so breath stays full.
        StandIn.Run(3f);
        Assert.Equal(1f, swim.BreathNormalized);

        // From 10, one second at the surface brings breath to 20; BreathNormalized 20/30 shows a
        // maximum of 30 and a refill of about 10 per second.
        World.Set(swim, "currentBreath", 10f);
        StandIn.Run(1f);
        Assert.Equal(20f / 30f, swim.BreathNormalized, 2);
    }

    [Fact]
    public void ExitJumpAtTheSurfaceWaitsOneSecondInTheWater()
    {
        PlayerController player = Swimmer(out SwimmingController swim, out _);
        StandIn.Hold("Player/Move", Forward);
        StandIn.Run(0.7f);
        Assert.True(swim.IsSwimming);

        // Pressing Jump at the surface gives no immediate launch: 0.1 s later the upward speed is
        // still under 4.
        StandIn.Hold("Player/Jump");
        StandIn.Run(0.1f);
        Assert.True(player.rb.linearVelocity.y < 4f);

        float rise = 0f;
        // The peak upward speed over the next 90 steps is kept, because the launch comes only
        // after the wait and the final speed alone could miss it.
        for (int i = 0; i < 90; i++) { StandIn.Step(); rise = Mathf.Max(rise, player.rb.linearVelocity.y); }
        Assert.True(rise > 5f);
    }

    [Fact]
    public void LandingWalkingAndObjectsInTheWaterEmitRipplesAndTheRippleSimulationSteps()
    {
        World.Reset();
        PlayerController player = World.Player(out _);
        ParticleSystem playerRipples = player.GetComponentInChildren<ParticleSystem>();
        // Landing from a jump on dry floor adds exactly one particle to the player's own ripple
        // system, emitted at about y 0.1.
        int before = playerRipples.particleCount;
        StandIn.Press("Player/Jump");
        StandIn.Run(0.5f);
        Assert.Equal(before + 1, playerRipples.particleCount);
        Assert.Equal(0.1f, LastParticle(playerRipples).y, 1);

        RippleEffect effect = WaterSurface(out ParticleSystem ripples);
        // Captured before the ball falls, to check later that the simulation has moved this
        // texture into _prevRT.
        RenderTexture current = World.Get<RenderTexture>(effect, "_currRT");
        var ball = new GameObject("Ball");
        // A 0.2 m ball dropped from y 1 into the trigger, which after the 10x scale spans x 15 to
        // 25 and y -0.5 to 0.5; its entry emits one ripple at x 20.
        ball.transform.position = new Vector3(20f, 1f, 0f);
        ball.AddComponent<SphereCollider>().radius = 0.2f;
        ball.AddComponent<Rigidbody>();
        StandIn.Run(0.5f);
        Assert.Equal(1, ripples.particleCount);
        Assert.Equal(20f, LastParticle(ripples).x, 1);

        // The ripple camera renders into _objectsRT, orthographic and disabled, so Unity does not
        // render it on its own each frame.
        Assert.Same(World.Get<RenderTexture>(effect, "_objectsRT"), effect.renderCam.targetTexture);
        Assert.True(effect.renderCam.orthographic && !effect.renderCam.enabled);
        while (World.Get<int>(effect, "_simFrame") % 3 != 1) StandIn.Step();
        // Stepping until _simFrame modulo 3 is 1 reaches a frame where the texture captured as
        // current has been passed on as the previous one.
        Assert.Same(current, World.Get<RenderTexture>(effect, "_prevRT"));
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void ThePlayerEnteringTheWaterTriggerMakesNoObjectRipple()
    {
        World.Reset();
        PlayerController player = World.Player(out _);
        WaterSurface(out ParticleSystem ripples);
        // The player placed inside the water trigger must add no particles to the surface's ripple
        // system.
        player.transform.position = new Vector3(20f, 1f, 0f);
        StandIn.Run(0.2f);

        Assert.Equal(0, ripples.particleCount);
    }

    [Fact]
    public void AmbientWaterSoundPlaysARandomClipEveryInterval()
    {
        World.Reset();
        var go = new GameObject("WaterAmbiance");
        // Kept inactive while the clips and interval are set, so the component starts up with
        // them.
        go.SetActive(false);
        AudioSource source = go.AddComponent<AudioSource>();
        var ambiance = go.AddComponent<AmbianceWaterSound>();
        // Each clip is 22050 samples at 44100 Hz, half a second long.
        World.Set(ambiance, "clips", new[] { AudioClip.Create("Drip", 22050, 1, 44100, false), AudioClip.Create("Lap", 22050, 1, 44100, false) });
        World.Set(ambiance, "timerInterval", 2f);
        go.SetActive(true);

        // A clip plays on the first step; after 1 s the half-second clip has ended; 1.1 s later,
        // past the 2 s interval, another one starts.
        StandIn.Step();
        Assert.True(source.isPlaying);
        StandIn.Run(1f);
        Assert.False(source.isPlaying);
        StandIn.Run(1.1f);
        Assert.True(source.isPlaying);
        Assert.Empty(StandIn.Exceptions);
    }

    // The player, with its swimming controller, animator and head detector, 2 m before the edge of the floor; past
    // the edge, a pool 6 m deep whose surface is level with the floor, its water volume tagged "water".
    static PlayerController Swimmer(out SwimmingController swim, out HeadDetector head)
    {
        World.Reset();
        PlayerController player = World.Player(out _);
        swim = player.gameObject.AddComponent<SwimmingController>();
        swim.anim = player.gameObject.AddComponent<Animator>();
        Transform headTransform = Program.Child("Head", player.transform);
        // Head trigger 0.9 m above the player's origin, radius 0.1; the HeadDetector on it sets
        // headUnderwater when this point is in the water.
        headTransform.localPosition = new Vector3(0f, 0.9f, 0f);
        var headCollider = headTransform.gameObject.AddComponent<SphereCollider>();
        headCollider.radius = 0.1f;
        headCollider.isTrigger = true;
        head = headTransform.gameObject.AddComponent<HeadDetector>();

        // The pool bottom spans z 50 to 90 with its top at y -6; the water box fills y -6 to 0
        // over the same span.
        var pool = new GameObject("Pool bottom").AddComponent<BoxCollider>();
        pool.size = new Vector3(100f, 1f, 40f);
        pool.transform.position = new Vector3(0f, -6.5f, 70f);
        var water = new GameObject("Water") { tag = "water" };
        water.transform.position = new Vector3(0f, -3f, 70f);
        water.AddComponent<BoxCollider>().size = new Vector3(100f, 6f, 40f);
        water.AddComponent<WaterVolume>();

        player.transform.position = new Vector3(0f, 1f, 48f);
        // 0.1 s lets the player settle on the floor before the test takes over.
        StandIn.Run(0.1f);
        return player;
    }

    // A water surface off to the side: a trigger with its ripple emitter, and the ripple simulation on its renderer.
    static RippleEffect WaterSurface(out ParticleSystem ripples)
    {
        var water = new GameObject("WaterSurface");
        // Inactive while wired, so the emitter, trigger ripple and RippleEffect start with their
        // references set.
        water.SetActive(false);
        water.transform.position = new Vector3(20f, 0f, 0f);
        // Scaled so the unit box trigger covers 10 m by 10 m around x 20.
        water.transform.localScale = new Vector3(10f, 1f, 10f);
        water.AddComponent<BoxCollider>().isTrigger = true;
        water.AddComponent<MeshRenderer>();
        ripples = water.AddComponent<ParticleSystem>();
        var emitter = water.AddComponent<EmitWaterParticle>();
        World.Set(emitter, "ripple", ripples);
        World.Set(water.AddComponent<TriggerRippleEffect>(), "emitWaterParticle", emitter);
        var effect = water.AddComponent<RippleEffect>();
        effect.renderCam = Program.Child("RippleCamera", water.transform).gameObject.AddComponent<Camera>();
        effect.rippleSource = ripples;
        water.SetActive(true);
        return effect;
    }

    static Vector3 LastParticle(ParticleSystem system)
    {
        // Needs at least one live particle, which callers assert first; GetParticles fills the
        // array and the last entry's position is returned.
        var particles = new ParticleSystem.Particle[system.particleCount];
        system.GetParticles(particles);
        return particles[particles.Length - 1].position;
    }
}
