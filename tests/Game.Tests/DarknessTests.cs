/*
 * Checks FearEffect, which drives the vignette, chromatic aberration and film grain of a Volume
 * under the player's camera according to how long the player stays without light. It also checks
 * HorrorLightFlicker, which moves a lamp between steady light, flicker and blackout, together with
 * its bulb emission and looping hum. The tests run simulated time and compare effect intensities,
 * light intensity and hum volume with expected values.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using Xunit;

// Issue: player state; fear in the dark and the flickering lamps.
public class DarknessTests
{
    [Fact]
    public void FearRisesInTheDarkAndFallsNearALight()
    {
        World.Reset();
        FearEffect fear = Fear(out Light flashLight);
        VolumeProfile profile = fear.GetComponent<Volume>().profile;
        profile.TryGet(out Vignette vignette);
        profile.TryGet(out ChromaticAberration chromatic);
        profile.TryGet(out FilmGrain grain);

        StandIn.Run(2.5f);
        // The checks round to one digit. After 2.5 s in the dark chromatic is about 0.5, a rise of
        // 0.2 per second, and vignette is 0.6. The expected values fit vignette = 0.4 + 0.4 ×
        // chromatic.
        Assert.Equal(0.5f, chromatic.intensity.value, 1);
        Assert.Equal(0.6f, vignette.intensity.value, 1);
        // Film grain is expected to match chromatic aberration exactly at every point.
        Assert.Equal(chromatic.intensity.value, grain.intensity.value);

        StandIn.Run(5f);
        // Five more seconds would carry the rise past 1, so chromatic is expected to hold at
        // exactly 1, with vignette at 0.8.
        Assert.Equal(1f, chromatic.intensity.value);
        Assert.Equal(0.8f, vignette.intensity.value, 3);

        flashLight.enabled = true;
        // One second with the flashlight on takes chromatic from 1 to about 0.5, so it falls
        // faster under light than it rises in the dark.
        StandIn.Run(1f);
        Assert.Equal(0.5f, chromatic.intensity.value, 1);
        flashLight.enabled = false;
        var lamp = new GameObject("Lamp").AddComponent<Light>();
        // The lamp is a default point light six units to the side. Two seconds near it take
        // chromatic from 0.5 down to 0, and vignette to its floor of 0.4.
        lamp.transform.position = fear.transform.position + new Vector3(6f, 0f, 0f);
        StandIn.Run(2f);
        Assert.Equal(0f, chromatic.intensity.value);
        Assert.Equal(0.4f, vignette.intensity.value, 3);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void OnlyNearLitNonDirectionalLightsAwayFromThePlayerCalmFear()
    {
        World.Reset();
        FearEffect fear = Fear(out _);
        fear.GetComponent<Volume>().profile.TryGet(out ChromaticAberration chromatic);
        // Each lamp is placed along x at the given distance from the volume, with the given type
        // and intensity.
        Light Lamp(float distance, LightType type = LightType.Point, float intensity = 1f)
        {
            var lamp = new GameObject("Lamp").AddComponent<Light>();
            lamp.type = type;
            lamp.intensity = intensity;
            lamp.transform.position = fear.transform.position + new Vector3(distance, 0f, 0f);
            return lamp;
        }
        // The lamps that follow are too far, directional, too dim and disabled; the light after
        // them is carried under the player's root. None of them may calm fear.
        Lamp(12f);
        Lamp(1f, LightType.Directional);
        Lamp(1f, intensity: 0.05f);
        Lamp(1f).enabled = false;
        Program.Child("Carried", fear.transform.root).gameObject.AddComponent<Light>();

        StandIn.Run(1f);
        // Fear rises as in plain darkness: 0.2 after one second, matching the 0.2 per second rate
        // above.
        Assert.Equal(0.2f, chromatic.intensity.value, 1);
    }

    [Fact]
    public void LampFlickersHoldsSteadyAndBlacksOutWithItsBulbAndHum()
    {
        World.Reset();
        // A fixed seed makes the flicker sequence repeat from run to run, so the frame cap below
        // is reached in the same way each time.
        Random.InitState(4);
        var bulb = new GameObject("Bulb");
        // The renderer's shared material is kept so the test can check later that it never gains
        // an emission color.
        var shared = new Material(Shader.Find("HDRP/Lit"));
        bulb.AddComponent<MeshRenderer>().sharedMaterial = shared;
        var lampObject = Program.Child("Light", bulb.transform).gameObject;
        // The lamp stays inactive while its hum clip and the component's audioSource field are
        // set, and it is activated only once both are in place.
        lampObject.SetActive(false);
        Light light = lampObject.AddComponent<Light>();
        AudioSource hum = lampObject.AddComponent<AudioSource>();
        hum.clip = AudioClip.Create("Hum", 44100, 1, 44100, false);
        World.Set(lampObject.AddComponent<HorrorLightFlicker>(), "audioSource", hum);
        lampObject.SetActive(true);

        int steady = 0, flicker = 0, blackout = 0;
        // Runs for at most 60 × 120 = 7200 frames, and stops early once at least one steady frame,
        // one flicker frame and five blackout frames have been seen.
        for (int i = 0; i < 60 * 120 && (steady == 0 || flicker == 0 || blackout < 5); i++)
        {
            StandIn.Step();
            // A blackout frame has the light disabled and the hum silent.
            if (!light.enabled) { blackout++; Assert.Equal(0f, hum.volume); continue; }
            // Steady means exactly 1.5 intensity, and any other lit value counts as flicker.
            if (light.intensity == 1.5f) steady++;
            else
            {
                flicker++;
                Assert.InRange(light.intensity, 0.2f, 1.5f);
                // Hum volume follows intensity as a share of 1.5; for example 0.75 gives 0.5. The
                // bulb's per-renderer material glows white scaled by the same intensity.
                Assert.Equal(light.intensity / 1.5f, hum.volume, 4);
                Assert.Equal(Color.white * light.intensity, bulb.GetComponent<MeshRenderer>().material.GetColor("_EmissionColor"));
            }
        }
        Assert.True(steady > 0 && flicker > 0 && blackout > 0, $"{steady} steady, {flicker} flicker, {blackout} blackout frames");
        Assert.True(hum.isPlaying && hum.loop);
        // The emission is expected only on the renderer's own material instance, never on the
        // shared material.
        Assert.False(shared.HasProperty("_EmissionColor"));
        Assert.Empty(StandIn.Exceptions);
    }

    /// <summary>The player's fear volume (vignette, chromatic aberration, film grain) under the camera, and the flashlight it watches, off.</summary>
    static FearEffect Fear(out Light flashLight)
    {
        PlayerController controller = World.Player(out _);
        // The flashlight is created off so each test starts in the dark.
        flashLight = Program.Child("FlashLight", controller.cameraTransform).gameObject.AddComponent<Light>();
        flashLight.enabled = false;
        var volumeObject = Program.Child("Fear Volume", controller.cameraTransform).gameObject;
        // The volume stays inactive until its overrides and the flashlight reference are in place,
        // so FearEffect finds them when it wakes.
        volumeObject.SetActive(false);
        VolumeProfile profile = volumeObject.AddComponent<Volume>().profile;
        profile.components.Add(ScriptableObject.CreateInstance<Vignette>());
        profile.components.Add(ScriptableObject.CreateInstance<ChromaticAberration>());
        profile.components.Add(ScriptableObject.CreateInstance<FilmGrain>());
        FearEffect fear = volumeObject.AddComponent<FearEffect>();
        fear.flashLight = flashLight;
        volumeObject.SetActive(true);
        return fear;
    }
}
