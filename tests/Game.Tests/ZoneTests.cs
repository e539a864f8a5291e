/*
 * Tests zone triggers: music that fades with entry and exit, an area banner shown once, a
 * radiation countdown that hurts and ends in a fall and a scene change, an end cinematic when the
 * player has the suit, scene changes behind the LoadingManager's screen, and a fog toggle. The
 * builders at the end create inactive objects, set their private fields, then activate them.
 * World.Enter and World.Leave move the player in and out of a zone. Flashes counts damage ticks
 * through the overlay's alpha.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// Issue 9, jobs 4, 5, 7 and 8: zone music, the area banner, the radiation zone and the fog toggle.
public class ZoneTests
{
    [Fact]
    public void ZoneMusicLoopsAndFadesInThenFadesOutAndStops()
    {
        World.Reset();
        PlayerController player = World.Player(out _);
        GameObject zone = Trigger("Music");
        var music = zone.AddComponent<ZoneAudioTrigger>();
        World.Set(music, "musicClip", AudioClip.Create("Ambiance", 44100, 1, 44100, false));
        zone.SetActive(true);
        // The AudioSource is fetched after activation because the test never adds one.
        AudioSource source = zone.GetComponent<AudioSource>();

        World.Enter(player, zone);
        // Half volume after 0.75 s and full volume after 1.75 s fit a linear fade of about 1.5 s.
        // The fade out is checked the same way.
        StandIn.Run(0.75f);
        Assert.True(source.isPlaying && source.loop);
        Assert.InRange(source.volume, 0.4f, 0.6f);
        StandIn.Run(1f);
        Assert.Equal(1f, source.volume);

        World.Leave(player);
        StandIn.Run(0.75f);
        Assert.InRange(source.volume, 0.4f, 0.6f);
        Assert.True(source.isPlaying);
        StandIn.Run(1f);
        Assert.Equal(0f, source.volume);
        Assert.False(source.isPlaying);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void ZoneMusicReversedHalfwayFadesFromWhereItWas()
    {
        World.Reset();
        PlayerController player = World.Player(out _);
        GameObject zone = Trigger("Music");
        var music = zone.AddComponent<ZoneAudioTrigger>();
        World.Set(music, "musicClip", AudioClip.Create("Ambiance", 44100, 1, 44100, false));
        zone.SetActive(true);
        AudioSource source = zone.GetComponent<AudioSource>();

        World.Enter(player, zone);
        StandIn.Run(0.75f);
        float halfway = source.volume;
        World.Leave(player);
        // Leaving halfway must not jump the volume. It starts the fade out from the current value,
        // so a value of 0.5 is expected to be between 0.2 and 0.3 after another 0.75 s.
        Assert.InRange(source.volume, halfway - 0.05f, halfway);
        StandIn.Run(0.75f);
        Assert.InRange(source.volume, halfway * 0.4f, halfway * 0.6f);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void FirstEntryShowsTheAreaBannerWhichAnimatesAndGoesAway()
    {
        World.Reset();
        PlayerController player = World.Player(out _);
        LevelStartHUD_HDRP hud = Hud(out Transform container, out GameObject crosshair);
        GameObject zone = Trigger("Area");
        World.Set(zone.AddComponent<LevelZoneTrigger>(), "nomDeLaZone", "Salle des machines");
        World.Set(zone.GetComponent<LevelZoneTrigger>(), "hudManager", hud);
        zone.SetActive(true);

        World.Enter(player, zone);
        Transform banner = container.GetChild(0);
        // The zone name is shown in upper case, and the subtext stays hidden for an area banner.
        Assert.Equal("SALLE DES MACHINES", banner.Find("LevelNameText").GetComponent<TextMeshProUGUI>().text);
        Assert.False(banner.Find("SubText").gameObject.activeSelf);
        Assert.False(crosshair.activeSelf);
        StandIn.Run(0.1f);
        // The checks follow the banner's animation: bar haut is growing at 0.1 s, light_bar is
        // stretched and bright by 0.45 s, and light_bar has collapsed with the name fully opaque
        // by 0.75 s.
        Assert.InRange(banner.Find("bar haut").localScale.x, 0.5f, 0.99f);
        StandIn.Run(0.35f);
        Assert.True(banner.Find("light_bar").localScale.y > 3f);
        Assert.True(banner.Find("light_bar").GetComponent<Image>().color.r > 10f);
        StandIn.Run(0.3f);
        Assert.Equal(1f, banner.Find("LevelNameText").GetComponent<TextMeshProUGUI>().color.a);
        Assert.Equal(0f, banner.Find("light_bar").localScale.y);
        StandIn.Run(3f);
        Assert.InRange(banner.Find("bar bas").GetComponent<Image>().color.a, 0.1f, 0.9f);
        StandIn.Run(0.5f);
        // About 4.25 s after entry the banner has removed itself and the crosshair is back.
        Assert.Equal(0, container.childCount);
        Assert.True(crosshair.activeSelf);

        World.Leave(player);
        World.Enter(player, zone);
        // Entering a second time shows nothing, because the banner plays only on the first entry.
        Assert.Equal(0, container.childCount);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void BannerShowsAtStartAndAPickupReplacesItWithItsCounter()
    {
        World.Reset();
        World.Player(out _);
        LevelStartHUD_HDRP hud = Hud(out Transform container, out _, atStart: true);
        var collectibles = new GameObject("CollectibleManager").AddComponent<CollectibleManager>();
        collectibles.hudManager = hud;

        StandIn.Run(0.6f);
        // With startDelay 0.65, there is no banner at 0.6 s and there is one at 0.7 s, showing
        // nomDuNiveau in upper case.
        Assert.Equal(0, container.childCount);
        StandIn.Run(0.1f);
        Assert.Equal("NIVEAU 1", container.GetChild(0).Find("LevelNameText").GetComponent<TextMeshProUGUI>().text);

        collectibles.OnItemCollected();
        StandIn.Step();
        // The pickup banner replaces the start banner instead of stacking, so there is still one
        // child.
        Assert.Equal(1, container.childCount);
        Transform banner = container.GetChild(0);
        Assert.Equal("COMPOSANT COLLECTÉ", banner.Find("LevelNameText").GetComponent<TextMeshProUGUI>().text);
        Assert.Equal("1/3 FOUND", banner.Find("SubText").GetComponent<TextMeshProUGUI>().text);

        // A wave banner replaces the pickup banner in the same way, and all banners are gone 5 s
        // later.
        collectibles.OnNextWave(2);
        StandIn.Step();
        Assert.Equal("WAVE 2", container.GetChild(0).Find("LevelNameText").GetComponent<TextMeshProUGUI>().text);
        StandIn.Run(5f);
        Assert.Equal(0, container.childCount);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void RadiationCountsDownHurtsAndEndsWithTheFallAndTheRespawnScene()
    {
        World.Reset();
        PlayerController player = World.Player(out _);
        player.gameObject.AddComponent<AnimationDeath>();
        StandIn.SetScenes("Game", "Zone Prof");
        ZoneTrigger radiation = Radiation(out GameObject warning, out TextMeshProUGUI timer, out Image overlay);
        var health = player.GetComponent<PlayerHealth>();
        float full = health.currentHealth;

        World.Enter(player, radiation.gameObject);
        Assert.True(warning.activeSelf);
        // At level 1, 3 or 4 damage flashes fit in about 0.96 s. The timer then shows about 1.0 s
        // left of the 2 s allowed.
        Assert.InRange(Flashes(overlay, 0.96f), 3, 4);
        Assert.Equal("1.0 s", timer.text);
        Assert.True(health.currentHealth < full);
        // Once the time runs out, the warning closes and the player starts falling, but the scene
        // change to "Zone Prof" comes later.
        StandIn.Run(1.05f);
        Assert.False(warning.activeSelf);
        Assert.True(player.GetComponent<AnimationDeath>().IsFalling);
        Assert.Equal("Game", SceneManager.GetActiveScene().name);

        StandIn.Run(5f);
        Assert.Equal("Zone Prof", SceneManager.GetActiveScene().name);
        // After the respawn scene loads, the time scale is expected back at 1.
        Assert.Equal(1f, Time.timeScale);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void LeavingTheRadiationZoneResetsTheCountdownAndHigherLevelsHurtFaster()
    {
        World.Reset();
        PlayerController player = World.Player(out _);
        ZoneTrigger radiation = Radiation(out GameObject warning, out TextMeshProUGUI timer, out Image overlay);

        World.Enter(player, radiation.gameObject);
        StandIn.Run(1.5f);
        World.Leave(player);
        Assert.False(warning.activeSelf);
        // Leaving the zone clears the warning and the overlay. Re-entering restarts the countdown,
        // so the timer again reads "1.0 s".
        Assert.Equal(Color.clear, overlay.color);

        radiation.levelRadiation = 2;
        World.Enter(player, radiation.gameObject);
        // Level 2 gives 8 or 9 flashes in the same 0.96 s, against 3 or 4 at level 1.
        Assert.InRange(Flashes(overlay, 0.96f), 8, 9);
        Assert.Equal("1.0 s", timer.text);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void TheRadiationWarningStaysHiddenDuringALoadWhileThePlayerIsOutside()
    {
        World.Reset();
        World.Player(out _);
        StandIn.SetScenes("Game", "Zone Prof");
        LoadingManager loading = Loading();
        ZoneTrigger radiation = Radiation(out GameObject warning, out _, out _);

        loading.LoadScene("Zone Prof");
        StandIn.Run(0.5f);
        Assert.True(loading.isLoading);
        // The player is outside the zone, so the warning must stay hidden while the load is still
        // running.
        Assert.False(warning.activeSelf);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void WithTheSuitTheZoneStartsTheEndCinematicOnce()
    {
        World.Reset();
        PlayerController player = World.Player(out _);
        new GameObject("Inventory").AddComponent<Inventory>();
        new GameObject("WorkshopUI").AddComponent<WorkshopUI>();
        GameManager.Instance.hasSuit = true;
        StandIn.SetScenes("Game", "MenuRescale");
        var loading = Loading();
        GameObject credits = new GameObject("Credits");
        credits.SetActive(false);
        var cinematic = new GameObject("EndGameCinematic").AddComponent<EndGameCinematic>();
        World.Set(cinematic, "creditsPanel", credits);
        World.Set(cinematic, "creditsDuration", 2f);
        ZoneTrigger radiation = Radiation(out GameObject warning, out _, out _);
        radiation.endCinematic = cinematic;
        float full = player.GetComponent<PlayerHealth>().currentHealth;

        World.Enter(player, radiation.gameObject);
        StandIn.Step();
        // With hasSuit set, the zone shows no warning and does no damage. It opens the credits and
        // freezes the player.
        Assert.False(warning.activeSelf);
        Assert.True(credits.activeSelf);
        Assert.True(player.playerCantMove);
        StandIn.Run(1f);
        Assert.Equal(full, player.GetComponent<PlayerHealth>().currentHealth);
        World.Leave(player);
        // A second entry must not start the cinematic again. Loading still begins after the 2 s
        // creditsDuration and ends in "MenuRescale".
        World.Enter(player, radiation.gameObject);
        StandIn.Run(1.5f);
        Assert.True(loading.isLoading);
        StandIn.Run(6f);
        Assert.Equal("MenuRescale", SceneManager.GetActiveScene().name);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void ZoneChangesTheSceneBehindTheLoadingScreen()
    {
        World.Reset();
        StandIn.SetScenes("Merge", "Zone Prof");
        SceneManager.LoadScene("Merge");
        new GameObject("GameManager").AddComponent<GameManager>();
        LoadingManager loading = Loading();
        Image screen = World.Get<Image>(loading, "screen");
        GameObject logo = World.Get<GameObject>(loading, "logo");
        GameObject zone = Trigger("ToZoneProf");
        World.Set(zone.AddComponent<ZoneChangeScene>(), "sceneToLoad", "Zone Prof");
        zone.SetActive(true);

        // A bare tagged body placed at the zone's centre sets off the trigger without the full
        // player.
        Body(zone.transform.position);
        StandIn.Run(0.04f);
        Assert.True(GameManager.Instance.finishedTuto);
        // Within 0.04 s the zone records finishedTuto and the scene it was started from.
        Assert.Equal("Merge", GameManager.Instance.previousScene);
        StandIn.Run(0.5f);
        Assert.InRange(screen.color.a, 0.4f, 0.7f);
        StandIn.Run(0.6f);
        Assert.Equal(1f, screen.color.a);
        Assert.True(logo.activeSelf);
        Quaternion turned = logo.transform.rotation;
        StandIn.Step();
        // The logo is expected to turn between frames while the screen is opaque.
        Assert.NotEqual(turned, logo.transform.rotation);
        Assert.Equal("Merge", SceneManager.GetActiveScene().name);

        StandIn.Run(2.1f);
        // The scene changes only after the screen is fully opaque. The screen then fades out over
        // about 2.5 s, and isLoading clears.
        Assert.Equal("Zone Prof", SceneManager.GetActiveScene().name);
        Assert.False(logo.activeSelf);
        StandIn.Run(1.25f);
        Assert.InRange(screen.color.a, 0.4f, 0.6f);
        StandIn.Run(1.3f);
        Assert.Equal(0f, screen.color.a);
        Assert.False(loading.isLoading);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void LoadingIgnoresASecondRequestAndTheNextScenesCopyRemovesItself()
    {
        World.Reset();
        StandIn.SetScenes("MenuRescale", "Merge", "Zone Prof");
        SceneManager.LoadScene("MenuRescale");
        LoadingManager loading = Loading();

        loading.LoadScene("Merge");
        StandIn.Run(0.5f);
        // A second request during a load is ignored, so the scene ends up as "Merge".
        loading.LoadScene("Zone Prof");
        StandIn.Run(6f);
        Assert.Equal("Merge", SceneManager.GetActiveScene().name);

        LoadingManager copy = Loading();
        StandIn.Step();
        // The == operator uses Unity's overload, so a destroyed copy compares equal to null. The
        // first manager remains the Instance.
        Assert.True(copy == null);
        Assert.Same(loading, LoadingManager.Instance);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void FogObjectsFlipOnEachEntryAndExit()
    {
        World.Reset();
        PlayerController player = World.Player(out _);
        GameObject zone = Trigger("Fog");
        GameObject fog = new GameObject("Fog"), clear = new GameObject("Clear");
        clear.SetActive(false);
        zone.AddComponent<SwitchFog>().objects = new[] { fog, clear };
        zone.SetActive(true);

        World.Enter(player, zone);
        // Each entry and each exit flips every listed object's active state, so the two objects
        // always swap.
        Assert.False(fog.activeSelf);
        Assert.True(clear.activeSelf);
        World.Leave(player);
        Assert.True(fog.activeSelf);
        Assert.False(clear.activeSelf);
        Assert.Empty(StandIn.Exceptions);
    }

    // Each damage tick sets the red flash, which then fades: counts the frames where it rose.
    static int Flashes(Image overlay, float seconds)
    {
        int count = 0;
        // Steps come every 1/60 s, so 0.96 s gives 58 steps to compare before and after.
        for (float t = 0f; t < seconds; t += 1f / 60f)
        {
            float before = overlay.color.a;
            StandIn.Step();
            if (overlay.color.a > before) count++;
        }
        return count;
    }

    // A trigger volume away from the player's start, built inactive as a scene object whose fields are set before it wakes.
    static GameObject Trigger(string name)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        // At z = 20 with size 4, the volume spans z from 18 to 22.
        go.transform.position = new Vector3(0f, 1f, 20f);
        var box = go.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = new Vector3(4f, 4f, 4f);
        return go;
    }

    // What the trigger keys on: a body tagged Player with its collider.
    static void Body(Vector3 at)
    {
        var body = new GameObject("Player") { tag = "Player" };
        body.transform.position = at;
        body.AddComponent<CapsuleCollider>();
        // The kinematic body is not moved by gravity, so it stays where it was placed.
        body.AddComponent<Rigidbody>().isKinematic = true;
    }

    static ZoneTrigger Radiation(out GameObject warning, out TextMeshProUGUI timer, out Image overlay)
    {
        GameObject zone = Trigger("Radiation");
        var radiation = zone.AddComponent<ZoneTrigger>();
        // Two seconds are allowed in the zone. The countdown and flash checks in the radiation
        // tests depend on this value.
        radiation.timeAllowedInZone = 2f;
        warning = new GameObject("Warning");
        World.Set(radiation, "warningUI", warning);
        World.Set(radiation, "warningText", Program.Child("Text", warning.transform).gameObject.AddComponent<TextMeshProUGUI>());
        World.Set(radiation, "timerText", timer = new GameObject("Timer").AddComponent<TextMeshProUGUI>());
        World.Set(radiation, "damageOverlay", overlay = new GameObject("Overlay").AddComponent<Image>());
        zone.SetActive(true);
        // One step lets the zone wake before the test enters it.
        StandIn.Step();
        return radiation;
    }

    static LevelStartHUD_HDRP Hud(out Transform container, out GameObject crosshair, bool atStart = false)
    {
        GameObject banner = StandIn.Prefab("LevelHUD");
        foreach (string part in new[] { "light_bar", "bar haut", "bar bas" })
            Program.Child(part, banner.transform).gameObject.AddComponent<Image>();
        foreach (string part in new[] { "LevelNameText", "SubText" })
            Program.Child(part, banner.transform).gameObject.AddComponent<TextMeshProUGUI>();
        var go = new GameObject("HUD");
        go.SetActive(false);
        var hud = go.AddComponent<LevelStartHUD_HDRP>();
        container = Program.Child("Container", go.transform);
        crosshair = new GameObject("Crosshair");
        World.Set(hud, "levelHUDPrefab", banner);
        World.Set(hud, "hudContainer", container);
        World.Set(hud, "viseurCrosshair", crosshair);
        World.Set(hud, "nomDuNiveau", "Niveau 1");
        World.Set(hud, "afficherAuDemarrage", atStart);
        // The 0.65 s delay is what the start-banner test checks on either side.
        World.Set(hud, "startDelay", 0.65f);
        go.SetActive(true);
        return hud;
    }

    static LoadingManager Loading()
    {
        var go = new GameObject("LoadingManager");
        go.SetActive(false);
        var loading = go.AddComponent<LoadingManager>();
        World.Set(loading, "screen", Program.Child("Screen", go.transform).gameObject.AddComponent<Image>());
        GameObject logo = Program.Child("Logo", go.transform).gameObject;
        logo.AddComponent<LoadingLogo>();
        // The logo starts inactive, so the loading test can see it appear during the load and go
        // away afterwards.
        logo.SetActive(false);
        World.Set(loading, "logo", logo);
        go.SetActive(true);
        return loading;
    }
}
