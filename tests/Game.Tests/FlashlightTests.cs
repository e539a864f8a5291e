/*
 * Drives a FlashLight and a four-bar HUD gauge through presses of the "Player/FlashLight" action
 * and simulated time. It checks the light state, battery level, bar alphas, dimmer flicker and
 * click sound. Each test calls World.Reset, then builds the lamp and gauge with the Flashlight
 * helper, which steps one frame so the components start before any input. StandIn.Run advances a
 * number of seconds while StandIn.Step advances one frame, and StandIn.Exceptions collects
 * anything thrown during those frames.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.UI;
using Xunit;

// Issue: player state; the flashlight, its battery, the reserve blinking and the gauge.
public class FlashlightTests
{
    [Fact]
    public void FlashlightTogglesDrainsRechargesAndTheGaugeFollows()
    {
        World.Reset();
        FlashLight flashLight = Flashlight(out Image[] bars);
        Light light = flashLight.GetComponent<Light>();

        StandIn.Press("Player/FlashLight");
        StandIn.Run(4f);
        Assert.True(light.enabled);
        // The range allows for frame-step rounding of the drain over the 4 seconds the light stays
        // on.
        Assert.InRange(flashLight.currentBattery, 59f, 61f);
        // The bars stand for levels 0, 25, 50 and 75, and a bar is lit when the charge is above
        // its level. At about 60, the first three are lit and the 75 bar is dark.
        Assert.Equal(new[] { 1f, 1f, 1f, 0f }, bars.Select(b => b.color.a));

        StandIn.Press("Player/FlashLight");
        // One frame after the second press is enough for the click clip to be playing.
        StandIn.Step();
        Assert.True(flashLight.GetComponent<AudioSource>().isPlaying);
        StandIn.Run(2f);
        Assert.False(light.enabled);
        // After 2 seconds off, the charge has risen from about 60 to about 80, so the battery
        // refills while the light is off.
        Assert.InRange(flashLight.currentBattery, 79f, 81f);
        // At about 80 the charge passes the 75 level, so the fourth bar lights again.
        Assert.Equal(1f, bars[3].color.a);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void AnEmptyBatteryBlinksThroughItsReserveThenGoesOut()
    {
        World.Reset();
        FlashLight flashLight = Flashlight(out Image[] bars);
        Light light = flashLight.GetComponent<Light>();
        var dimmer = flashLight.GetComponent<HDAdditionalLightData>();
        // A charge of 1 runs out within the 0.2 seconds of use below, which puts the lamp into
        // reserve mode.
        flashLight.currentBattery = 1f;
        StandIn.Press("Player/FlashLight");
        StandIn.Run(0.2f);
        Assert.True(flashLight.isInReserveMode);

        int dimmerFlips = 0, barFlips = 0;
        float lastDimmer = dimmer.lightDimmer, lastBar = bars[0].color.a;
        // Over 150 frames, counts how often the dimmer and the first bar change value to measure
        // the flicker and blink. In reserve, every bar but the first must stay fully transparent.
        for (int i = 0; i < 150; i++)
        {
            StandIn.Step();
            if (dimmer.lightDimmer != lastDimmer) dimmerFlips++;
            if (bars[0].color.a != lastBar) barFlips++;
            lastDimmer = dimmer.lightDimmer;
            lastBar = bars[0].color.a;
            Assert.All(bars.Skip(1), b => Assert.Equal(0f, b.color.a));
        }
        Assert.True(dimmerFlips > 10, $"{dimmerFlips} flickers");
        Assert.True(barFlips > 10, $"{barFlips} blinks");
        Assert.True(light.enabled);

        // Once the reserve runs out, the light goes off and the dimmer is back at 1, so the next
        // switch-on is not left dimmed.
        StandIn.Run(0.6f);
        Assert.False(light.enabled);
        Assert.False(flashLight.isInReserveMode);
        Assert.Equal(1f, dimmer.lightDimmer);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void AnEmptyFlashlightOnlyClicksUntilSomeChargeReturns()
    {
        World.Reset();
        FlashLight flashLight = Flashlight(out _);
        Light light = flashLight.GetComponent<Light>();
        // One frame runs first so the component has started before its battery and gain speed are
        // overwritten.
        StandIn.Step();
        flashLight.currentBattery = 0f;
        // A gain speed of 0 keeps the battery at exactly zero, so the press can only click.
        flashLight.settings.gainSpeed = 0f;

        StandIn.Press("Player/FlashLight");
        StandIn.Step();
        Assert.False(light.enabled);

        // A gain speed of 10 for one frame returns a little charge, and the next press then lights
        // the lamp.
        flashLight.settings.gainSpeed = 10f;
        StandIn.Step();
        StandIn.Press("Player/FlashLight");
        StandIn.Step();
        Assert.True(light.enabled);
    }

    [Fact]
    public void TurningOffDuringTheReserveEndsItOnceChargeReturns()
    {
        World.Reset();
        FlashLight flashLight = Flashlight(out _);
        var dimmer = flashLight.GetComponent<HDAdditionalLightData>();
        // A charge of 0.5 empties within the 0.5 seconds of use, so reserve mode has started.
        flashLight.currentBattery = 0.5f;
        StandIn.Press("Player/FlashLight");
        StandIn.Run(0.5f);
        Assert.True(flashLight.isInReserveMode);

        // Switching off during reserve lets charge return, and within 0.1 seconds the reserve has
        // ended with the dimmer restored.
        StandIn.Press("Player/FlashLight");
        StandIn.Run(0.1f);
        Assert.False(flashLight.isInReserveMode);
        Assert.Equal(1f, dimmer.lightDimmer);
        Assert.True(flashLight.currentBattery > 0f);
    }

    /// <summary>The player's flashlight (off) and the HUD gauge: four bars standing for 0, 25, 50 and 75 charge.</summary>
    static FlashLight Flashlight(out Image[] bars)
    {
        // The lamp hangs under the controller's cameraTransform, as the player prefab places it.
        PlayerController controller = World.Player(out _);
        var lamp = Program.Child("FlashLight", controller.cameraTransform).gameObject;
        // The object stays inactive while components, settings and clips are added, so FlashLight
        // only starts when it is reactivated below.
        lamp.SetActive(false);
        Light light = lamp.AddComponent<Light>();
        light.spotAngle = 60f;
        light.enabled = false;
        lamp.AddComponent<HDAdditionalLightData>();
        lamp.AddComponent<AudioSource>();
        FlashLight flashLight = lamp.AddComponent<FlashLight>();
        flashLight.settings = ScriptableObject.CreateInstance<FlashlightSettings>();
        AudioClip click = AudioClip.Create("Click", 4410, 1, 44100, false);
        // Both entries of the private clips array get the same short click.
        World.Set(flashLight, "clips", new[] { click, click });
        lamp.SetActive(true);

        var gauge = new GameObject("Battery").AddComponent<ScriptQuiRecup>();
        // Each level becomes one bar with an Image and a BatteryUI whose private batteryLevel is
        // set, in order 0, 25, 50, 75.
        bars = new[] { 0f, 25f, 50f, 75f }.Select(level =>
        {
            var bar = Program.Child("Bar " + level, gauge.transform).gameObject;
            Image image = bar.AddComponent<Image>();
            World.Set(bar.AddComponent<BatteryUI>(), "batteryLevel", level);
            return image;
        }).ToArray();
        StandIn.Step();
        // FlashLight applies these values on its first frame: an intensity of 40000, and an inner
        // angle of 59 against the spot angle of 60 set above.
        Assert.Equal(40000f, light.intensity);
        Assert.Equal(59f, light.innerSpotAngle);
        return flashLight;
    }
}
