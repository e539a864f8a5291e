/*
 * Checks the player's powers. The berserker scales speed, screen tint and gun damage with missing
 * health. Eagle vision switches its custom pass at once while fading its volume in and out. The
 * highlight and outline effects change only per-object material values. Helpers build the
 * eagle-vision holder and read the emission colour from a renderer's property block.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using Xunit;

// Issue: player state; the berserker, the eagle vision and the highlight of objects.
public class SkillPowerTests
{
    [Fact]
    public void BerserkerSpeedsUpTintsRedAndMultipliesGunDamageAsHealthFalls()
    {
        World.Reset();
        PlayerController controller = World.Player(out Gun gun);
        // The ColorAdjustments override in this volume holds the colour filter and exposure the
        // berserker is expected to drive.
        var sky = new GameObject("Sky and Fog Volume").AddComponent<Volume>();
        var colour = ScriptableObject.CreateInstance<ColorAdjustments>();
        sky.profile.components.Add(colour);
        float baseSpeed = controller.moveSpeed;
        controller.gameObject.AddComponent<GrappleSystem>();
        controller.gameObject.AddComponent<BerserkerManager>();
        PlayerHealth health = controller.GetComponent<PlayerHealth>();
        var enemy = new GameObject("Enemy") { layer = LayerMask.NameToLayer("Enemy") };
        enemy.AddComponent<BoxCollider>().size = new Vector3(4f, 4f, 1f);
        // A 4 by 4 box six units in front of the camera on the Enemy layer, which shootableLayers
        // makes the gun able to hit.
        enemy.transform.position = controller.cameraTransform.position + new Vector3(0f, 0f, 6f);
        Target target = enemy.AddComponent<Target>();
        World.Set(gun, "shootableLayers", (LayerMask)LayerMask.GetMask("Enemy"));

        // At 25 health three quarters is missing: speed rises by 4 × 0.75 = 3, the filter sits 75%
        // of the way from white to red, and exposure is 0.75 × 0.5 = 0.375.
        health.currentHealth = 25f;
        StandIn.Step();
        Assert.Equal(baseSpeed + 3f, controller.moveSpeed, 3);
        Assert.Equal(Color.Lerp(Color.white, Color.red, 0.75f), colour.colorFilter.value);
        Assert.Equal(0.375f, colour.postExposure.value, 3);
        StandIn.Press("Player/Attack");
        StandIn.Run(0.2f);
        // The shot removes 21.25 health, which is 10 × 2.125, where 2.125 = 1 + 1.5 × 0.75 is the
        // multiplier at this health.
        Assert.Equal(100f - 21.25f, target.GetCurrentHealth(), 2);

        // At full health the multiplier falls back to 1, and at death speed and tint return to
        // their base values.
        health.currentHealth = 100f;
        StandIn.Step();
        Assert.Equal(1f, BerserkerManager.Instance.GetCurrentDamageMultiplier());
        health.currentHealth = 0f;
        StandIn.Step();
        Assert.True(health.IsDead);
        Assert.Equal(baseSpeed, controller.moveSpeed);
        Assert.Equal(Color.white, colour.colorFilter.value);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void InactiveBerserkerLeavesSpeedAndDamageAlone()
    {
        World.Reset();
        PlayerController controller = World.Player(out _);
        float baseSpeed = controller.moveSpeed;
        BerserkerManager berserker = controller.gameObject.AddComponent<BerserkerManager>();
        // With isBerserkerActive off, even 10 health changes neither speed nor the multiplier.
        berserker.isBerserkerActive = false;
        controller.GetComponent<PlayerHealth>().currentHealth = 10f;
        StandIn.Step();
        Assert.Equal(baseSpeed, controller.moveSpeed);
        Assert.Equal(1f, berserker.GetCurrentDamageMultiplier());
    }

    [Fact]
    public void EagleVisionSwitchesThePassAtOnceAndFadesTheVolume()
    {
        World.Reset();
        EagleVisionActivator eagle = Eagle(out Volume volume, out CustomPassVolume pass);

        // The pass switches on in the same step, while the volume weight fades in over about one
        // second: just above 0 after one step, near 0.5 at 0.5 s and 1 by 1.1 s.
        StandIn.Press("Player/EagleVision");
        StandIn.Step();
        Assert.True(eagle.GetIsActivated());
        Assert.True(pass.enabled);
        Assert.InRange(volume.weight, 0.01f, 0.05f);
        StandIn.Run(0.5f);
        Assert.InRange(volume.weight, 0.4f, 0.6f);
        StandIn.Run(0.6f);
        Assert.Equal(1f, volume.weight);

        // Deactivation mirrors this: the pass goes off at once and the weight fades back to 0
        // within 1.1 s.
        eagle.Desactivate();
        StandIn.Step();
        Assert.False(eagle.GetIsActivated());
        Assert.False(pass.enabled);
        StandIn.Run(1.1f);
        Assert.Equal(0f, volume.weight);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void EagleVisionIgnoresPressesDuringAFadeAndWhileZooming()
    {
        World.Reset();
        EagleVisionActivator eagle = Eagle(out Volume volume, out _);
        StandIn.Press("Player/EagleVision");
        StandIn.Run(0.3f);
        // This press lands 0.3 s into the fade-in and must be ignored, so the vision stays on.
        StandIn.Press("Player/EagleVision");
        StandIn.Run(0.3f);
        Assert.True(eagle.GetIsActivated());
        StandIn.Run(0.5f);

        // While TargetingSystem reports zooming, a press must leave the vision on at full weight.
        TargetingSystem.Instance.isZooming = true;
        StandIn.Press("Player/EagleVision");
        StandIn.Step();
        Assert.True(eagle.GetIsActivated());
        Assert.Equal(1f, volume.weight);
    }

    [Fact]
    public void HighlightGlowsOnTheObjectsOwnMaterialCopy()
    {
        World.Reset();
        var texture = new Texture2D();
        var own = new Material(Shader.Find("HDRP/Lit"));
        own.SetTexture("_BaseColorMap", texture);
        var glow = new Material(Shader.Find("Glow"));
        var door = new GameObject("Door");
        var renderer = door.AddComponent<MeshRenderer>();
        renderer.sharedMaterial = own;
        AutoHighlight highlight = door.AddComponent<AutoHighlight>();
        highlight.highlightMaterial = glow;
        // renderer.material returns the renderer's own material instance, so the values are read
        // from that copy.
        StandIn.Run(0.5f);
        // After half a second the glow is 0, the original base texture has been carried onto the
        // copy, and _UnscaledTime matches Time.unscaledTime.
        Assert.Equal(0f, renderer.material.GetFloat("_GlowStrenght"));
        Assert.Same(texture, renderer.material.GetTexture("_BaseColorMap"));
        Assert.Equal(Time.unscaledTime, renderer.material.GetFloat("_UnscaledTime"));

        highlight.SetGlowingStrenght(0.3f);
        Assert.Equal(0.3f, renderer.material.GetFloat("_GlowStrenght"));
        // Neither the highlight material nor the object's original material gains the glow
        // property, so other renderers sharing them are unaffected.
        Assert.False(glow.HasProperty("_GlowStrenght"));
        Assert.False(own.HasProperty("_GlowStrenght"));
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void OutlinePulsesItsEmissionAndRestoresItWhenDisabled()
    {
        World.Reset();
        var material = new Material(Shader.Find("HDRP/Lit"));
        material.SetColor("_EmissiveColor", new Color(0.1f, 0.2f, 0.3f));
        var box = new GameObject("Box");
        box.AddComponent<MeshRenderer>().sharedMaterial = material;
        SimpleOutline outline = box.AddComponent<SimpleOutline>();

        var seen = new HashSet<float>();
        // Over 120 frames the emission red stays within 0.45 to 1.05 and takes more than 50
        // distinct values, so it changes nearly every frame.
        for (int i = 0; i < 120; i++)
        {
            StandIn.Step();
            Color c = Emissive(box);
            Assert.InRange(c.r, 0.45f, 1.05f);
            seen.Add(c.r);
        }
        Assert.True(seen.Count > 50);

        // Disabling restores the original emission immediately, and the next frame must not
        // reapply the pulse.
        outline.enabled = false;
        Assert.Equal(new Color(0.1f, 0.2f, 0.3f), Emissive(box));
        StandIn.Step();
        Assert.Equal(new Color(0.1f, 0.2f, 0.3f), Emissive(box));
        Assert.Empty(StandIn.Exceptions);
    }

    class Target : Ennemis.EnemyBase { }

    /// <summary>
    /// Reads the emissive colour from the renderer's property block through its non-public
    /// properties dictionary, keyed by the shader property id.
    /// </summary>
    static Color Emissive(GameObject go)
    {
        var block = new MaterialPropertyBlock();
        go.GetComponent<Renderer>().GetPropertyBlock(block);
        var properties = (Dictionary<int, object>)typeof(MaterialPropertyBlock).GetField("properties", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(block);
        return (Color)properties[Shader.PropertyToID("_EmissiveColor")];
    }

    /// <summary>The player with its eagle vision (volume and custom pass), enabled as the skill does.</summary>
    static EagleVisionActivator Eagle(out Volume volume, out CustomPassVolume pass)
    {
        PlayerController controller = World.Player(out _);
        var holder = Program.Child("Eagle Vision", controller.transform).gameObject;
        // The holder stays inactive while eagleVisionVolume is assigned, so the activator's setup
        // sees the volume; the pass starts disabled.
        holder.SetActive(false);
        pass = holder.AddComponent<CustomPassVolume>();
        pass.enabled = false;
        volume = holder.AddComponent<Volume>();
        EagleVisionActivator eagle = holder.AddComponent<EagleVisionActivator>();
        World.Set(eagle, "eagleVisionVolume", volume);
        holder.SetActive(true);
        StandIn.Step();
        Assert.Equal(0f, volume.weight);
        return eagle;
    }
}
