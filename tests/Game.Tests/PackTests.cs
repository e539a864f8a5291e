/*
 * Tests for the pack enemy AI: its moves between Patrol, Chase, Attack, Flee, Investigate,
 * Encirclement and None, and the shared PackCoordinator. The coordinator tracks which packs target
 * the player, spaces their attacks, orders the encirclement rushes and gates the QTE grab. Each
 * test resets the world, builds a player with World.Player and packs with Pack and Data, then
 * advances time with StandIn.Step or StandIn.Run. It then checks states, agent speeds, distances,
 * health and the coordinator's answers. Step loops count seconds times 60. The helpers at the end
 * wait for the grab and the prompt and answer the prompt with a Move input.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Ennemis;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

// Issue 6 (enemies): the packs hunt together, encircle the player and grab them into the QTE.
public class PackTests
{
    [Fact]
    public void PacksChaseTogetherAndTheCoordinatorSpacesTheirHits()
    {
        World.Reset();
        PlayerController player = World.Player(out Gun gun);
        // With an empty magazine the player counts as unarmed; in the flee test an armed player
        // drives a lone pack away.
        gun.ammoMagazineCurrent = 0;
        PackAIData data = Data();
        // Raised to 3, so two packs stay in Chase and Attack rather than encircling.
        data.minPackSizeForEncirclement = 3;
        // The seer stands 10 m in front of the player. The ally stands 20 m out and 3 m aside; it
        // is out of sight per the comment below and joins only through the alert.
        PackAIController seer = Pack(new Vector3(0f, 0f, 10f), data);
        PackAIController ally = Pack(new Vector3(3f, 0f, 20f), data);
        StandIn.Step();
        Assert.Equal(PackStateType.Patrol, seer.GetCurrentStateType());

        // Le premier voit le joueur a la premiere verification (1 s) et alerte le second, hors de vue
        StandIn.Run(1.1f);
        Assert.Equal(PackStateType.Chase, seer.GetCurrentStateType());
        Assert.Equal(PackStateType.Chase, ally.GetCurrentStateType());
        Assert.Equal(data.chaseSpeed, seer.GetComponent<NavMeshAgent>().speed);
        // Both packs are registered with the coordinator as targeting the player.
        Assert.Equal(2, PackCoordinator.Instance.GetPackCountTargeting(player.transform));

        // A portee, ils attaquent ; le coordinateur espace les coups (interval 2 / 2 attaquants = 1 s)
        PlayerHealth health = player.GetComponent<PlayerHealth>();
        // The time of every health drop is recorded; the gaps between drops show the coordinator's
        // spacing.
        var hits = new List<float>();
        float last = health.currentHealth;
        for (int i = 0; i < 6 * 60; i++)
        {
            StandIn.Step();
            if (health.currentHealth < last) hits.Add(Time.time);
            last = health.currentHealth;
        }
        Assert.Equal(PackStateType.Attack, seer.GetCurrentStateType());
        Assert.True(hits.Count >= 4, $"{hits.Count} hits");
        // Each gap must be at least 0.99 s: a 2 s interval shared by two attackers gives one hit
        // per second, less a little for step rounding.
        Assert.All(hits.Zip(hits.Skip(1), (a, b) => b - a), gap => Assert.True(gap >= 0.99f, $"gap {gap}"));
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void LonePackFleesAnArmedPlayerAndChasesAgainOnceTheMagazineIsEmpty()
    {
        World.Reset();
        PlayerController player = World.Player(out Gun gun);
        PackAIController pack = Pack(new Vector3(0f, 0f, 10f), Data());
        // 1.4 s covers the first sight check at 1 s.
        StandIn.Run(1.4f);
        Assert.Equal(PackStateType.Flee, pack.GetCurrentStateType());
        // Fleeing runs the agent at speed 6.
        Assert.Equal(6f, pack.GetComponent<NavMeshAgent>().speed);
        StandIn.Run(1f);
        // One second later the pack, which started 10 m away, must be more than 13 m off.
        Assert.True(Vector3.Distance(pack.transform.position, player.transform.position) > 13f, $"{Vector3.Distance(pack.transform.position, player.transform.position)}");

        // Emptying the magazine turns the flight back into a chase on the very next step.
        gun.ammoMagazineCurrent = 0;
        StandIn.Step();
        Assert.Equal(PackStateType.Chase, pack.GetCurrentStateType());
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void CoordinatorWithASpawnerForbidsFleeingSoTheChaseGoesOn()
    {
        World.Reset();
        World.Player(out _);
        var spawner = new GameObject("Spawner");
        spawner.SetActive(false);
        // Reflection builds an empty array of the Spawner's private nested Wave type and sets it
        // before activation, so the spawner starts with no waves. The coordinator is expected to
        // forbid fleeing as long as a spawner exists.
        World.Set(spawner.AddComponent<Spawner>(), "waves", System.Array.CreateInstance(typeof(Spawner).GetNestedType("Wave", BindingFlags.NonPublic), 0));
        spawner.SetActive(true);
        PackAIController pack = Pack(new Vector3(0f, 0f, 10f), Data());
        StandIn.Run(2f);
        Assert.False(PackCoordinator.Instance.canFlee);
        Assert.Contains(pack.GetCurrentStateType(), new[] { PackStateType.Chase, PackStateType.Attack });
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void PackInvestigatesASoundLooksAroundThenPatrols()
    {
        World.Reset();
        World.Player(out _);
        PackAIController pack = Pack(new Vector3(0f, 0f, 40f), Data());
        // A 3D sound 8 m from the pack, with the pack 40 m from the player: it can be heard while
        // the player stays far away. The clip runs 10 s at 44100 Hz, so it keeps playing through
        // the test.
        var noise = new GameObject("Noise").AddComponent<AudioSource>();
        noise.transform.position = new Vector3(8f, 0f, 40f);
        noise.spatialBlend = 1f;
        noise.clip = AudioClip.Create("Bang", 44100 * 10, 1, 44100, false);
        noise.Play();
        StandIn.Run(1.1f);
        Assert.Equal(PackStateType.Investigate, pack.GetCurrentStateType());
        // Investigating runs the agent at speed 3.
        Assert.Equal(3f, pack.GetComponent<NavMeshAgent>().speed);

        // After 3 s the pack must be within 2 m of the sound and still investigating. It returns
        // to Patrol 1.5 s later.
        StandIn.Run(3f);
        Assert.InRange(Vector3.Distance(pack.transform.position, noise.transform.position), 0f, 2f);
        Assert.Equal(PackStateType.Investigate, pack.GetCurrentStateType());
        StandIn.Run(1.5f);
        Assert.Equal(PackStateType.Patrol, pack.GetCurrentStateType());
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void PlayerSeenDuringTheInvestigationStartsTheChase()
    {
        World.Reset();
        PlayerController player = World.Player(out Gun gun);
        gun.ammoMagazineCurrent = 0;
        // The pack stands at 26 m and the sound at 12 m, between it and the player, so walking
        // toward the sound brings the player into view.
        PackAIController pack = Pack(new Vector3(0f, 0f, 26f), Data());
        var noise = new GameObject("Noise").AddComponent<AudioSource>();
        noise.transform.position = new Vector3(0f, 0f, 12f);
        noise.spatialBlend = 1f;
        noise.clip = AudioClip.Create("Bang", 44100 * 10, 1, 44100, false);
        noise.Play();
        StandIn.Run(1.1f);
        Assert.Equal(PackStateType.Investigate, pack.GetCurrentStateType());
        StandIn.Run(3f);
        Assert.Equal(PackStateType.Chase, pack.GetCurrentStateType());
        // The chase keeps the player as the last known target.
        Assert.Same(player.transform, pack.GetLastKnownPlayer());
    }

    [Fact]
    public void EnoughPacksEncircleThePlayerAndTakeTurnsRushing()
    {
        World.Reset();
        PackAIController[] packs = Encircling(out PlayerController player, out PackAIData data);

        // Ils prennent place sur le cercle autour du joueur, puis foncent chacun son tour et reviennent
        PlayerHealth health = player.GetComponent<PlayerHealth>();
        var rushers = new List<PackAIController>();
        int hits = 0;
        float last = health.currentHealth;
        // Over 8 s, each change of the current rusher is logged and each health drop counted.
        for (int i = 0; i < 8 * 60; i++)
        {
            StandIn.Step();
            PackAIController rusher = PackCoordinator.Instance.GetCurrentRusher(player.transform);
            if (rusher != null && (rushers.Count == 0 || rushers[rushers.Count - 1] != rusher)) rushers.Add(rusher);
            if (health.currentHealth < last) hits++;
            last = health.currentHealth;
        }
        // Every one of the three packs must have rushed at least once.
        Assert.Equal(3, rushers.Distinct().Count());
        Assert.True(hits >= 4, $"{hits} hits");
        Assert.All(packs, p => Assert.Equal(PackStateType.Encirclement, p.GetCurrentStateType()));
        // Distances are measured on the ground plane, so height plays no part; each pack keeps 1.5
        // to 7 m from the player.
        Assert.All(packs, p => Assert.InRange(Vector3.Distance(Flat(p.transform.position), Flat(player.transform.position)), 1.5f, 7f));

        // Trop peu de packs dans le cercle : retour a la chasse
        packs[0].KillAI();
        packs[1].KillAI();
        StandIn.Run(0.2f);
        Assert.NotEqual(PackStateType.Encirclement, packs[2].GetCurrentStateType());
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void RushGrabsThePlayerIntoTheQteAndDodgesEndIt()
    {
        World.Reset();
        PlayerController player = World.Player(out Gun gun);
        QtePlayer(player);
        gun.ammoMagazineCurrent = 0;
        PackAIData data = Data();
        // chanceQTE is 1 here, and int.MaxValue in Encircling, where no grab is wanted.
        data.chanceQTE = 1;
        var packs = new[] { Pack(new Vector3(-6f, 0f, 6f), data), Pack(new Vector3(6f, 0f, 6f), data) };
        float standingY = player.transform.position.y;
        PackAIController grabber = RunUntilGrab(player, packs);

        // Trois esquives du bon cote (la touche affichee) ; entre-temps le joueur est couche, l'arme rangee, le pack plaque sur lui
        for (int dodge = 0; dodge < 3; dodge++)
        {
            // Each prompt is answered on the shown side. The prompt object must be destroyed
            // afterwards, which the Unity null check shows.
            qtemanager prompt = WaitForPrompt(player);
            Dodge(true);
            Assert.False(prompt);
            // At the second prompt the grab pose is checked: player lowered by more than 0.5 m,
            // gun hidden, pack within 1.5 m with its agent off.
            if (dodge == 1)
            {
                Assert.True(player.IsInQTE());
                Assert.False(gun.gameObject.activeSelf);
                Assert.True(player.transform.position.y < standingY - 0.5f);
                Assert.True(Vector3.Distance(grabber.transform.position, player.transform.position) < 1.5f);
                Assert.False(grabber.GetComponent<NavMeshAgent>().enabled);
            }
        }
        // Correct dodges cost no health.
        Assert.Equal(100f, player.GetComponent<PlayerHealth>().currentHealth);

        // Fin du QTE : le joueur se releve avec son arme, le pack repart, le coordinateur bloque un nouveau QTE
        StandIn.Run(1f);
        Assert.False(player.IsInQTE());
        Assert.False(PackCoordinator.Instance.CanEnterQTE(player.transform));
        StandIn.Run(1f);
        Assert.Equal(standingY, player.transform.position.y, 1);
        Assert.True(gun.gameObject.activeSelf);
        Assert.True(grabber.GetComponent<NavMeshAgent>().enabled);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void MissedOrWrongDodgesCostQteDamage()
    {
        World.Reset();
        PlayerController player = World.Player(out Gun gun);
        QtePlayer(player);
        gun.ammoMagazineCurrent = 0;
        PackAIData data = Data();
        data.chanceQTE = 1;
        // Without looping, the QTE ends after QTEattackNumber prompts, here 2.
        data.QTEloop = false;
        data.QTEattackNumber = 2;
        PlayerHealth health = player.GetComponent<PlayerHealth>();
        RunUntilGrab(player, new[] { Pack(new Vector3(-6f, 0f, 6f), data), Pack(new Vector3(6f, 0f, 6f), data) });

        // Mauvais cote
        WaitForPrompt(player);
        Dodge(false);
        // A dodge to the wrong side costs 10: from 100 to 90.
        Assert.Equal(90f, health.currentHealth);

        // Aucune reaction : le temps ecoule compte comme un echec
        WaitForPrompt(player);
        // 0.7 s without input counts as a miss: from 90 to 80.
        StandIn.Run(0.7f);
        Assert.Equal(80f, health.currentHealth);

        // QTEattackNumber reactions sans boucle, puis la fin
        StandIn.Run(2f);
        Assert.False(player.IsInQTE());
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void TabEndsTheQteAndThePlayerStandsUp()
    {
        World.Reset();
        PlayerController player = World.Player(out Gun gun);
        QtePlayer(player);
        gun.ammoMagazineCurrent = 0;
        PackAIData data = Data();
        data.chanceQTE = 1;
        float standingY = player.transform.position.y;
        RunUntilGrab(player, new[] { Pack(new Vector3(-6f, 0f, 6f), data), Pack(new Vector3(6f, 0f, 6f), data) });
        WaitForPrompt(player);
        // Tab ends the QTE. After 1.5 s the player stands at the start height with pitch 0 and the
        // gun shown.
        StandIn.Press("<Keyboard>/tab");
        StandIn.Run(1.5f);
        Assert.False(player.IsInQTE());
        Assert.Equal(standingY, player.transform.position.y, 1);
        Assert.Equal(0f, player.transform.eulerAngles.x, 1);
        Assert.True(gun.gameObject.activeSelf);
    }

    [Fact]
    public void RushQueueHandsTheTurnOnInOrderAndDropsAPackThatLeaves()
    {
        World.Reset();
        PlayerController player = World.Player(out _);
        PackAIData data = Data();
        // At 40 m none of the packs sees the player, so only the direct calls below move the
        // queue.
        PackAIController a = Pack(new Vector3(0f, 0f, 40f), data), b = Pack(new Vector3(2f, 0f, 40f), data), c = Pack(new Vector3(4f, 0f, 40f), data);
        StandIn.Step();
        PackCoordinator coordinator = PackCoordinator.Instance;
        Transform target = player.transform;

        // The first request takes the turn and b and c are queued. A repeat request from a while
        // it holds the turn is still granted, and c is second in line.
        Assert.True(coordinator.RequestRushAttack(a, target));
        Assert.False(coordinator.RequestRushAttack(b, target));
        Assert.False(coordinator.RequestRushAttack(c, target));
        Assert.True(coordinator.RequestRushAttack(a, target));
        Assert.Equal(2, coordinator.GetRushQueuePosition(c, target));

        // b completing out of turn leaves a as rusher. Unregistering b drops it from the queue, so
        // after a the turn goes to c, and after c the queue is empty. b then gets the turn at
        // once.
        coordinator.NotifyRushComplete(b, target);
        Assert.True(coordinator.IsCurrentRusher(a, target));
        coordinator.UnregisterPack(b);
        coordinator.NotifyRushComplete(a, target);
        Assert.Same(c, coordinator.GetCurrentRusher(target));
        coordinator.NotifyRushComplete(c, target);
        Assert.Null(coordinator.GetCurrentRusher(target));
        Assert.True(coordinator.RequestRushAttack(b, target));
    }

    [Fact]
    public void EncirclementPlacesSpreadEvenlyAndTurnWithTime()
    {
        World.Reset();
        PlayerController player = World.Player(out _);
        PackAIData data = Data();
        var packs = new[] { Pack(new Vector3(0f, 0f, 40f), data), Pack(new Vector3(2f, 0f, 40f), data), Pack(new Vector3(4f, 0f, 40f), data), Pack(new Vector3(6f, 0f, 40f), data) };
        StandIn.Step();
        // All four are registered as targeting the player, so they share one circle.
        foreach (var p in packs) PackCoordinator.Instance.NotifyTargetingPlayer(p, player.transform);

        Vector3 center = player.transform.position;
        // The offset from the player of pack i's slot on a circle of radius 5 at the given time.
        Vector3 Place(int i, float time) => PackCoordinator.Instance.GetEncirclementPosition(packs[i], player.transform, 5f, time) - center;
        // At time 0 slot 0 is straight ahead and four packs sit 90° apart at radius 5. After 2 s
        // slot 0 has turned 60°, that is 30° per second.
        Assert.Equal(0f, Vector3.Angle(Vector3.forward, Place(0, 0f)), 1);
        Assert.Equal(90f, Vector3.Angle(Place(0, 0f), Place(1, 0f)), 1);
        Assert.Equal(180f, Vector3.Angle(Place(0, 0f), Place(2, 0f)), 1);
        Assert.Equal(5f, Place(3, 0f).magnitude, 3);
        Assert.Equal(60f, Vector3.Angle(Place(0, 0f), Place(0, 2f)), 1);

        // Un pack hors du cercle des autres (au-dela de packDetectionRadius) forme son propre cercle
        packs[3].transform.position = new Vector3(60f, 0f, 40f);
        Assert.Equal(0f, Vector3.Angle(Vector3.forward, Place(3, 0f)), 1);
    }

    [Fact]
    public void AttackSpacingRefusesTooManyAttackersAndTooCloseStarts()
    {
        World.Reset();
        PlayerController player = World.Player(out _);
        PackAIController a = Pack(new Vector3(0f, 0f, 40f), Data());
        StandIn.Run(0.5f);
        PackCoordinator coordinator = PackCoordinator.Instance;
        Transform target = player.transform;

        // CanAttack takes the maximum number of attackers and the interval, 2 and 2 s here. A
        // second start within 1 s is refused and allowed after 1.1 s. With two attacks started the
        // limit is reached.
        Assert.True(coordinator.CanAttack(a, target, 2, 2f));
        coordinator.NotifyAttackStart(a, target);
        Assert.False(coordinator.CanAttack(a, target, 2, 2f));
        StandIn.Run(1.1f);
        Assert.True(coordinator.CanAttack(a, target, 2, 2f));
        coordinator.NotifyAttackStart(a, target);
        StandIn.Run(1.1f);
        Assert.False(coordinator.CanAttack(a, target, 2, 2f));
        // A third end beyond the two starts still leaves attacking allowed. A maximum of 0 refuses
        // every attack.
        coordinator.NotifyAttackEnd(a, target);
        coordinator.NotifyAttackEnd(a, target);
        coordinator.NotifyAttackEnd(a, target);
        Assert.True(coordinator.CanAttack(a, target, 2, 2f));
        Assert.False(coordinator.CanAttack(a, target, 0, 2f));
    }

    [Fact]
    public void DeadPackLeavesTheCoordinatorAndNoLongerAnswersAlerts()
    {
        World.Reset();
        PlayerController player = World.Player(out _);
        PackAIController dead = Pack(new Vector3(0f, 0f, 40f), Data());
        PackAIController alive = Pack(new Vector3(3f, 0f, 40f), Data());
        StandIn.Step();
        PackCoordinator.Instance.NotifyTargetingPlayer(dead, player.transform);

        // 200 damage kills the pack. Its state becomes None, and it is dropped from the
        // coordinator and from the packs targeting the player. A later ally alert leaves it in
        // None.
        dead.TakeDamage(200f);
        Assert.Equal(PackStateType.None, dead.GetCurrentStateType());
        Assert.DoesNotContain(dead, PackCoordinator.Instance.GetAllPacks());
        Assert.Empty(PackCoordinator.Instance.GetPackMembersTargeting(player.transform, dead.transform.position, 10f));
        dead.OnAlertedByAlly(player.transform);
        Assert.Equal(PackStateType.None, dead.GetCurrentStateType());
        Assert.Single(PackCoordinator.Instance.GetAllPacks());
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void FleeingPackThatReachesItsAllyEncirclesThePlayerWithIt()
    {
        World.Reset();
        World.Player(out _);
        PackAIData data = Data();
        // The fleeing pack is 10 m from the player; its ally is 40 m away and out of sight.
        PackAIController fleeing = Pack(new Vector3(0f, 0f, 10f), data);
        PackAIController ally = Pack(new Vector3(0f, 0f, 40f), data);
        StandIn.Run(1.4f);
        Assert.Equal(PackStateType.Flee, fleeing.GetCurrentStateType());

        // Pres de son allie hors de vue, il l'appelle : les deux encerclent le joueur arme
        StandIn.Run(4f);
        // After 4 more seconds both packs encircle the armed player.
        Assert.Equal(PackStateType.Encirclement, fleeing.GetCurrentStateType());
        Assert.Equal(PackStateType.Encirclement, ally.GetCurrentStateType());
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void PacksThatLoseSightOfThePlayerGiveUpAsAChaseDoes()
    {
        World.Reset();
        PackAIController[] packs = Encircling(out PlayerController player, out PackAIData data);

        // Le joueur s'eloigne hors de vue : au bout du temps d'abandon de la chasse, ils patrouillent sans l'avoir touche
        player.transform.position = new Vector3(40f, 1f, -40f);
        PlayerHealth health = player.GetComponent<PlayerHealth>();
        float before = health.currentHealth;
        StandIn.Run(data.losePlayerTime * 3f + 0.5f);
        Assert.All(packs, p => Assert.Equal(PackStateType.Patrol, p.GetCurrentStateType()));
        Assert.Equal(0, PackCoordinator.Instance.GetPackCountTargeting(player.transform));
        StandIn.Run(8f);
        Assert.Equal(before, health.currentHealth);
        Assert.Empty(StandIn.Exceptions);
    }

    // ---- Mise en place, comme une scene les tient ----

    static PackAIData Data()
    {
        // A fixed seed makes the random rolls repeat from run to run.
        Random.InitState(6);
        var data = ScriptableObject.CreateInstance<PackAIData>();
        // A 360° detection angle makes facing irrelevant to sight.
        data.detectionAngle = 360f;
        // The QTE prompt prefab: a Canvas, the Text child whose Q or D label Dodge reads, and a
        // Circle image.
        GameObject ui = StandIn.Prefab("QTE UI");
        ui.AddComponent<Canvas>();
        Program.Child("Text", ui.transform).gameObject.AddComponent<TMPro.TextMeshProUGUI>();
        Program.Child("Circle", ui.transform).gameObject.AddComponent<UnityEngine.UI.RawImage>();
        data.QTEui = ui;
        return data;
    }

    /// <summary>Un pack pose sur le sol (pivot aux pieds), ses champs serialises remplis comme dans le prefab.</summary>
    static PackAIController Pack(Vector3 position, PackAIData data)
    {
        // Tagged Enemy and kept inactive until its fields are set, so the controller starts fully
        // wired.
        var go = new GameObject("Pack") { tag = "Enemy" };
        go.SetActive(false);
        go.transform.position = position;
        var pack = go.AddComponent<PackAIController>();
        // The capsule arrives with PackAIController rather than being added here. A center of 1
        // and a height of 2 put its bottom at the pivot, on the ground.
        var capsule = go.GetComponent<CapsuleCollider>();
        capsule.center = new Vector3(0f, 1f, 0f);
        capsule.height = 2f;
        capsule.radius = 0.4f;
        World.Set(pack, "packData", data);
        World.Set(pack, "mainCollider", capsule);
        World.Set(pack, "audioSource", go.AddComponent<AudioSource>());
        Transform head = Program.Child("Head", go.transform);
        // The head sits 1.6 m above the feet.
        head.localPosition = new Vector3(0f, 1.6f, 0f);
        World.Set(pack, "head", head);
        go.SetActive(true);
        return pack;
    }

    /// <summary>Ce que le joueur de la scene porte en plus pour le QTE : le SwimmingController et son Animator.</summary>
    static void QtePlayer(PlayerController player)
    {
        var swimming = player.gameObject.AddComponent<SwimmingController>();
        // The Animator is attached to the same player object and wired into the
        // SwimmingController's anim field.
        World.Set(swimming, "anim", player.gameObject.AddComponent<Animator>());
    }

    static PackAIController RunUntilGrab(PlayerController player, PackAIController[] packs)
    {
        // Steps for up to 20 s until the player is grabbed; the nearest pack is taken as the
        // grabber.
        for (int i = 0; i < 20 * 60 && !player.IsInQTE(); i++) StandIn.Step();
        Assert.True(player.IsInQTE());
        return packs.OrderBy(p => Vector3.Distance(p.transform.position, player.transform.position)).First();
    }

    static qtemanager WaitForPrompt(PlayerController player)
    {
        // Waits up to 3 s for a qtemanager component to appear on the player.
        for (int i = 0; i < 3 * 60 && player.GetComponent<qtemanager>() == null; i++) StandIn.Step();
        qtemanager prompt = player.GetComponent<qtemanager>();
        Assert.NotNull(prompt);
        return prompt;
    }

    /// <summary>Attend la fin de l'attente du prompt puis pousse Move du cote affiche (ou de l'autre).</summary>
    static void Dodge(bool rightSide)
    {
        // Single requires exactly one TMP text in the scene: the prompt's label. On the right
        // side, Q gives x = -1 and D gives x = +1; the wrong side flips the sign.
        string side = Object.FindObjectsByType<TMPro.TextMeshProUGUI>(FindObjectsSortMode.None).Single().text;
        Assert.Contains(side, new[] { "Q", "D" });
        StandIn.Run(0.2f);
        StandIn.Press("Player/Move", new Vector2((side == "Q") == rightSide ? -1f : 1f, 0f));
        StandIn.Run(0.1f);
    }

    // Three packs around an unarmed player, without QTE, encircling him.
    static PackAIController[] Encircling(out PlayerController player, out PackAIData data)
    {
        player = World.Player(out Gun gun);
        gun.ammoMagazineCurrent = 0;
        data = Data();
        // A chanceQTE of int.MaxValue keeps the packs from grabbing during these tests.
        data.chanceQTE = int.MaxValue;
        // Three packs about 11 m from the player on three sides must all be encircling after 1.6
        // s.
        var packs = new[] { Pack(new Vector3(-8f, 0f, 8f), data), Pack(new Vector3(8f, 0f, 8f), data), Pack(new Vector3(0f, 0f, -10f), data) };
        StandIn.Run(1.6f);
        Assert.All(packs, p => Assert.Equal(PackStateType.Encirclement, p.GetCurrentStateType()));
        return packs;
    }

    /// <summary>
    /// Drops the height, so distances compare positions on the ground.
    /// </summary>
    static Vector3 Flat(Vector3 v) => new Vector3(v.x, 0f, v.z);

}
