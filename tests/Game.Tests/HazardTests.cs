/*
 * Covers electric current and electrified water triggers, the spinning propeller with its blade
 * collision and spark pool, spark lifetime, particle collision sounds and blood splats. Trigger
 * places a trigger BoxCollider holding a hazard at a point. Contact with the player comes from
 * walking in, from standing inside at the start, or from World.Enter. The checks read
 * playerCantMove, the player's position and PlayerHealth after StandIn.Run advances time.
 */
using UnityEngine;
using Xunit;

// Issue: electric hazards, the propeller and its sparks, particle impact sounds and blood splats.
public class HazardTests
{
    [Fact]
    public void ElectricCurrentStunsHurtsThenPushesThePlayerOut()
    {
        World.Reset();
        PlayerController player = Player();
        CourantElec current = Trigger<CourantElec>(new Vector3(0f, 1f, 3f));
        // timerLong is set to 1 second for the stun.
        current.timerLong = 1f;
        PlayerHealth health = player.GetComponent<PlayerHealth>();

        // Walking forward for 0.6 seconds takes the player into the current placed 3 units ahead.
        StandIn.Hold("Player/Move", new Vector2(0f, 1f));
        StandIn.Run(0.6f);
        StandIn.Release("Player/Move");
        Assert.True(player.playerCantMove);
        Assert.True(health.currentHealth < 100f);
        // The z position where the stun stopped the player. Once the 1 second timer ends, the
        // player is pushed back toward lower z.
        float stoppedAt = player.transform.position.z;

        StandIn.Run(1f);
        Assert.False(player.playerCantMove);
        Assert.True(player.transform.position.z < stoppedAt);
        Assert.False(health.IsDead);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void ElectrifiedWaterKillsThePlayerWhenItsTimerRunsOut()
    {
        World.Reset();
        PlayerController player = Player();
        // The water is placed where the player stands, so contact begins without moving.
        ZoneWaterElec water = Trigger<ZoneWaterElec>(new Vector3(0f, 1f, 0f));
        water.timerLong = 1f;

        StandIn.Run(0.5f);
        Assert.True(player.playerCantMove);
        Assert.False(player.GetComponent<PlayerHealth>().IsDead);

        // Between 0.5 and 1.1 seconds inside, the 1 second timer runs out and the player dies.
        StandIn.Run(0.6f);
        Assert.True(player.GetComponent<PlayerHealth>().IsDead);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void ReEnteringElectrifiedWaterKeepsItsFirstDeadline()
    {
        World.Reset();
        PlayerController player = Player();
        ZoneWaterElec water = Trigger<ZoneWaterElec>(new Vector3(0f, 1f, 5f));
        water.timerLong = 2f;

        // Entering, leaving and entering again must not restart the timer. The player is still
        // alive at 1.5 seconds and dead at 2 seconds, counted from the first entry.
        World.Enter(player, water);
        World.Leave(player);
        World.Enter(player, water);
        StandIn.Run(1.5f);
        Assert.False(player.GetComponent<PlayerHealth>().IsDead);

        StandIn.Run(0.5f);
        Assert.True(player.GetComponent<PlayerHealth>().IsDead);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void PropellerTurnsHumsKillsOnTouchAndSparksWhereItsTipMeetsSomething()
    {
        World.Reset();
        PlayerController player = Player();
        var root = new GameObject("Propeller");
        // The root stays inactive until the blade, its tip and the wall exist, so the components
        // start with everything in place.
        root.SetActive(false);
        root.transform.position = new Vector3(0f, 1.5f, 3f);
        AudioSource hum = root.AddComponent<AudioSource>();
        hum.clip = AudioClip.Create("Hum", 44100, 1, 44100, false);
        hum.loop = true;
        root.AddComponent<RotateElice>();
        ParticleSystem template = Program.Child("Sparks", root.transform).gameObject.AddComponent<ParticleSystem>();
        Transform blade = Program.Child("Blade", root.transform);
        blade.gameObject.AddComponent<BoxCollider>().size = new Vector3(0.2f, 0.2f, 2f);
        EliceCollision elice = blade.gameObject.AddComponent<EliceCollision>();
        elice.targetSpark = Program.Child("Tip", blade);
        // The tip lies 3 units from the root along the blade, at z 6, inside the wall placed
        // there.
        elice.targetSpark.localPosition = new Vector3(0f, 0f, 3f);
        var wall = new GameObject("Wall");
        wall.transform.position = new Vector3(0f, 1.5f, 6f);
        wall.AddComponent<BoxCollider>();
        root.SetActive(true);

        StandIn.Run(0.1f);
        Assert.True(hum.isPlaying);
        // After 0.1 seconds the propeller has turned 45 degrees about y.
        Assert.Equal(45f, root.transform.eulerAngles.y, 0);
        // The tip starts inside the wall: a spark from the pool plays there.
        ParticleSystem spark = System.Array.Find(Object.FindObjectsByType<ParticleSystem>(FindObjectsSortMode.None), p => p.name == "Sparks(Clone)");
        Assert.NotNull(spark);
        Assert.True(spark.isPlaying);
        // The pooled spark plays at the tip, 3 units from the root.
        Assert.Equal(3f, Vector3.Distance(spark.transform.position, root.transform.position), 1);
        Assert.False(player.GetComponent<PlayerHealth>().IsDead);

        // Moving the propeller onto the player puts the blade in contact with them.
        root.transform.position = player.transform.position + new Vector3(0f, 0.5f, 0f);
        StandIn.Run(0.1f);
        Assert.True(player.GetComponent<PlayerHealth>().IsDead);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void LooseSparkRemovesItselfAfterASecondButOneOnABladeStays()
    {
        World.Reset();
        var loose = new GameObject("Spark").AddComponent<SparkHandler>();
        var propeller = new GameObject("Propeller").AddComponent<RotateElice>();
        // This spark hangs under a RotateElice, unlike the loose one.
        var onBlade = Program.Child("Spark", propeller.transform).gameObject.AddComponent<SparkHandler>();

        StandIn.Run(0.9f);
        Assert.True(loose != null);
        // The loose spark is still present at 0.9 seconds and gone by 1.1, so it lasts one second.
        // The spark on the propeller stays.
        StandIn.Run(0.2f);
        Assert.True(loose == null);
        Assert.True(onBlade != null);
    }

    [Fact]
    public void ParticleHittingSomethingPlaysTheCollisionSound()
    {
        World.Reset();
        var emitter = new GameObject("Drips");
        ParticleSystem particles = emitter.AddComponent<ParticleSystem>();
        ParticuleSound sound = emitter.AddComponent<ParticuleSound>();
        sound.audioSource = emitter.AddComponent<AudioSource>();
        sound.collisionSound = AudioClip.Create("Drip", 22050, 1, 44100, false);
        var floor = new GameObject("Floor");
        StandIn.Step();

        // A simulated particle hit against the floor object must start the collision sound on the
        // assigned source.
        StandIn.ParticleCollision(particles, floor);
        Assert.True(sound.audioSource.isPlaying);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void BloodOnWallSpawnsDeathBloodWhereItStands()
    {
        World.Reset();
        var manager = new GameObject("BloodFX").AddComponent<BloodFXManager>();
        World.Set(manager, "deathBloodPrefab", StandIn.Prefab("DeathBlood"));
        var splat = new GameObject("Splat").AddComponent<BloodOnWall>();
        splat.transform.position = new Vector3(2f, 1f, 4f);

        // One frame is enough for BloodOnWall to spawn the death blood prefab at its own position.
        StandIn.Step();
        GameObject blood = GameObject.Find("DeathBlood(Clone)");
        Assert.NotNull(blood);
        Assert.Equal(splat.transform.position, blood.transform.position);
        Assert.Empty(StandIn.Exceptions);
    }

    // The player with the GrappleSystem its death resets, as the scene holds it.
    private static PlayerController Player()
    {
        PlayerController player = World.Player(out _);
        player.gameObject.AddComponent<GrappleSystem>();
        return player;
    }

    /// <summary>
    /// Creates an object named after T at a point, gives it a trigger BoxCollider, then adds T so
    /// the collider is present when T starts.
    /// </summary>
    private static T Trigger<T>(Vector3 at) where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        go.transform.position = at;
        var box = go.AddComponent<BoxCollider>();
        box.isTrigger = true;
        return go.AddComponent<T>();
    }
}
