/*
 * Puts enemy-zone behaviour through simulated frames: a monster wandering inside a box, NavMesh
 * link generation around a ledge, an alarm that starts enemy waves and lowers a ladder, zone music
 * fading with the player and the enemy, eagle vision marking, and a hidden rat. Tests that rely on
 * randomness seed UnityEngine.Random with 6 so targets and spawn positions repeat from run to run.
 * The helpers at the end build the scene pieces. WaveScene fills the Spawner's non-public nested
 * Wave and Ennemy types through reflection, because the test cannot name them directly.
 */
using System;
using System.Linq;
using System.Reflection;
using Ennemis;
using NavMeshTools;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.AI;
using Xunit;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

// Issue 6 (enemies): the wander monster, NavMesh links, the alarm and waves, enemy-zone music, eagle vision and the rat.
public class EnemyZoneTests
{
    [Fact]
    public void WanderMonsterRoamsItsZoneThenChasesAndBitesAPlayerInside()
    {
        World.Reset();
        // The fixed seed makes the wander targets identical on every run, so the distance and
        // containment checks are reproducible.
        Random.InitState(6);
        PlayerController player = World.Player(out _);
        PlayerHealth health = player.GetComponent<PlayerHealth>();
        MonsterWander monster = Monster(new Vector3(0f, 1f, 20f));
        Bounds zone = monster.wanderZone.bounds;

        // Le joueur hors de la zone : il erre sans sortir de sa boite
        Vector3 start = monster.transform.position;
        // Every one of the 300 steps checks the position, so even a single frame outside the zone
        // bounds fails the test.
        for (int i = 0; i < 5 * 60; i++)
        {
            StandIn.Step();
            Assert.True(zone.Contains(monster.transform.position));
        }
        // Moving more than a unit shows the monster roams instead of standing still. Full health
        // shows it ignores a player outside its zone.
        Assert.True(Vector3.Distance(start, monster.transform.position) > 1f);
        Assert.Equal(100f, health.currentHealth);

        // Le joueur entre dans la zone, tout pres : il le chasse et le mord a son rythme
        player.transform.position = monster.transform.position + new Vector3(2.5f, 0f, 0f);
        StandIn.Run(1.5f);
        Assert.True(monster.animator.GetBool("Attack"));
        // Exactly one 10-point bite lands within 1.5 s, and a second one lands by 3.1 s. This
        // fixes the bite rhythm between those two readings.
        Assert.Equal(90f, health.currentHealth);
        StandIn.Run(1.6f);
        Assert.Equal(80f, health.currentHealth);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void WanderMonsterWithARaisedRayOriginKeepsPickingNewTargets()
    {
        World.Reset();
        Random.InitState(6);
        World.Player(out _);
        MonsterWander monster = Monster(new Vector3(0f, 1f, 20f));
        monster.rayOrigin = Program.Child("Eyes", monster.transform);
        // The ray origin is lifted 1.5 units above the monster. The loop checks that target
        // picking keeps going from that height.
        monster.rayOrigin.localPosition = new Vector3(0f, 1.5f, 0f);

        // Une cible pres du bord de la zone reste atteignable : il en prend sans cesse de nouvelles
        int picks = 0;
        Vector3 target = default;
        for (int i = 0; i < 30 * 60; i++)
        {
            StandIn.Step();
            // A pick is counted whenever targetPosition differs from the previous step. Starting
            // from default means the first target also counts.
            if (World.Get<Vector3>(monster, "targetPosition") != target) picks++;
            target = World.Get<Vector3>(monster, "targetPosition");
        }
        Assert.True(picks >= 6, $"{picks} targets");
    }

    [Fact]
    public void AutoGeneratorLinksALedgeToTheFloorAtStartAndClearsThem()
    {
        World.Reset();
        World.Player(out _);
        Ledge();
        // The ledge collider is 10×2×6 centred at y 1, so after baking its top lies at y 2 above a
        // floor at y 0.
        StandIn.BakeNavMesh();
        var data = ScriptableObject.CreateInstance<InfectedCadaverData>();
        var generatorObject = new GameObject("Links");
        // The generator stays inactive until its enemy data and scan box are set. Generation is
        // therefore judged after one step from activation.
        generatorObject.SetActive(false);
        var generator = generatorObject.AddComponent<AutoNavMeshLinkGenerator>();
        generator.enemyData = data;
        generator.scanBounds = new Vector3(16f, 6f, 16f);
        // The 16×6×16 scan box centred on the ledge covers its top and the floor around its edges.
        generator.scanCenter = new Vector3(0f, 1f, 20f);
        generatorObject.SetActive(true);
        StandIn.Step();

        OffMeshLink[] links = generatorObject.GetComponentsInChildren<OffMeshLink>();
        Assert.NotEmpty(links);
        Assert.All(links, link => Assert.Equal(2f, link.startTransform.position.y, 3));
        // At least one link ends on the floor in front of the ledge's face (z below 17) and is
        // two-way.
        Assert.Contains(links, link => link.endTransform.position.y == 0f && link.endTransform.position.z < 17f && link.biDirectional);

        generator.ClearGeneratedLinks();
        // A step runs before counting children, so removals that only take effect at the end of a
        // frame have happened.
        StandIn.Step();
        Assert.Empty(generatorObject.GetComponentsInChildren<OffMeshLink>());
    }

    [Fact]
    public void EdgeGeneratorMakesDropLinksFromTheLedgeAndJumpLinksOnlyWithinReach()
    {
        World.Reset();
        World.Player(out _);
        Ledge();
        StandIn.BakeNavMesh();
        var generator = new GameObject("NavMeshTools").AddComponent<NavMeshLinkGenerator>();

        generator.GenerateLinks();
        Assert.NotEmpty(generator.GeneratedLinks);
        Assert.All(generator.GeneratedLinks, link =>
        {
            // With default settings, the 2 m ledge only yields one-way drop-down links, each
            // reporting a 2 m height difference.
            Assert.Equal(NavMeshLinkGenerator.LinkType.DropDown, link.linkType);
            Assert.Equal(2f, link.heightDifference, 3);
        });
        OffMeshLink[] links = generator.GetComponentsInChildren<OffMeshLink>();
        // Each GeneratedLinks entry has exactly one OffMeshLink child.
        Assert.Equal(generator.GeneratedLinks.Count, links.Length);
        Assert.All(links, link => Assert.False(link.biDirectional));

        // Une marche plus haute que le saut permis ne donne aucun lien
        generator.MaxDropDownHeight = 1.5f;
        // With a 1.5 m limit the 2 m drop is out of reach. Regenerating yields no entries and also
        // removes the earlier link objects.
        generator.GenerateLinks();
        StandIn.Step();
        Assert.Empty(generator.GeneratedLinks);
        Assert.Empty(generator.GetComponentsInChildren<OffMeshLink>());
    }

    [Fact]
    public void EdgeGeneratorMakesJumpLinksUpAStepOverItsRim()
    {
        World.Reset();
        // Un sol bas qui s'arrete a 0.5 m du mur d'une marche de 2 m
        var floor = new GameObject("Floor").AddComponent<BoxCollider>();
        // The floor's top is at y 0 and runs from z 0 to 9.5. The step spans z 10 to 16 with its
        // top at y 2, so a 0.5 m gap separates the floor from the step's wall.
        floor.size = new Vector3(10f, 1f, 9.5f);
        floor.transform.position = new Vector3(0f, -0.5f, 4.75f);
        var step = new GameObject("Step").AddComponent<BoxCollider>();
        step.size = new Vector3(10f, 2f, 6f);
        step.transform.position = new Vector3(0f, 1f, 13f);
        StandIn.BakeNavMesh();
        var generator = new GameObject("NavMeshTools").AddComponent<NavMeshLinkGenerator>();

        generator.GenerateLinks();
        Assert.Contains(generator.GeneratedLinks, link => link.linkType == NavMeshLinkGenerator.LinkType.JumpUp && link.endPosition.y == 2f);
    }

    [Fact]
    public void SuitStartsTheAlarmThenWavesSpawnAndKillsLowerTheLadder()
    {
        World.Reset();
        Random.InitState(6);
        PlayerController player = World.Player(out _);
        player.gameObject.AddComponent<GrappleSystem>();
        GameObject prefab = CadaverPrefab();
        (StartWave alarm, Spawner spawner, MoveLadder ladder) = WaveScene(prefab, new[] { 2, 1 });
        StandIn.Run(0.2f);
        float ladderDown = 0f;
        // Before the suit is taken, the ladder rests at y 8.078. The test expects it to end at
        // ladderDown, 0.
        Assert.Equal(8.078f, ladder.transform.position.y, 3);

        // Setting hasSuit starts the alarm within half a second: its sound plays and the menu
        // music stops, while the spawner is still inactive.
        GameManager.Instance.hasSuit = true;
        StandIn.Run(0.5f);
        Assert.True(alarm.GetComponent<AudioSource>().isPlaying);
        Assert.True(alarm.impulseSource.GetComponent<CinemachineImpulseSource>() != null);
        Assert.False(alarm.musiqueMenu.activeSelf);
        Assert.False(spawner.gameObject.activeSelf);

        // Apres l'alarme : la vague 1 apparait aux points de spawn
        StandIn.Run(5f);
        Assert.Equal(Color.red, alarm.emergencyLight.color);
        Assert.True(alarm.musiqueWave.activeSelf);
        StandIn.Run(1.5f);
        InfectedCadaverController[] wave1 = Object.FindObjectsByType<InfectedCadaverController>(FindObjectsSortMode.None);
        Assert.Equal(2, wave1.Length);
        Assert.All(wave1, e => Assert.InRange(Vector3.Distance(e.transform.position, new Vector3(0f, 0f, 30f)), 0f, 4f));

        // Les morts font avancer les vagues ; apres la derniere, l'echelle descend
        foreach (var e in wave1) e.TakeDamage(500f);
        StandIn.Run(3.5f);
        InfectedCadaverController[] wave2 = Object.FindObjectsByType<InfectedCadaverController>(FindObjectsSortMode.None).Where(e => e.IsAlive()).ToArray();
        Assert.Single(wave2);
        wave2[0].TakeDamage(500f);
        // Killing the last enemy of the last wave brings the ladder down to y 0 within 2.5 s.
        StandIn.Run(2.5f);
        Assert.Equal(ladderDown, ladder.transform.position.y, 3);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void PlayerDeathResetsTheSpawnerAndRemovesItsEnemies()
    {
        World.Reset();
        Random.InitState(6);
        PlayerController player = World.Player(out _);
        player.gameObject.AddComponent<GrappleSystem>();
        (_, Spawner spawner, _) = WaveScene(CadaverPrefab(), new[] { 3 });
        // The spawner is activated directly, skipping the alarm, with one wave of three.
        spawner.gameObject.SetActive(true);
        StandIn.Run(1.2f);
        Assert.NotEmpty(Object.FindObjectsByType<InfectedCadaverController>(FindObjectsSortMode.None));

        // 200 damage is more than the player's 100 health, and within 2 s every cadaver is gone.
        player.GetComponent<PlayerHealth>().TakeDamage(200f);
        StandIn.Run(2f);
        Assert.Empty(Object.FindObjectsByType<InfectedCadaverController>(FindObjectsSortMode.None));
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void SpawnerResetWhileTheNextWaveWaitsStartsAgainFromTheFirstWaveOnly()
    {
        World.Reset();
        Random.InitState(6);
        World.Player(out _);
        (_, Spawner spawner, _) = WaveScene(CadaverPrefab(), new[] { 1, 1 });
        spawner.gameObject.SetActive(true);
        StandIn.Run(0.2f);
        Object.FindFirstObjectByType<InfectedCadaverController>().TakeDamage(500f);

        // La vague suivante attend delayNewWave : la mort du joueur remet tout a zero, sa reapparition relance la premiere vague
        spawner.ResetSpawner();
        spawner.StartSpawning();
        StandIn.Run(4f);
        Assert.Single(Object.FindObjectsByType<InfectedCadaverController>(FindObjectsSortMode.None));
        Assert.Equal(0, World.Get<int>(spawner, "currentWave"));
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void ZoneMusicFadesInOnEntryAndOutAfterLeavingOrTheEnemyDying()
    {
        World.Reset();
        PlayerController player = World.Player(out _);
        var managerObject = new GameObject("Music");
        AudioSource music = managerObject.AddComponent<AudioSource>();
        // 0.8 is the volume the zone music must fade up to and settle at.
        music.volume = 0.8f;
        managerObject.AddComponent<MusicManager>();
        // 44100 × 60 samples at 44100 Hz on one channel make a 60 s clip, long enough that it
        // never ends during the test.
        AudioClip clip = AudioClip.Create("Fight", 44100 * 60, 1, 44100, false);
        InfectedCadaverController enemy = CadaverPrefab().GetComponent<InfectedCadaverController>();
        // With zero patrol speed the enemy stays at (0, 0, 30), and the music zone on its child
        // stays put with it.
        enemy.GetEnemyData().patrolSpeed = 0f;
        enemy = Object.Instantiate(enemy.gameObject, new Vector3(0f, 0f, 30f), Quaternion.identity).GetComponent<InfectedCadaverController>();
        var zone = Program.Child("MusicZone", enemy.transform).gameObject;
        var box = zone.AddComponent<BoxCollider>();
        box.isTrigger = true;
        // The 10×4×10 trigger centred on the enemy spans z 25 to 35, so z 28 is inside and z 0 is
        // outside.
        box.size = new Vector3(10f, 4f, 10f);
        World.Set(zone.AddComponent<ZoneMusic>(), "zoneClip", clip);
        World.Set(zone.GetComponent<ZoneMusic>(), "exitDelay", 3f);
        StandIn.Step();

        player.transform.position = new Vector3(0f, 1f, 28f);
        StandIn.Run(1f);
        Assert.Same(clip, music.clip);
        Assert.True(music.isPlaying);
        // After 1 s the volume is midway up the fade, between 0.3 and 0.5. It reaches 0.8 by 2.2
        // s.
        Assert.InRange(music.volume, 0.3f, 0.5f);
        StandIn.Run(1.2f);
        Assert.Equal(0.8f, music.volume, 3);

        // Sortie : la musique tient exitDelay secondes puis s'eteint en fondu
        player.transform.position = new Vector3(0f, 1f, 0f);
        // 2.5 s after leaving, still within the 3 s exitDelay, the music plays on. Three seconds
        // later the fade-out has finished and it has stopped.
        StandIn.Run(2.5f);
        Assert.True(music.isPlaying);
        StandIn.Run(3f);
        Assert.False(music.isPlaying);

        // Retour puis mort de l'ennemi : meme fin, la zone ne se rouvre plus
        player.transform.position = new Vector3(0f, 1f, 28f);
        StandIn.Run(0.5f);
        Assert.True(music.isPlaying);
        // Killing the enemy while the player is inside ends the music the same way and disables
        // the zone's box, so the zone cannot trigger again.
        enemy.TakeDamage(500f);
        StandIn.Run(5.5f);
        Assert.False(music.isPlaying);
        Assert.False(box.enabled);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void ZoneMusicRequestedAgainDuringItsFadeOutKeepsPlaying()
    {
        World.Reset();
        MusicManager music = new GameObject("Music").AddComponent<MusicManager>();
        AudioClip clip = AudioClip.Create("Fight", 44100 * 60, 1, 44100, false);
        // RegisterZone comes before PlayMusic, as a zone does on entry.
        music.RegisterZone();
        music.PlayMusic(clip);
        StandIn.Run(2.5f);

        // Derniere zone quittee puis reprise pendant le fondu de sortie
        music.UnregisterZone();
        StandIn.Run(1f);
        music.RegisterZone();
        music.PlayMusic(clip);
        StandIn.Run(3f);
        Assert.True(music.GetComponent<AudioSource>().isPlaying);
        Assert.Equal(1f, music.GetComponent<AudioSource>().volume, 3);
    }

    [Fact]
    public void EagleVisionMarksInfectedWithinRange()
    {
        World.Reset();
        PlayerController player = World.Player(out _);
        var visionObject = new GameObject("EagleVision");
        // The object is created inactive so the Volume field is set before the activator enables.
        visionObject.SetActive(false);
        World.Set(visionObject.AddComponent<EagleVisionActivator>(), "eagleVisionVolume", visionObject.AddComponent<UnityEngine.Rendering.Volume>());
        visionObject.SetActive(true);
        var infected = new GameObject("Infected");
        infected.transform.position = new Vector3(0f, 0f, 50f);
        var renderer = infected.AddComponent<MeshRenderer>();
        // renderer.material is compared by reference, so the checks show which material object the
        // handler assigned.
        Material original = renderer.material;
        var marked = new Material(Shader.Find("Standard"));
        var handler = infected.AddComponent<InfectedEntityHandler>();
        World.Set(handler, "infectedEntityMaterial", marked);
        // The infected stands 50 units away, inside the 60-unit view distance. Before the key
        // press it keeps its own material and the unmarked layer.
        World.Set(handler, "maximumViewDistance", 60f);
        StandIn.Step();

        Assert.Same(original, renderer.material);
        Assert.Equal(LayerMask.NameToLayer("Unmarked Infected Entity"), infected.layer);
        StandIn.Press("Player/EagleVision");
        StandIn.Run(0.1f);
        Assert.Same(marked, renderer.material);
        Assert.Equal(LayerMask.NameToLayer("Infected Entity"), infected.layer);

        // Moving it to 80 units, beyond the 60-unit range, unmarks it on the next step without
        // pressing the key again.
        infected.transform.position = new Vector3(0f, 0f, 80f);
        StandIn.Step();
        Assert.Same(original, renderer.material);
        Assert.Equal(LayerMask.NameToLayer("Unmarked Infected Entity"), infected.layer);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void RatAppearsWhenThePlayerInItsTriggerHoldsNumpadSixAndSeven()
    {
        World.Reset();
        PlayerController player = World.Player(out _);
        var trigger = new GameObject("RatTrigger");
        trigger.transform.position = new Vector3(0f, 1f, 10f);
        var box = trigger.AddComponent<BoxCollider>();
        box.isTrigger = true;
        // The 4×4×4 trigger at (0, 1, 10) spans z 8 to 12. Holding both numpad keys outside it
        // leaves the rat hidden.
        box.size = new Vector3(4f, 4f, 4f);
        var rat = new GameObject("Rat");
        rat.SetActive(false);
        World.Set(trigger.AddComponent<RatHeinsenberg>(), "Rat", rat);

        StandIn.Hold("<Keyboard>/numpad6");
        StandIn.Hold("<Keyboard>/numpad7");
        StandIn.Run(0.2f);
        Assert.False(rat.activeSelf);

        // Entering the trigger while both keys are still held shows the rat.
        player.transform.position = new Vector3(0f, 1f, 10f);
        StandIn.Run(0.2f);
        Assert.True(rat.activeSelf);
        Assert.Empty(StandIn.Exceptions);
    }

    // ---- Mise en place, comme une scene les tient ----

    static MonsterWander Monster(Vector3 position)
    {
        // The zone box spans x -5 to 5, y -1 to 3 and z 15 to 25. The monster stays inactive until
        // its zone and animator are set.
        var zone = new GameObject("WanderZone").AddComponent<BoxCollider>();
        zone.isTrigger = true;
        zone.size = new Vector3(10f, 4f, 10f);
        zone.transform.position = new Vector3(0f, 1f, 20f);
        var go = new GameObject("Monster");
        go.SetActive(false);
        go.transform.position = position;
        var monster = go.AddComponent<MonsterWander>();
        monster.wanderZone = zone;
        monster.animator = go.AddComponent<Animator>();
        go.SetActive(true);
        return monster;
    }

    /// <summary>Un rebord de 2 m de haut (x -5..5, z 17..23) sur le sol de l'exemple.</summary>
    static void Ledge()
    {
        var ledge = new GameObject("Ledge").AddComponent<BoxCollider>();
        ledge.size = new Vector3(10f, 2f, 6f);
        ledge.transform.position = new Vector3(0f, 1f, 20f);
    }

    /// <summary>Le prefab d'un cadavre infecte, tel que le Spawner l'instancie.</summary>
    static GameObject CadaverPrefab()
    {
        // The capsule is taken from the object StandIn.Prefab returns, then centred 1 unit up.
        GameObject prefab = StandIn.Prefab("Cadaver");
        prefab.tag = "Enemy";
        var cadaver = prefab.AddComponent<InfectedCadaverController>();
        var capsule = prefab.GetComponent<CapsuleCollider>();
        capsule.center = new Vector3(0f, 1f, 0f);
        var data = ScriptableObject.CreateInstance<InfectedCadaverData>();
        // A 5 m detection distance is set on a fresh data asset that only this prefab uses.
        data.detectionDistance = 5f;
        World.Set(cadaver, "enemyData", data);
        World.Set(cadaver, "mainCollider", capsule);
        World.Set(cadaver, "audioSource", prefab.AddComponent<AudioSource>());
        return prefab;
    }

    /// <summary>L'alarme, le Spawner (inactif, en waveManager) avec ses vagues et l'echelle avec sa camera.</summary>
    static (StartWave, Spawner, MoveLadder) WaveScene(GameObject prefab, int[] counts)
    {
        var alarmObject = new GameObject("Alarm");
        alarmObject.AddComponent<AudioSource>().clip = AudioClip.Create("Alarm", 44100 * 10, 1, 44100, false);
        var alarm = alarmObject.AddComponent<StartWave>();
        alarm.impulseSource = alarmObject.AddComponent<CinemachineImpulseSource>();
        alarm.emergencyLight = new GameObject("Emergency").AddComponent<Light>();
        alarm.musiqueMenu = new GameObject("MenuMusic");
        alarm.musiqueWave = new GameObject("WaveMusic");
        alarm.musiqueWave.SetActive(false);

        var spawnerObject = new GameObject("Spawner");
        spawnerObject.SetActive(false);
        var spawner = spawnerObject.AddComponent<Spawner>();
        // Wave and Ennemy are non-public types nested in Spawner, so they are fetched by
        // reflection and built with Activator.
        Type waveType = typeof(Spawner).GetNestedType("Wave", BindingFlags.NonPublic);
        Type entryType = typeof(Spawner).GetNestedType("Ennemy", BindingFlags.NonPublic);
        Array waves = Array.CreateInstance(waveType, counts.Length);
        for (int i = 0; i < counts.Length; i++)
        {
            Array entries = Array.CreateInstance(entryType, 1);
            object entry = Activator.CreateInstance(entryType);
            entryType.GetField("ennemyPrefab").SetValue(entry, prefab);
            entryType.GetField("count").SetValue(entry, counts[i]);
            entries.SetValue(entry, 0);
            // Each wave gets its one entry plus the two float arguments 1 and 2 of the Wave
            // constructor.
            object wave = Activator.CreateInstance(waveType, entries, 1f, 2f);
            waves.SetValue(wave, i);
        }
        // Array.CreateInstance gives the array Wave's element type, so it can be assigned to the
        // waves field.
        World.Set(spawner, "waves", waves);
        Transform point = Program.Child("SpawnPoint", spawnerObject.transform);
        point.position = new Vector3(0f, 0f, 30f);
        World.Set(spawner, "spawnPoints", new[] { point });
        // Four zone objects fill the Spawner's Zone1 to Zone4 fields.
        foreach (string zone in new[] { "Zone1", "Zone2", "Zone3", "Zone4" })
            World.Set(spawner, zone, new GameObject(zone));
        // The alarm holds the inactive spawner as waveManager. The suit test expects the spawner
        // to stay inactive until the alarm has run.
        alarm.waveManager = spawnerObject;

        new GameObject("PlayerUI").AddComponent<PlayerUI>();
        var ladderObject = new GameObject("Ladder");
        var ladder = ladderObject.AddComponent<MoveLadder>();
        // The ladder gets a Cinemachine camera and a RawImage in its cam and playerUI fields.
        World.Set(ladder, "cam", new GameObject("LadderCam").AddComponent<CinemachineCamera>());
        World.Set(ladder, "playerUI", new GameObject("PlayerUIImage").AddComponent<UnityEngine.UI.RawImage>());
        return (alarm, spawner, ladder);
    }

}
