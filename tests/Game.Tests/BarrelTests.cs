/*
 * Drives explosive barrels, the respawn handler, breakable props, the distortion plane and the
 * player's blast and stun reactions through the StandIn loop. Each test resets World and builds
 * its objects, filling private serialized fields through World.Set. It then advances time with
 * StandIn.Step and Run or with held and pressed input actions, and checks the resulting scene
 * state and that StandIn.Exceptions stayed empty. KnockablePlayer and Barrel keep their GameObject
 * inactive until every field is set, so the components see their references when they activate.
 * Exploded defines what counts as a spent barrel that is still in the scene.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.UI;
using Xunit;

// Issue: explosive barrels, their return, breakable props and the blast that knocks the player down.
public class BarrelTests
{
    /// <summary>
    /// One attack press must end with both barrels spent, the prop broken, the crate shoved, the
    /// player knocked down and the flash light fading, then with everything gone a few seconds
    /// later.
    /// </summary>
    [Fact]
    public void ShotBarrelExplodesOnceAndSetsOffWhatIsAround()
    {
        World.Reset();
        PlayerController player = KnockablePlayer();
        BarrelHealth barrel = Barrel(new Vector3(0f, 1f, 5f), 10f);
        BarrelHealth neighbour = Barrel(new Vector3(3f, 1f, 7f), 50f);
        FragmentOnImpact prop = Breakable(new Vector3(-2f, 0.5f, 6f), 1);
        Rigidbody crate = Crate(new Vector3(0f, 0.5f, 8f));
        StandIn.Step();

        // The gun may hit every layer (see KnockablePlayer). The neighbour sits 3 m sideways and 2
        // m further on (about 3.6 m from the first barrel) with 50 health, so its explosion has to
        // come from the first blast.
        StandIn.Press("Player/Attack");
        StandIn.Run(0.2f);

        Assert.True(Exploded(barrel) && Exploded(neighbour));
        // One ExplosionFlash per barrel, so each barrel spawned its explosion exactly once.
        Assert.Equal(2, Object.FindObjectsByType<ExplosionFlash>(FindObjectsSortMode.None).Length);
        Assert.True(prop == null);
        // The crate started at z 8, beyond the first barrel, so a z past 8.05 means it was pushed
        // away from the blast.
        Assert.True(crate.transform.position.z > 8.05f);
        Assert.True(player.playerCantMove);
        Light flash = Object.FindFirstObjectByType<ExplosionFlash>().GetComponent<Light>();
        // The explosion prefab's light starts at 100. A value of 80 to 95 after 0.2 s shows the
        // flash has begun dimming but not finished.
        Assert.InRange(flash.intensity, 80f, 95f);

        StandIn.Run(2f);
        Assert.True(barrel == null && neighbour == null);
        // Precision 0 rounds both values to whole numbers, so any intensity below 0.5 passes.
        Assert.Equal(0f, flash.intensity, 0);
        StandIn.Run(1f);
        // After one more second the flash object has been destroyed, and a destroyed component
        // compares equal to null, as in Unity.
        Assert.True(flash == null);
        Assert.Empty(StandIn.Exceptions);
    }

    /// <summary>
    /// Damage is cumulative: 49 of 50 leaves the barrel standing. The 1 that reaches zero sets it
    /// off. The 100 after that must not trigger a second explosion, which the single ExplosionFlash
    /// confirms.
    /// </summary>
    [Fact]
    public void BarrelHoldsUntilItsHealthRunsOutAndIgnoresLateHits()
    {
        World.Reset();
        World.Player(out _);
        BarrelHealth barrel = Barrel(new Vector3(0f, 1f, 5f), 50f);
        StandIn.Step();

        barrel.TakeDamage(49f);
        Assert.False(Exploded(barrel));
        barrel.TakeDamage(1f);
        barrel.TakeDamage(100f);
        StandIn.Step();
        Assert.True(Exploded(barrel));
        Assert.Single(Object.FindObjectsByType<ExplosionFlash>(FindObjectsSortMode.None));
    }

    /// <summary>
    /// The plane keeps its own height and is slid along the barrel-to-camera line, turning so that
    /// its forward points at the camera.
    /// </summary>
    [Fact]
    public void DistortionPlaneStaysBetweenBarrelAndCameraAndFacesIt()
    {
        World.Reset();
        World.Player(out _);
        var barrel = new GameObject("Barrel").transform;
        barrel.position = new Vector3(0f, 1f, 5f);
        var plane = new GameObject("Distortion").AddComponent<VfxDistortionManager>();
        plane.transform.position = new Vector3(0f, 0.5f, 5f);
        plane.barrelCenter = barrel;
        StandIn.Step();

        Camera camera = Camera.main;
        // From the barrel at z 5 the plane is pulled 0.4 toward the camera, while y stays at the
        // plane's own 0.5 rather than the barrel's 1.
        Assert.Equal(new Vector3(0f, 0.5f, 4.6f), plane.transform.position);
        Vector3 toCamera = (camera.transform.position - plane.transform.position).normalized;
        Assert.True(Vector3.Dot(plane.transform.forward, toCamera) > 0.999f);

        // A camera closer than minDistanceToCamera pushes the plane back behind the barrel centre.
        barrel.position = new Vector3(0f, 1f, 1f);
        StandIn.Step();
        // With the barrel at z 1 the plane lands 0.5 beyond it, on the side away from the camera.
        Assert.Equal(new Vector3(0f, 0.5f, 1.5f), plane.transform.position);
    }

    /// <summary>
    /// Walking forward for 0.8 s shoves the barrel off its spot. The test then tips it and stills
    /// it, and the player walks back out of contact. The handler must then put back both the
    /// original position and the upright rotation.
    /// </summary>
    [Fact]
    public void BarrelReturnsToItsPlaceAfterThePlayerTouchesIt()
    {
        World.Reset();
        PlayerController player = World.Player(out _);
        var barrel = new GameObject("Barrel");
        barrel.transform.position = new Vector3(0f, 1f, 3f);
        barrel.AddComponent<BoxCollider>().size = new Vector3(1f, 2f, 1f);
        barrel.AddComponent<Rigidbody>();
        // Two seconds is the handler's return delay. From the start of the first walk to the final
        // check, 0.8 + 0.5 + 1.2 = 2.5 s pass.
        World.Set(barrel.AddComponent<BarrelRespawnHandler>(), "respawnDuration", 2f);
        StandIn.Step();

        StandIn.Hold("Player/Move", new Vector2(0f, 1f));
        StandIn.Run(0.8f);
        StandIn.Release("Player/Move");
        // Knocked over, it comes to rest (the stand-in has no friction).
        barrel.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
        barrel.GetComponent<Rigidbody>().linearVelocity = Vector3.zero;
        Assert.True(barrel.transform.position.z > 3.2f);
        StandIn.Hold("Player/Move", new Vector2(0f, -1f));
        StandIn.Run(0.5f);
        StandIn.Release("Player/Move");

        StandIn.Run(1.2f);
        Assert.Equal(new Vector3(0f, 1f, 3f), barrel.transform.position);
        Assert.Equal(Quaternion.identity, barrel.transform.rotation);
        Assert.Empty(StandIn.Exceptions);
    }

    /// <summary>
    /// A prop with 2 health takes three hits. The first only wounds it, the second breaks it and
    /// the third falls on an already broken prop. The break must spawn XP, shards, sinking
    /// behaviour and a one-shot sound, all exactly once.
    /// </summary>
    [Fact]
    public void BreakablePropShattersIntoPiecesThatSinkAway()
    {
        World.Reset();
        World.Player(out _);
        var xp = new GameObject("XPManager");
        // The manager stays inactive until its prefab and pool size of 10 are set, so its pool is
        // built from them on activation.
        xp.SetActive(false);
        xp.AddComponent<XPManager>().xpPrefab = StandIn.Prefab("XP");
        xp.GetComponent<XPManager>().poolSize = 10;
        xp.SetActive(true);
        FragmentOnImpact prop = Breakable(new Vector3(0f, 0.5f, 5f), 2);
        World.Set(prop, "dropXP", true);
        // With minXP and maxXP both 3, the drop is exactly 3 orbs, which makes the clone count
        // below exact.
        World.Set(prop, "minXP", 3);
        World.Set(prop, "maxXP", 3);
        World.Set(prop, "leaveLifelongFragments", true);
        World.Set(prop, "maxLifelongFragments", 1);
        World.Set(prop, "settleTime", 0.5f);
        World.Set(prop, "sinkSpeed", 2f);
        World.Set(prop, "sinkDistance", 1f);
        AudioClip clip = AudioClip.Create("Crack", 22050, 1, 44100, false);
        World.Set(prop, "breakSound", clip);
        int destroyedEvents = 0;
        prop.HasBeenDestroy += () => destroyedEvents++;
        StandIn.Step();

        prop.Break(prop.transform.position, Vector3.forward);
        StandIn.Step();
        // One hit leaves 1 of the 2 health, so the prop is still whole.
        Assert.False(prop.IsDestroyed());
        prop.Break(prop.transform.position, Vector3.forward);
        prop.Break(prop.transform.position, Vector3.forward);

        // The third Break landed on a broken prop and did not raise HasBeenDestroy again.
        Assert.Equal(1, destroyedEvents);
        Assert.Equal(3, Object.FindObjectsByType<Transform>(FindObjectsSortMode.None).Count(t => t.name == "XP(Clone)"));
        // GetComponentsInChildren includes the Shards root itself first, so Skip(1) keeps only the
        // three shard children.
        Transform[] pieces = GameObject.Find("Shards(Clone)").GetComponentsInChildren<Transform>().Skip(1).ToArray();
        Assert.Equal(3, pieces.Length);
        // Every piece moves along the hit direction, Vector3.forward.
        Assert.All(pieces, p => Assert.True(p.GetComponent<Rigidbody>().linearVelocity.z > 0f));
        // maxLifelongFragments 1 leaves one piece in place, so only the other two are given a
        // FragmentSinkBehavior.
        Assert.Equal(2, pieces.Count(p => p.GetComponent<FragmentSinkBehavior>() != null));
        Assert.True(GameObject.Find("OneShot_Crack").GetComponent<AudioSource>().isPlaying);
        StandIn.Step();
        // The prop itself is gone only after one more step, not at the moment it breaks.
        Assert.True(prop == null);

        // 0.5 s settleTime plus 0.5 s to sink the 1 m sinkDistance at sinkSpeed 2, plus 0.2 s of
        // margin. After that only the lifelong piece remains.
        StandIn.Run(0.5f + 0.5f + 0.2f);
        Assert.Single(pieces, p => p != null);
        // The crack clip is 22050 samples at 44100 Hz, which is 0.5 s, so its one-shot object has
        // already been removed.
        Assert.Null(GameObject.Find("OneShot_Crack"));
        Assert.Empty(StandIn.Exceptions);
    }

    /// <summary>
    /// A blast 3 m in front knocks the player back and tilts him past 45°, flashes the screen,
    /// plays the ringing clip and turns depth of field on. The flash is clear by 0.7 s, and by 4.9
    /// s he can move again, stands upright and the blur is off.
    /// </summary>
    [Fact]
    public void BlastKnocksThePlayerDownAndHeGetsBackUp()
    {
        World.Reset();
        PlayerController player = KnockablePlayer();
        PlayerExplosionRecovery recovery = player.GetComponent<PlayerExplosionRecovery>();
        Image flash = World.Get<Image>(recovery, "flashImage");
        // The DepthOfField added to the profile in KnockablePlayer is read back, so these checks
        // see the same override that the recovery toggles.
        World.Get<Volume>(recovery, "globalVolume").profile.TryGet(out DepthOfField dof);
        Vector3 start = player.transform.position;

        recovery.TriggerExplosionEffect(start + new Vector3(0f, 0f, 3f));
        StandIn.Step();
        Assert.True(player.playerCantMove);
        Assert.True(flash.color.a > 0.8f);
        Assert.Contains(player.GetComponents<AudioSource>(), s => s.clip != null && s.clip.name == "Ringing" && s.isPlaying);
        Assert.True(dof.active);

        StandIn.Run(0.7f);
        // The blast came from +z, so being pushed more than 0.5 m toward -z means he was thrown
        // away from it.
        Assert.True(player.transform.position.z < start.z - 0.5f);
        Assert.True(Quaternion.Angle(Quaternion.identity, player.transform.rotation) > 45f);
        Assert.Equal(0f, flash.color.a);

        StandIn.Run(4.2f);
        Assert.False(player.playerCantMove);
        Assert.False(dof.active);
        Assert.True(Quaternion.Angle(Quaternion.identity, player.transform.rotation) < 1f);
        Assert.Empty(StandIn.Exceptions);
    }

    /// <summary>
    /// Stunned from 3 m in front, the player is pushed more than 1 m back with nearMaxBlur between
    /// 2 and 3 at 1.5 s. At 3.1 s the depth of field is off again.
    /// </summary>
    [Fact]
    public void StunPushesThePlayerAwayAndBlursForItsDuration()
    {
        World.Reset();
        PlayerController player = World.Player(out _);
        var volume = new GameObject("Volume").AddComponent<Volume>();
        DepthOfField dof = ScriptableObject.CreateInstance<DepthOfField>();
        volume.profile.components.Add(dof);
        // Deactivated so PlayerStunEffects has its globalVolume before it activates. The
        // DepthOfField is left at its default activity here.
        player.gameObject.SetActive(false);
        World.Set(player.gameObject.AddComponent<PlayerStunEffects>(), "globalVolume", volume);
        player.gameObject.SetActive(true);
        Vector3 start = player.transform.position;

        player.GetComponent<PlayerStunEffects>().StunPlayer(start + new Vector3(0f, 0f, 3f));
        StandIn.Run(1.5f);
        Assert.True(player.transform.position.z < start.z - 1f);
        Assert.True(dof.active);
        Assert.InRange(dof.nearMaxBlur, 2f, 3f);

        StandIn.Run(1.6f);
        Assert.False(dof.active);
        Assert.Empty(StandIn.Exceptions);
    }

    // The player as the scene holds it for blasts: PlayerExplosionRecovery with its flash, ringing and blur, and a gun that hits everything.
    private static PlayerController KnockablePlayer()
    {
        PlayerController player = World.Player(out Gun gun);
        // ~0 sets every layer bit, so nothing the gun hits is filtered out by layer.
        World.Set(gun, "shootableLayers", (LayerMask)~0);
        var flash = new GameObject("Flash").AddComponent<Image>();
        var volume = new GameObject("Volume").AddComponent<Volume>();
        DepthOfField dof = ScriptableObject.CreateInstance<DepthOfField>();
        // Starting inactive lets the blast test see the recovery switch the blur on.
        dof.active = false;
        volume.profile.components.Add(dof);
        // The recovery is added while the player is inactive, so its flash image, volume and
        // ringing clip are all set before it activates.
        player.gameObject.SetActive(false);
        var recovery = player.gameObject.AddComponent<PlayerExplosionRecovery>();
        World.Set(recovery, "flashImage", flash);
        World.Set(recovery, "globalVolume", volume);
        // 44100 × 3 samples at 44100 Hz gives a 3 s ringing clip.
        World.Set(recovery, "ringingSound", AudioClip.Create("Ringing", 44100 * 3, 1, 44100, false));
        player.gameObject.SetActive(true);
        return player;
    }

    /// <summary>
    /// A 1 × 2 × 1 m barrel with a Mesh child holding the MeshRenderer and a Fire child, which is
    /// the object Exploded inspects. Its explosion prefab carries an ExplosionFlash driving a Light
    /// that starts at 100.
    /// </summary>
    private static BarrelHealth Barrel(Vector3 at, float health)
    {
        var go = new GameObject("Barrel");
        go.SetActive(false);
        go.transform.position = at;
        go.AddComponent<BoxCollider>().size = new Vector3(1f, 2f, 1f);
        go.AddComponent<Rigidbody>();
        Program.Child("Mesh", go.transform).gameObject.AddComponent<MeshRenderer>();
        GameObject fire = Program.Child("Fire", go.transform).gameObject;
        GameObject explosion = StandIn.Prefab("Explosion");
        World.Set(explosion.AddComponent<ExplosionFlash>(), "explosionLight", explosion.AddComponent<Light>());
        explosion.GetComponent<Light>().intensity = 100f;
        var barrel = go.AddComponent<BarrelHealth>();
        World.Set(barrel, "maxHealth", health);
        World.Set(barrel, "explosionPrefab", explosion);
        World.Set(barrel, "explosionSound", AudioClip.Create("Boom", 44100, 1, 44100, false));
        World.Set(barrel, "fireLight", new[] { fire });
        go.SetActive(true);
        return barrel;
    }

    /// <summary>
    /// An exploded barrel stays in the scene for a while. It counts as spent only when the mesh is
    /// hidden, the collider is off, the body is kinematic and the Fire child is inactive, all four
    /// together.
    /// </summary>
    private static bool Exploded(BarrelHealth barrel) =>
        !barrel.GetComponentInChildren<MeshRenderer>().enabled && !barrel.GetComponent<Collider>().enabled &&
        barrel.GetComponent<Rigidbody>().isKinematic && !barrel.transform.Find("Fire").gameObject.activeSelf;

    // A prop whose fragmented model holds three pieces.
    private static FragmentOnImpact Breakable(Vector3 at, int health)
    {
        var go = new GameObject("Prop");
        go.transform.position = at;
        go.AddComponent<BoxCollider>();
        GameObject shards = StandIn.Prefab("Shards");
        // Each shard gets a 0.2 m box collider under the Shards prefab root. The three of them are
        // what Break spawns.
        for (int i = 0; i < 3; i++)
            Program.Child("Shard" + i, shards.transform).gameObject.AddComponent<BoxCollider>().size = Vector3.one * 0.2f;
        var prop = go.AddComponent<FragmentOnImpact>();
        World.Set(prop, "fragmentedModelPrefab", shards);
        World.Set(prop, "health", health);
        return prop;
    }

    /// <summary>
    /// A free box with a Rigidbody and nothing else, used to measure how far a blast pushes nearby
    /// bodies.
    /// </summary>
    private static Rigidbody Crate(Vector3 at)
    {
        var go = new GameObject("Crate");
        go.transform.position = at;
        go.AddComponent<BoxCollider>();
        return go.AddComponent<Rigidbody>();
    }
}
