/*
 * Exercises grenades from the input side through GrenadeManager and from the flight side by
 * instantiating a prefab and calling Initialize or ForceDetonate on its Projectile. GrenadePrefab
 * builds a grenade with a given fuse, and Grenades gives the player a GrenadeManager with one
 * grenade type. Enemy places an InfectedCadaverController at a point, and Health reads its private
 * currentHealth. Private fields are read and written by name through World.Get and World.Set, so
 * the quoted names must match the components' fields. Explosion damage is checked at known
 * distances from the blast.
 */
using Ennemis;
using UnityEngine;
using Xunit;

// Issue: grenades are cooked, thrown, fly, bounce and go off through GrenadeManager, Projectile, GrenadeExplosion and the effects.
public class GrenadeTests
{
    [Fact]
    public void CookAimAndThrowAGrenade()
    {
        World.Reset();
        PlayerController player = World.Player(out _);
        GrenadeManager grenades = Grenades(player, GrenadePrefab(4f), 2);
        // One frame lets GrenadeManager start before the throw input arrives.
        StandIn.Step();

        StandIn.Hold("Player/ThrowGrenade");
        // Holding for one second cooks the grenade and shows both the arc and the bounce previews.
        StandIn.Run(1f);
        LineRenderer preview = World.Get<LineRenderer>(grenades, "trajectoryRenderer");
        LineRenderer bounce = World.Get<LineRenderer>(grenades, "bounceTrajectoryRenderer");
        Assert.True(preview.enabled && bounce.enabled);
        // The arc ends where it meets the floor, and the bounce starts there.
        Vector3 landing = preview.GetPosition(preview.positionCount - 1);
        // The arc stops at floor height, within two decimals.
        Assert.Equal(0f, landing.y, 2);
        Assert.True(landing.z > 10f);
        Assert.True(bounce.positionCount > 1);
        Assert.Equal(landing, bounce.GetPosition(0));
        // Cooking spawns nothing; the projectile only appears on release.
        Assert.Null(Object.FindFirstObjectByType<Projectile>());

        StandIn.Release("Player/ThrowGrenade");
        StandIn.Step();
        Projectile thrown = Object.FindFirstObjectByType<Projectile>();
        Assert.NotNull(thrown);
        Assert.False(preview.enabled || bounce.enabled);
        // The thrown grenade flies forward along z at the throw speed, between 34 and 35.
        Assert.InRange(thrown.GetComponent<Rigidbody>().linearVelocity.z, 34f, 35f);
        // The fuse continues from the cooking time. A 4 second fuse cooked for 1 second leaves
        // about 3, and the range allows for frame steps.
        Assert.InRange(World.Get<float>(thrown, "remainingFuse"), 2.9f, 3.05f);
        // The stock of 2 drops to 1 with the throw.
        Assert.Equal(1, grenades.GetGrenadeCount(0));

        // Cooldown: a press right after the throw does not cook.
        StandIn.Hold("Player/ThrowGrenade");
        StandIn.Step();
        Assert.False(World.Get<bool>(grenades, "isCookingGrenade"));
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void GrenadeHeldPastItsFuseExplodesInHandAndKillsThePlayer()
    {
        World.Reset();
        PlayerController player = World.Player(out _);
        GrenadeManager grenades = Grenades(player, GrenadePrefab(2f), 2);
        StandIn.Step();

        StandIn.Hold("Player/ThrowGrenade");
        // Holding for 2.1 seconds outlasts the 2 second fuse, so the grenade goes off before it is
        // thrown.
        StandIn.Run(2.1f);

        PlayerHealth health = player.GetComponent<PlayerHealth>();
        Assert.True(health.IsDead);
        // The grenade that went off in hand still uses one from the stock of 2, and cooking has
        // ended.
        Assert.Equal(1, grenades.GetGrenadeCount(0));
        Assert.False(World.Get<bool>(grenades, "isCookingGrenade"));
        StandIn.Step();
        // One more frame shows no projectile was ever released.
        Assert.Null(Object.FindFirstObjectByType<Projectile>());
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void PressCooksNothingWithoutStockAndFallsBackToATypeInStock()
    {
        World.Reset();
        PlayerController player = World.Player(out _);
        GrenadeManager grenades = Grenades(player, GrenadePrefab(4f), 0);
        StandIn.Step();

        StandIn.Hold("Player/ThrowGrenade");
        StandIn.Step();
        // With a quantity of 0, the press starts no cooking.
        Assert.False(World.Get<bool>(grenades, "isCookingGrenade"));
        StandIn.Release("Player/ThrowGrenade");
        StandIn.Step();

        GameObject second = GrenadePrefab(4f);
        // Replaces the types with an empty first type and a second type holding one grenade.
        World.Set(grenades, "grenadeTypes", new[]
        {
            new GrenadeManager.GrenadeType { grenadePrefab = GrenadePrefab(4f), quantity = 0 },
            new GrenadeManager.GrenadeType { grenadePrefab = second, quantity = 1 },
        });
        StandIn.Hold("Player/ThrowGrenade");
        StandIn.Step();
        // The press falls back to index 1, the first type still in stock.
        Assert.Equal(1, grenades.GetCurrentGrenadeIndex());
        StandIn.Release("Player/ThrowGrenade");
        StandIn.Step();
        // Throwing uses the last grenade of the second type.
        Assert.Equal(0, grenades.GetGrenadeCount(1));
        Assert.NotNull(Object.FindFirstObjectByType<Projectile>());
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void LockedPlayerCannotThrowAndTheCookedGrenadeGoesOffInHand()
    {
        World.Reset();
        PlayerController player = World.Player(out _);
        GrenadeManager grenades = Grenades(player, GrenadePrefab(1f), 1);
        StandIn.Step();

        StandIn.Hold("Player/ThrowGrenade");
        StandIn.Run(0.3f);
        // Locking the player after 0.3 seconds of cooking makes the release do nothing, so the
        // grenade stays in hand.
        player.playerCantMove = true;
        StandIn.Release("Player/ThrowGrenade");
        StandIn.Step();
        Assert.True(World.Get<bool>(grenades, "isCookingGrenade"));
        Assert.Null(Object.FindFirstObjectByType<Projectile>());

        // The 1 second fuse runs out during this second, killing the player and using the only
        // grenade.
        StandIn.Run(1f);
        Assert.True(player.GetComponent<PlayerHealth>().IsDead);
        Assert.Equal(0, grenades.GetGrenadeCount(0));
    }

    [Fact]
    public void GrenadeGoesOffWhenItsFuseRunsOut()
    {
        World.Reset();
        PlayerController player = World.Player(out _);
        GameObject prefab = GrenadePrefab(4f);
        var vfx = StandIn.Prefab("Explosion VFX").AddComponent<UnityEngine.VFX.VisualEffect>();
        World.Set(prefab.GetComponent<Projectile>(), "explosionVFX", vfx);
        World.Set(prefab.GetComponent<Projectile>(), "explosionSound", AudioClip.Create("Boom", 44100, 1, 44100, false));
        // From the grenade at z 10, the near enemy is 1 unit away, the mid enemy 3.25 to the side
        // and the far enemy 6 ahead.
        InfectedCadaverController near = Enemy(new Vector3(0f, 1f, 11f)), mid = Enemy(new Vector3(3.25f, 1f, 10f)), far = Enemy(new Vector3(0f, 1f, 16f));

        // A zero velocity keeps the grenade in place, and its 0.1 second fuse runs out within the
        // next run.
        Projectile grenade = Throw(prefab, new Vector3(0f, 1f, 10f), Vector3.zero, 0.1f);
        StandIn.Step();
        Assert.True(grenade != null);
        Assert.Equal(100f, Health(near));
        StandIn.Run(0.1f);

        Assert.True(grenade == null);
        Assert.True(Health(near) <= 0f);                // inside innerRadius: the full 150
        Assert.Equal(100f - 82.5f, Health(mid), 1);     // halfway between inner and outer radius
        Assert.Equal(100f, Health(far));                // outside the radius
        Assert.Equal(100f, player.GetComponent<PlayerHealth>().currentHealth);
        Assert.NotNull(GameObject.Find("Explosion VFX(Clone)"));
        // The sound is checked on the temporary "One shot audio" object that Unity creates for a
        // clip played at a point.
        Assert.True(GameObject.Find("One shot audio").GetComponent<AudioSource>().isPlaying);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void ExplosionHurtsThePlayerInRangeWithTheSameFalloffAndSkipsDeadEnemies()
    {
        World.Reset();
        PlayerController player = World.Player(out _);
        InfectedCadaverController dead = Enemy(new Vector3(0f, 1f, 2f));
        // The enemy dies before the explosion, so its health starts at 0.
        dead.TakeDamage(100f);
        GameObject prefab = GrenadePrefab(4f);
        prefab.GetComponent<GrenadeExplosion>().damage = 50f;

        // The blast is 3.25 units in front of the player, the same distance as the mid enemy
        // above. The 5 second fuse means only ForceDetonate sets it off.
        Throw(prefab, player.transform.position + new Vector3(0f, 0f, 3.25f), Vector3.zero, 5f).ForceDetonate();

        // 27.5 is 55% of the 50 damage, the same share that 82.5 is of the 150 the enemy at 3.25
        // took.
        Assert.Equal(100f - 27.5f, player.GetComponent<PlayerHealth>().currentHealth, 1);
        // The dead enemy is skipped and stays at 0 rather than going below it.
        Assert.Equal(0f, Health(dead));
    }

    [Fact]
    public void ImpactOnGroundLayerDetonatesOnlyWhenSetTo()
    {
        World.Reset();
        World.Player(out _);
        GameObject prefab = GrenadePrefab(4f);
        // The prefab's fields are set before each Throw because Instantiate copies the prefab's
        // values as they are at that moment.
        World.Set(prefab.GetComponent<Projectile>(), "detonateOnImpact", true);
        World.Set(prefab.GetComponent<Projectile>(), "groundLayer", (LayerMask)LayerMask.GetMask("Ground"));
        Projectile onGround = Throw(prefab, new Vector3(5f, 1f, 5f), Vector3.down * 5f, 4f);

        World.Set(prefab.GetComponent<Projectile>(), "groundLayer", (LayerMask)LayerMask.GetMask("Water"));
        Projectile onOther = Throw(prefab, new Vector3(-5f, 1f, 5f), Vector3.down * 5f, 4f);
        // Both grenades fall at 5 per second from a height of 1 and reach the floor well within
        // 0.5 seconds. Only the one whose groundLayer matches the floor detonates.
        StandIn.Run(0.5f);

        Assert.True(onGround == null);
        Assert.True(onOther != null);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void ExplosionEffectPushesBodiesAndDamagesWhatCanBeDamaged()
    {
        World.Reset();
        World.Player(out _);
        GameObject prefab = GrenadePrefab(4f);
        // An ExplosionEffect on the prefab, with a damage mask that covers every layer.
        World.Set(prefab.AddComponent<ExplosionEffect>(), "damageLayer", (LayerMask)~0);
        Vector3 blast = new Vector3(0f, 0.5f, 10f);

        var crate = new GameObject("Crate");
        crate.transform.position = blast + new Vector3(2f, 0f, 0f);
        crate.AddComponent<BoxCollider>();
        Rigidbody body = crate.AddComponent<Rigidbody>();
        // With gravity off, any velocity the crate has comes from the blast alone.
        body.useGravity = false;
        var wall = new GameObject("Wall");
        wall.transform.position = blast + new Vector3(-2f, 0f, 0f);
        wall.AddComponent<BoxCollider>();
        // The kinematic wall is not moved by the push.
        wall.AddComponent<Rigidbody>().isKinematic = true;
        InfectedCadaverController enemy = Enemy(blast + new Vector3(0f, 0.5f, 4f));
        // With the grenade's own damage set to 0, the enemy's loss of 50 comes only from
        // ExplosionEffect.
        prefab.GetComponent<GrenadeExplosion>().damage = 0f;

        Throw(prefab, blast, Vector3.zero, 5f).ForceDetonate();
        StandIn.Run(0.05f);

        // The crate 2 units along +x is pushed along +x to a speed of about 500.
        Assert.Equal(500f, body.linearVelocity.x, 0);
        Assert.Equal(blast.x - 2f, wall.transform.position.x);
        Assert.Equal(50f, Health(enemy));
    }

    [Fact]
    public void MolotovBurnsInItsRadiusTickAfterTick()
    {
        World.Reset();
        World.Player(out _);
        GameObject prefab = GrenadePrefab(4f);
        MolotovEffect molotov = prefab.AddComponent<MolotovEffect>();
        World.Set(molotov, "damagePerTick", 5f);
        World.Set(molotov, "damageLayer", (LayerMask)~0);
        // The grenade's own damage is 0, so every point of damage below comes from the molotov
        // ticks.
        prefab.GetComponent<GrenadeExplosion>().damage = 0f;
        // From the fire at z 10, one enemy stands 6 units away inside the radius and the other 10
        // units away outside it.
        InfectedCadaverController inside = Enemy(new Vector3(0f, 1f, 16f)), outside = Enemy(new Vector3(0f, 1f, 20f));

        Throw(prefab, new Vector3(0f, 0.1f, 10f), Vector3.zero, 5f).ForceDetonate();
        StandIn.Run(1.2f);
        Assert.Equal(100f - 15f, Health(inside));      // ticks at 0, 0.5 and 1 s

        StandIn.Run(5f);
        Assert.Equal(100f - 50f, Health(inside));      // ten ticks over the 5 s fire
        Assert.Equal(100f, Health(outside));
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void SmokeGrenadeMakesItsSmokeForItsDuration()
    {
        World.Reset();
        World.Player(out _);
        GameObject prefab = GrenadePrefab(4f);
        prefab.AddComponent<SmokeEffect>();
        Vector3 at = new Vector3(0f, 0.1f, 10f);

        Throw(prefab, at, Vector3.zero, 5f).ForceDetonate();
        StandIn.Run(1f);
        // SmokeEffect creates an object named "Smoke" that carries the particle system.
        ParticleSystem smoke = GameObject.Find("Smoke").GetComponent<ParticleSystem>();
        Assert.NotNull(smoke);
        Assert.True(smoke.isPlaying);
        Assert.Equal(at, smoke.transform.position);
        // The smoke sits at the detonation point with a scale of 10 on every axis.
        Assert.Equal(Vector3.one * 10f, smoke.transform.localScale);

        // About 6.1 seconds after detonation the smoke object has destroyed itself, its duration
        // having passed.
        StandIn.Run(5.1f);
        Assert.True(smoke == null);
        Assert.Empty(StandIn.Exceptions);
    }

    /// <summary>
    /// Builds a grenade prefab through StandIn.Prefab with a 0.1 radius sphere collider, a
    /// Projectile whose private fuseTime is the given number of seconds, and a GrenadeExplosion
    /// whose damage mask covers all layers.
    /// </summary>
    private static GameObject GrenadePrefab(float fuse)
    {
        GameObject prefab = StandIn.Prefab("Grenade");
        prefab.AddComponent<SphereCollider>().radius = 0.1f;
        World.Set(prefab.AddComponent<Projectile>(), "fuseTime", fuse);
        prefab.AddComponent<GrenadeExplosion>().damageLayerMask = ~0;
        return prefab;
    }

    // The player as the scene holds it for grenades: GrenadeManager beside PlayerController, and the GrappleSystem its death resets.
    private static GrenadeManager Grenades(PlayerController player, GameObject prefab, int quantity)
    {
        // The GrappleSystem comes first, with GrenadeManager beside the player's controller.
        player.gameObject.AddComponent<GrappleSystem>();
        var grenades = player.gameObject.AddComponent<GrenadeManager>();
        World.Set(grenades, "grenadeTypes", new[] { new GrenadeManager.GrenadeType { grenadePrefab = prefab, quantity = quantity } });
        return grenades;
    }

    /// <summary>
    /// Spawns the prefab at a point and starts it with Initialize, splitting the velocity into a
    /// direction and a speed plus a fuse in seconds. A zero velocity gives a zero speed and a zero
    /// direction.
    /// </summary>
    private static Projectile Throw(GameObject prefab, Vector3 at, Vector3 velocity, float fuse)
    {
        Projectile grenade = Object.Instantiate(prefab, at, Quaternion.identity).GetComponent<Projectile>();
        grenade.Initialize(velocity.normalized, velocity.magnitude, fuse);
        return grenade;
    }

    // An enemy as its prefab holds it: its capsule as main collider and a skeleton of its own.
    private static InfectedCadaverController Enemy(Vector3 at)
    {
        var go = new GameObject("Enemy");
        // The object stays inactive while its private mainCollider and skeletonRoot are set, so
        // the controller starts with them.
        go.SetActive(false);
        go.transform.position = at;
        var enemy = go.AddComponent<InfectedCadaverController>();
        // The capsule is read from the object once the controller has been added; this code does
        // not add one.
        World.Set(enemy, "mainCollider", go.GetComponent<CapsuleCollider>());
        World.Set(enemy, "skeletonRoot", Program.Child("Armature", go.transform));
        go.SetActive(true);
        return enemy;
    }

    /// <summary>
    /// Reads the private currentHealth field of any EnemyBase.
    /// </summary>
    private static float Health(EnemyBase enemy) => World.Get<float>(enemy, "currentHealth");
}
