/*
 * Checks death and respawn. Damage or a kill zone kills the player; the death sequence then slows
 * time and stops the enemy spawner. The player comes back at the last checkpoint, or at his start,
 * with full health. The Player helper adds the respawn handler, the death animation with its
 * overlay, and a spawner whose private one-wave setup is built by reflection; Zone places the
 * trigger zones.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Issue: player state; death (damage, kill zone, respawn zone), the fall animation and the respawn at the last checkpoint.
public class RespawnTests
{
    [Fact]
    public void DeathPlaysTheFallThenRespawnsAtTheCheckpointWithFullHealth()
    {
        World.Reset();
        PlayerHealth health = Player(out AnimationDeath death, out Spawner spawner);
        PlayerController controller = health.GetComponent<PlayerController>();
        Vector3 checkpointPosition = new Vector3(8f, 1f, 3f);
        // The checkpoint is turned 90 degrees in yaw, and the respawn is expected to take on that
        // rotation.
        Zone<ZoneCheckpoint>(checkpointPosition, Quaternion.Euler(0f, 90f, 0f));
        controller.transform.position = checkpointPosition;
        // Standing on the checkpoint for 0.1 s registers it, and the player then moves away so the
        // respawn visibly brings him back.
        StandIn.Run(0.1f);
        controller.transform.position = Vector3.up;
        // The spawner's single wave has already produced its two rats.
        Assert.Equal(2, UnityEngine.Object.FindObjectsByType<Rat>(FindObjectsSortMode.None).Length);
        controller.StartQTE(controller.transform.position + Vector3.forward);
        StandIn.Step();

        // 150 damage exceeds the full 100 health restored later, so one hit kills.
        health.TakeDamage(150f);
        StandIn.Step();
        Assert.True(health.IsDead);
        Assert.False(controller.IsInQTE());
        Assert.Empty(UnityEngine.Object.FindObjectsByType<Rat>(FindObjectsSortMode.None));
        Assert.False(World.Get<bool>(spawner, "isStarted"));
        Assert.Equal(0.3f, Time.timeScale);
        Assert.False(controller.enabled);
        Assert.True(PlayerRespawnHandler.isRespawning);

        // Five seconds cover the fall and the respawn: position x, z and yaw come from the
        // checkpoint, and time scale, control, overlay and spawner are all restored.
        StandIn.Run(5f);
        Assert.False(PlayerRespawnHandler.isRespawning);
        Assert.False(health.IsDead);
        Assert.Equal(100f, health.currentHealth);
        Assert.Equal(checkpointPosition.x, controller.transform.position.x, 1);
        Assert.Equal(checkpointPosition.z, controller.transform.position.z, 1);
        Assert.Equal(90f, controller.transform.eulerAngles.y, 1);
        Assert.True(controller.enabled);
        Assert.False(controller.playerCantMove);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(0f, World.Get<CanvasGroup>(death, "overlayCanvasGroup").alpha);
        Assert.True(World.Get<bool>(spawner, "isStarted"));
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void KillZonesKillThePlayerWhoComesBackWhereHeStarted()
    {
        // Both zone types run through the same scenario, each on a freshly reset world.
        foreach (Type zone in new[] { typeof(ZoneInstantKill), typeof(RespawnZone) })
        {
            World.Reset();
            PlayerHealth health = Player(out _, out _);
            Vector3 start = health.transform.position;
            StandIn.Run(0.1f);
            // The zone is placed on the player's new position, so he is inside its trigger at
            // once.
            health.transform.position = new Vector3(0f, 1f, 6f);
            var kill = new GameObject("Kill");
            kill.AddComponent<BoxCollider>().isTrigger = true;
            kill.AddComponent(zone);
            kill.transform.position = health.transform.position;

            StandIn.Run(0.2f);
            Assert.True(health.IsDead);
            Assert.True(PlayerRespawnHandler.isRespawning);
            kill.SetActive(false);
            StandIn.Run(3f);
            // At 3 s the fall has rolled the player to 270 degrees about z and the overlay is more
            // than 0.2 opaque. By 5 s he is back at his start z, facing the 45 degree yaw set by
            // the Player helper.
            Assert.Equal(270f, health.transform.eulerAngles.z, 1);
            Assert.True(World.Get<CanvasGroup>(health.GetComponent<AnimationDeath>(), "overlayCanvasGroup").alpha > 0.2f);
            StandIn.Run(2f);
            Assert.False(health.IsDead);
            Assert.Equal(start.z, health.transform.position.z, 1);
            Assert.Equal(45f, health.transform.eulerAngles.y, 1);
            Assert.Empty(StandIn.Exceptions);
        }
    }

    [Fact]
    public void RespawnWaitsForTheDelayWithoutAFallAnimation()
    {
        World.Reset();
        PlayerHealth health = Player(out AnimationDeath death, out _);
        // Even with AnimationDeath removed, respawn still happens on a timer: the player is dead
        // at 2.9 s and restored to 100 health by 3.2 s.
        UnityEngine.Object.DestroyImmediate(death);
        // Setting health to zero directly, without TakeDamage, is enough to mark the player dead.
        health.currentHealth = 0f;
        StandIn.Run(2.9f);
        Assert.True(health.IsDead);
        StandIn.Run(0.3f);
        Assert.False(health.IsDead);
        Assert.Equal(100f, health.currentHealth);
    }

    /// <summary>
    /// An empty enemy subclass gives the spawner a prefab whose instances can be counted by type.
    /// </summary>
    class Rat : Ennemis.EnemyBase { }

    /// <summary>
    /// Adds the zone component last, after the trigger collider and pose are in place.
    /// </summary>
    static T Zone<T>(Vector3 position, Quaternion rotation) where T : Component
    {
        var zone = new GameObject(typeof(T).Name);
        zone.AddComponent<BoxCollider>().isTrigger = true;
        zone.transform.SetPositionAndRotation(position, rotation);
        return zone.AddComponent<T>();
    }

    /// <summary>The core player with the grapple, the respawn handler and the death animation, and a spawner running one wave.</summary>
    static PlayerHealth Player(out AnimationDeath death, out Spawner spawner)
    {
        PlayerController controller = World.Player(out _);
        GameObject player = controller.gameObject;
        player.transform.rotation = Quaternion.Euler(0f, 45f, 0f);
        player.AddComponent<GrappleSystem>();
        player.AddComponent<PlayerRespawnHandler>();
        death = player.AddComponent<AnimationDeath>();
        var overlay = new GameObject("Overlay");
        death.overlayCanvasGroup = overlay.AddComponent<CanvasGroup>();
        death.overlayImage = overlay.AddComponent<Image>();

        var rat = StandIn.Prefab("Rat");
        rat.AddComponent<Rat>();
        var spawnerObject = new GameObject("Spawner");
        // The spawner stays inactive while its private fields are filled, so its Awake and
        // OnEnable see the configured wave.
        spawnerObject.SetActive(false);
        spawner = spawnerObject.AddComponent<Spawner>();
        // Wave and Ennemy are non-public nested types, so they are built by reflection. One Ennemy
        // entry holds the rat prefab with a count of 2, and it is wrapped in a one-element wave
        // array passed to Wave's constructor.
        Type waveType = typeof(Spawner).GetNestedType("Wave", System.Reflection.BindingFlags.NonPublic);
        Type enemyType = typeof(Spawner).GetNestedType("Ennemy", System.Reflection.BindingFlags.NonPublic);
        object enemy = Activator.CreateInstance(enemyType);
        enemyType.GetField("ennemyPrefab").SetValue(enemy, rat);
        enemyType.GetField("count").SetValue(enemy, 2);
        Array enemies = Array.CreateInstance(enemyType, 1);
        enemies.SetValue(enemy, 0);
        Array waves = Array.CreateInstance(waveType, 1);
        waves.SetValue(Activator.CreateInstance(waveType, enemies, 1f, 20f), 0);
        World.Set(spawner, "waves", waves);
        World.Set(spawner, "spawnPoints", new[] { Program.Child("Spawn Point", spawnerObject.transform) });
        foreach (string zone in new[] { "Zone1", "Zone2", "Zone3", "Zone4" }) World.Set(spawner, zone, new GameObject(zone));
        spawnerObject.SetActive(true);
        StandIn.Step();
        return player.GetComponent<PlayerHealth>();
    }
}
