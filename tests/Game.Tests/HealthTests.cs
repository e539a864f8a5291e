/*
 * Checks PlayerHealth with the DamageBloodHandler overlay and the UiHealth display and heartbeat.
 * The Player helper builds both under a canvas with short overlay timings and steps one frame. The
 * tests then deal damage through TakeDamage or a DamageDealer trigger and follow the health,
 * overlay intensity, volume weight, text, fill bar and heartbeat over time.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using Xunit;

// Issue: player state; damage, regeneration, the blood overlay and the health HUD.
public class HealthTests
{
    [Fact]
    public void DamageHurtsThenHealthRegeneratesAndTheHudFollows()
    {
        World.Reset();
        PlayerHealth health = Player(out DamageBloodHandler blood, out UiHealth hud);
        var text = World.Get<TextMeshProUGUI>(hud, "m_TextMeshProUGUI");
        var bar = World.Get<Image>(hud, "m_Image");

        health.TakeDamage(70f);
        StandIn.Run(0.3f);
        // This hit lands 0.3 seconds after the first, inside the invulnerability window, so health
        // stays at 30.
        health.TakeDamage(20f); // invulnerable
        Assert.Equal(30f, health.currentHealth);
        Assert.True(blood.intensity > 0f);
        // The overlay's intensity also drives the weight of the blood volume.
        Assert.Equal(blood.intensity, World.Get<Volume>(blood, "bloodVolume").weight);
        StandIn.Run(0.5f);
        Assert.Equal("30", text.text);
        // The range allows the bar to still be easing down toward 0.3.
        Assert.InRange(bar.fillAmount, 0.29f, 0.5f);
        Assert.True(hud.heartbeatSource.isPlaying);

        StandIn.Run(2f);
        // Appearing for 0.2 seconds, holding for 0.5 and fading for 0.3 add up to 1 second, so
        // after 2.8 seconds the overlay is gone.
        Assert.Equal(0f, blood.intensity);
        StandIn.Run(6f);
        Assert.Equal(100f, health.currentHealth);
        Assert.Equal("100", text.text);
        Assert.False(hud.heartbeatSource.isPlaying);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void EnemyContactHurtsOncePerInvulnerabilityWindow()
    {
        World.Reset();
        PlayerHealth health = Player(out _, out _);
        var enemy = new GameObject("Enemy") { tag = "Enemy" };
        enemy.AddComponent<BoxCollider>().isTrigger = true;
        enemy.AddComponent<DamageDealer>().damageAmount = 15;
        enemy.transform.position = health.transform.position;

        // Standing in the trigger for 0.9 seconds takes two hits of 15, from 100 down to 70.
        StandIn.Run(0.9f);
        Assert.Equal(70f, health.currentHealth);

        // Once the tag is no longer "Enemy", the contact deals no more damage.
        enemy.tag = "Untagged";
        StandIn.Run(1f);
        Assert.Equal(70f, health.currentHealth);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void AHitDuringRegenerationRestartsTheDelay()
    {
        World.Reset();
        PlayerHealth health = Player(out _, out _);
        health.TakeDamage(50f);
        StandIn.Run(4.5f);
        health.TakeDamage(10f);
        // The hit at 4.5 seconds restarts the delay before regeneration, so 4.5 seconds later
        // health is still 40. It is full again 4 seconds after that.
        StandIn.Run(4.5f);
        Assert.Equal(40f, health.currentHealth);
        StandIn.Run(4f);
        Assert.Equal(100f, health.currentHealth);
    }

    [Fact]
    public void HeartbeatQuickensAsHealthFallsAndStopsAtZero()
    {
        World.Reset();
        PlayerHealth health = Player(out _, out UiHealth hud);
        // A clip of 441 samples at 44100 Hz lasts 0.01 seconds, so each beat ends quickly and
        // every restart can be counted.
        hud.heartbeatSource.clip = AudioClip.Create("Beat", 441, 1, 44100, false);

        health.currentHealth = 35f;
        int slow = Beats(hud, 3f);
        health.currentHealth = 5f;
        int fast = Beats(hud, 3f);
        Assert.True(fast > slow * 2, $"{slow} beats at 35, {fast} at 5");

        health.currentHealth = 0f;
        StandIn.Step();
        Assert.False(hud.heartbeatSource.isPlaying);
    }

    /// <summary>
    /// Counts the frames where the heartbeat goes from stopped to playing over seconds times 60
    /// steps, for example 180 steps for 3 seconds.
    /// </summary>
    static int Beats(UiHealth hud, float seconds)
    {
        int beats = 0;
        for (int i = 0; i < seconds * 60; i++)
        {
            bool before = hud.heartbeatSource.isPlaying;
            StandIn.Step();
            if (!before && hud.heartbeatSource.isPlaying) beats++;
        }
        return beats;
    }

    /// <summary>The core player with a grapple, the blood overlay and the health HUD, as the game scene holds them.</summary>
    static PlayerHealth Player(out DamageBloodHandler blood, out UiHealth hud)
    {
        PlayerController controller = World.Player(out _);
        controller.gameObject.AddComponent<GrappleSystem>();

        var canvas = new GameObject("Canvas");
        var bloodObject = new GameObject("Blood");
        bloodObject.transform.SetParent(canvas.transform);
        blood = bloodObject.AddComponent<DamageBloodHandler>();
        World.Set(blood, "bloodImage", bloodObject.AddComponent<Image>());
        World.Set(blood, "bloodVolume", new GameObject("Blood Volume").AddComponent<Volume>());
        World.Set(blood, "apparitionDuration", 0.2f);
        World.Set(blood, "inBetweenDuration", 0.5f);
        World.Set(blood, "disparitionDuration", 0.3f);
        // The indicator child is created with the overlay, as the scene holds it.
        Program.Child("Indicators", bloodObject.transform).gameObject.AddComponent<IndicatorInstancier>();

        var hudObject = new GameObject("Health");
        hudObject.transform.SetParent(canvas.transform);
        hud = hudObject.AddComponent<UiHealth>();
        World.Set(hud, "m_TextMeshProUGUI", Program.Child("Text", hudObject.transform).gameObject.AddComponent<TextMeshProUGUI>());
        World.Set(hud, "m_Image", Program.Child("Bar", hudObject.transform).gameObject.AddComponent<Image>());
        hud.heartbeatSource = hudObject.AddComponent<AudioSource>();
        hud.heartbeatSource.clip = AudioClip.Create("Beat", 4410, 1, 44100, false);
        // One frame lets the health, overlay and HUD components start before the caller deals
        // damage.
        StandIn.Step();
        return controller.GetComponent<PlayerHealth>();
    }
}
