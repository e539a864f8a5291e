/*
 * Exercises the infected cadaver through the StandIn loop: its patrol, chase, attack and
 * investigate states, its jumps across off-mesh links, stun, death and dismemberment. Cadaver
 * builds the enemy inactive and fills its serialized fields with World.Set. Data fixes the random
 * seed and turns head turning off, so runs repeat. State reads the current state from the private
 * stateManager. Tests advance time or step by hand, then check the state type, the agent's speed,
 * health values and positions, and that no exceptions were logged.
 */
using System.Linq;
using Ennemis;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

// Issue 6 (enemies): the infected cadaver hunts, an enemy is hurt and dies, NavMesh links.
public class CadaverTests
{
    /// <summary>
    /// Out of sight, the cadaver patrols at speed 2 within 0.5 to 15 m of its spawn. Placed 12 m
    /// from the player and turned toward him, it switches to chasing at speed 5. Once in reach it
    /// attacks, taking 10 health per hit and raising a damage indicator that points at the player.
    /// </summary>
    [Fact]
    public void CadaverPatrolsThenChasesAndHitsThePlayerWithAnIndicator()
    {
        World.Reset();
        PlayerController player = World.Player(out _);
        var indicators = Indicators();
        InfectedCadaverController cadaver = Cadaver(new Vector3(0f, 0f, 30f), Quaternion.identity);
        NavMeshAgent agent = cadaver.GetComponent<NavMeshAgent>();
        PlayerHealth health = player.GetComponent<PlayerHealth>();

        // Patrouille autour du point d'apparition, le joueur hors de vue
        StandIn.Run(1f);
        Assert.IsType<PatrolState>(State(cadaver));
        Assert.True(agent.hasPath);
        Assert.Equal(2f, agent.speed);
        StandIn.Run(3f);
        Assert.InRange(Vector3.Distance(cadaver.transform.position, new Vector3(0f, 0f, 30f)), 0.5f, 15f);

        // Tourne vers le joueur a 12 m : le voit et le chasse a la vitesse de chasse
        cadaver.transform.position = new Vector3(0f, 0f, 12f);
        // A yaw of 180° turns the cadaver's forward toward -z, where the player stands.
        cadaver.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
        StandIn.Step();
        Assert.IsType<ChaseState>(State(cadaver));
        Assert.Equal(5f, agent.speed);

        // A portee, il frappe PlayerHealth a son rythme et un indicateur de degats apparait
        StandIn.Run(2.3f);
        Assert.IsType<AttackState>(State(cadaver));
        Assert.Equal(90f, health.currentHealth);
        DamageIndicator indicator = indicators.GetComponentInChildren<DamageIndicator>();
        Assert.NotNull(indicator);
        Assert.Equal(player.transform, indicator.playerObject);
        StandIn.Run(1.6f);
        // A second hit lands within the next 1.6 s, taking health from 90 to 80.
        Assert.Equal(80f, health.currentHealth);
        Assert.Empty(StandIn.Exceptions);
    }

    /// <summary>
    /// A played clip 8 m away switches the cadaver to investigating at speed 3. After 2.5 s it is
    /// within 2 m of the sound and still investigating, and by 5.1 s it has gone back to patrol.
    /// </summary>
    [Fact]
    public void LoudSoundSendsTheCadaverToInvestigateThenBackToPatrol()
    {
        World.Reset();
        World.Player(out _);
        InfectedCadaverController cadaver = Cadaver(new Vector3(0f, 0f, 30f), Quaternion.identity);
        StandIn.Step();

        var noise = new GameObject("Noise").AddComponent<AudioSource>();
        noise.transform.position = new Vector3(8f, 0f, 30f);
        noise.clip = AudioClip.Create("Bang", 44100, 1, 44100, false);
        noise.Play();
        StandIn.Step();
        Assert.IsType<InvestigateState>(State(cadaver));
        Assert.Equal(3f, cadaver.GetComponent<NavMeshAgent>().speed);

        StandIn.Run(2.5f);
        Assert.InRange(Vector3.Distance(cadaver.transform.position, noise.transform.position), 0f, 2f);
        Assert.IsType<InvestigateState>(State(cadaver));
        StandIn.Run(2.6f);
        Assert.IsType<PatrolState>(State(cadaver));
        Assert.Empty(StandIn.Exceptions);
    }

    /// <summary>
    /// The ledge box spans y 0 to 2 and z 17 to 23. Its top is reachable only through the link from
    /// the ground at z 15 to (0, 2, 18.5), and the player waits on that top.
    /// </summary>
    [Fact]
    public void CadaverJumpsAcrossAnOffMeshLinkToReachThePlayerOnALedge()
    {
        World.Reset();
        PlayerController player = World.Player(out _);
        Indicators();
        var ledge = new GameObject("Ledge").AddComponent<BoxCollider>();
        ledge.size = new Vector3(10f, 2f, 6f);
        ledge.transform.position = new Vector3(0f, 1f, 20f);
        StandIn.BakeNavMesh();
        Link(new Vector3(0f, 0f, 15f), new Vector3(0f, 2f, 18.5f));
        player.transform.position = new Vector3(0f, 3f, 20f);
        StandIn.Run(0.2f);
        // Spawned only after the mesh is baked and the link exists, so its first path can use the
        // link.
        InfectedCadaverController cadaver = Cadaver(new Vector3(0f, 0f, 8f), Quaternion.identity);

        float highest = 0f;
        for (int i = 0; i < 300; i++)
        {
            StandIn.Step();
            highest = Mathf.Max(highest, cadaver.transform.position.y);
        }
        // A peak above 3 is more than 1 m over the ledge top at 2, which shows the crossing was a
        // jump arc. The cadaver ends standing on the ledge and the player took damage.
        Assert.True(highest > 3f);
        Assert.InRange(cadaver.transform.position.y, 2f, 2.4f);
        Assert.InRange(cadaver.transform.position.z, 17f, 23f);
        Assert.True(player.GetComponent<PlayerHealth>().currentHealth < 100f);
        Assert.Empty(StandIn.Exceptions);
    }

    /// <summary>
    /// DirectAssaultMovement is driven by hand: its Update runs before each step, 240 times. The
    /// agent has no Rigidbody. It must finish its jump onto the ledge and reach about z 21, the
    /// destination.
    /// </summary>
    [Fact]
    public void EnemyWithoutARigidbodyWalksOnOnceItsJumpLands()
    {
        World.Reset();
        World.Player(out _);
        var ledge = new GameObject("Ledge").AddComponent<BoxCollider>();
        ledge.size = new Vector3(10f, 2f, 6f);
        ledge.transform.position = new Vector3(0f, 1f, 20f);
        StandIn.BakeNavMesh();
        Link(new Vector3(0f, 0f, 15f), new Vector3(0f, 2f, 18.5f));
        var agent = new GameObject("Enemy").AddComponent<NavMeshAgent>();
        agent.transform.position = new Vector3(0f, 0f, 12f);
        var movement = new DirectAssaultMovement(agent, agent.transform, Data());
        movement.SetDestination(new Vector3(0f, 2f, 21f));
        for (int i = 0; i < 4 * 60; i++)
        {
            movement.Update();
            StandIn.Step();
        }
        Assert.False(movement.IsJumping());
        Assert.InRange(agent.transform.position.z, 20.5f, 21.5f);
    }

    /// <summary>
    /// A 10 damage hit stuns the cadaver, dropping its speed to 1, and after 1 s the patrol speed
    /// of 2 returns. If the cadaver starts chasing during a second stun, the speed set by the chase
    /// (5) must outlive the stun and not be reset to the pre-stun value.
    /// </summary>
    [Fact]
    public void StunSlowsTheAgentAndItsStateSpeedHoldsAfterwards()
    {
        World.Reset();
        World.Player(out _);
        InfectedCadaverController cadaver = Cadaver(new Vector3(0f, 0f, 30f), Quaternion.identity);
        NavMeshAgent agent = cadaver.GetComponent<NavMeshAgent>();
        StandIn.Step();

        cadaver.TakeDamage(10f);
        Assert.True(cadaver.IsStunned());
        Assert.Equal(1f, agent.speed);
        Assert.Equal(90f, cadaver.GetCurrentHealth());
        StandIn.Run(1f);
        Assert.False(cadaver.IsStunned());
        Assert.Equal(2f, agent.speed);

        // Vu pendant le stun : la chasse fixe sa vitesse, qui reste la sienne apres le stun
        cadaver.TakeDamage(10f);
        cadaver.transform.position = new Vector3(0f, 0f, 10f);
        cadaver.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
        StandIn.Step();
        Assert.IsType<ChaseState>(State(cadaver));
        StandIn.Run(1f);
        Assert.False(cadaver.IsStunned());
        Assert.Equal(5f, agent.speed);
    }

    /// <summary>
    /// Two 60 damage hits: the first leaves the cadaver alive, the second kills it. Death must
    /// spawn one blood effect and drop XP orbs. It must also free the ragdoll bone, turn off the
    /// capsule and the agent, and leave the body still. A later hit must not drop more XP.
    /// </summary>
    [Fact]
    public void EnemyDiesWithBloodXpRagdollAndAnAgentAtRest()
    {
        World.Reset();
        World.Player(out _);
        var blood = new GameObject("BloodFX").AddComponent<BloodFXManager>();
        World.Set(blood, "deathBloodPrefab", StandIn.Prefab("DeathBlood"));
        var xpHolder = new GameObject("XP");
        xpHolder.SetActive(false);
        var xp = xpHolder.AddComponent<XPManager>();
        xp.xpPrefab = StandIn.Prefab("Orb");
        xpHolder.SetActive(true);
        InfectedCadaverController cadaver = Cadaver(new Vector3(0f, 0f, 30f), Quaternion.identity, withBone: true);
        Rigidbody bone = cadaver.GetComponentsInChildren<Rigidbody>().Last();
        // Before death the ragdoll bone must be kinematic, so the animated body drives it.
        Assert.True(bone.isKinematic);

        cadaver.TakeDamage(60f);
        Assert.True(cadaver.IsAlive());
        cadaver.TakeDamage(60f);
        Assert.False(cadaver.IsAlive());
        Assert.True(cadaver.IsAlreadyDead());
        Assert.False(cadaver.IsStunned());
        Assert.Single(Object.FindObjectsByType<Transform>(FindObjectsSortMode.None), t => t.name.StartsWith("DeathBlood"));
        // Passing true includes inactive children, and the holder itself is counted, hence the
        // minus one. The test reads 50 minus the orbs still held as the number dropped, expected
        // between 5 and 20.
        int orbs = xpHolder.GetComponentsInChildren<Transform>(true).Length - 1;
        Assert.InRange(50 - orbs, 5, 20);
        Assert.False(bone.isKinematic);
        Assert.False(cadaver.GetComponent<CapsuleCollider>().enabled);
        Assert.False(cadaver.GetComponent<NavMeshAgent>().enabled);

        // Les coups suivants ne le tuent pas une seconde fois
        cadaver.TakeDamage(50f);
        Assert.Equal(50 - orbs, 50 - (xpHolder.GetComponentsInChildren<Transform>(true).Length - 1));
        Vector3 at = cadaver.transform.position;
        StandIn.Run(0.5f);
        Assert.Equal(at, cadaver.transform.position);
        Assert.Empty(StandIn.Exceptions);
    }

    /// <summary>
    /// The cadaver stands 5 m ahead facing the player, with a Head part 1.7 m up. One shot takes
    /// health from 100 to 70, a loss of 30, and also stuns.
    /// </summary>
    [Fact]
    public void ShotInTheHeadDealsTripleDamage()
    {
        World.Reset();
        World.Player(out Gun gun);
        World.Set(gun, "shootableLayers", (LayerMask)(~0));
        InfectedCadaverController cadaver = Cadaver(new Vector3(0f, 0f, 5f), Quaternion.Euler(0f, 180f, 0f));
        Transform head = Program.Child("Head", cadaver.transform);
        head.localPosition = new Vector3(0f, 1.7f, 0f);
        head.gameObject.AddComponent<BoxCollider>();
        World.Set(head.gameObject.AddComponent<BodyPartHealth>(), "partType", BodyPartType.Head);

        StandIn.Press("Player/Attack");
        StandIn.Step();
        Assert.Equal(70f, cadaver.GetCurrentHealth());
        Assert.True(cadaver.IsStunned());
        Assert.Empty(StandIn.Exceptions);
    }

    /// <summary>
    /// The leg survives 30 damage and is cut off at 60. The cut hides the leg on the body by
    /// scaling it to zero, disables its collider and raises OnPartLost with LeftLeg. It also spawns
    /// a detached falling copy of the model, only once.
    /// </summary>
    [Fact]
    public void BodyPartAtZeroIsCutOffAsAFallingCopyAndTracked()
    {
        World.Reset();
        World.Player(out _);
        InfectedCadaverController cadaver = Cadaver(new Vector3(0f, 0f, 30f), Quaternion.identity);
        var tracker = cadaver.gameObject.AddComponent<DismembermentTracker>();
        BodyPartType lost = BodyPartType.Other;
        tracker.OnPartLost += part => lost = part;
        Transform model = Program.Child("Model", cadaver.transform);
        Transform hips = Program.Child("Hips", model);
        Transform torso = Program.Child("Torso", hips);
        World.Set(torso.gameObject.AddComponent<BodyPartHealth>(), "partType", BodyPartType.Torso);
        Transform leg = Program.Child("LeftLeg", torso);
        leg.gameObject.AddComponent<BoxCollider>();
        var part = leg.gameObject.AddComponent<BodyPartHealth>();
        World.Set(part, "partType", BodyPartType.LeftLeg);
        World.Set(part, "modelRoot", model);
        World.Set(part, "hips", hips);
        World.Set(part, "childrenToHide", new Transform[0]);

        part.TakeDamage(30f);
        Assert.False(part.IsDismembered());
        part.TakeDamage(30f);
        Assert.True(part.IsDismembered());
        Assert.Equal(Vector3.zero, leg.localScale);
        Assert.False(leg.GetComponent<BoxCollider>().enabled);
        Assert.Equal(BodyPartType.LeftLeg, lost);
        Assert.False(tracker.HasLeftLeg());

        // La copie detachee : seule la jambe reste visible (grossie, les hanches reduites) et elle tombe
        Transform copy = Object.FindObjectsByType<Transform>(FindObjectsSortMode.None).Single(t => t.name == "Model(Clone)");
        Assert.Null(copy.parent);
        // The copy's leg is scaled 100 under hips scaled 0.01, and 100 × 0.01 = 1. So the leg
        // keeps its size while the rest of the copy shrinks out of sight.
        Assert.Equal(Vector3.one * 100f, copy.Find("Hips/Torso/LeftLeg").localScale);
        Assert.Equal(Vector3.one * 0.01f, copy.Find("Hips").localScale);
        Assert.True(copy.Find("Hips/Torso/LeftLeg").GetComponent<BoxCollider>().enabled);
        float y = copy.position.y;
        StandIn.Run(0.3f);
        Assert.NotEqual(y, copy.position.y);

        part.TakeDamage(100f);
        Assert.Single(Object.FindObjectsByType<Transform>(FindObjectsSortMode.None), t => t.name == "Model(Clone)");
        Assert.Empty(StandIn.Exceptions);
    }

    /// <summary>
    /// With only a model root and an arm part, 50 damage cuts the arm off. Six seconds later its
    /// copy has been destroyed.
    /// </summary>
    [Fact]
    public void CutOffCopyIsGoneAFewSecondsLater()
    {
        World.Reset();
        Transform model = new GameObject("Model").transform;
        var part = Program.Child("Arm", model).gameObject.AddComponent<BodyPartHealth>();
        World.Set(part, "modelRoot", model);
        World.Set(part, "childrenToHide", new Transform[0]);
        part.TakeDamage(50f);
        Assert.Contains(Object.FindObjectsByType<Transform>(FindObjectsSortMode.None), t => t.name == "Model(Clone)");
        StandIn.Run(6f);
        Assert.DoesNotContain(Object.FindObjectsByType<Transform>(FindObjectsSortMode.None), t => t.name == "Model(Clone)");
    }

    /// <summary>
    /// The cadaver's stateManager is replaced by one using PackDetection with a 360° view angle,
    /// keeping the cadaver's own movement and attack. Hearing still works through that detection.
    /// Moved 12 m from the player while still facing +z, away from him, the cadaver starts chasing
    /// within 0.5 s, which a narrower view would not allow.
    /// </summary>
    [Fact]
    public void CadaverStatesHearAndSeeThroughAnotherDetectionWithoutTheHeadSweep()
    {
        World.Reset();
        World.Player(out _);
        InfectedCadaverController cadaver = Cadaver(new Vector3(0f, 0f, 30f), Quaternion.identity);
        var sight = ScriptableObject.CreateInstance<PackAIData>();
        sight.detectionAngle = 360f;
        World.Set(cadaver, "stateManager", new StateManager(cadaver.transform, cadaver.GetComponent<NavMeshAgent>(), cadaver.GetEnemyData(),
            new PackDetection(cadaver.transform, sight), World.Get<DirectAssaultMovement>(cadaver, "movement"), World.Get<MeleeAttack>(cadaver, "attack")));
        var noise = new GameObject("Noise").AddComponent<AudioSource>();
        noise.transform.position = new Vector3(8f, 0f, 30f);
        noise.spatialBlend = 1f;
        noise.clip = AudioClip.Create("Bang", 44100, 1, 44100, false);
        noise.Play();
        StandIn.Step();
        Assert.IsType<InvestigateState>(State(cadaver));

        cadaver.transform.position = new Vector3(0f, 0f, 12f);
        StandIn.Run(0.5f);
        Assert.IsType<ChaseState>(State(cadaver));
        Assert.Empty(StandIn.Exceptions);
    }

    // ---- Mise en place, comme une scene les tient ----

    static InfectedCadaverData Data()
    {
        Random.InitState(6);
        var data = ScriptableObject.CreateInstance<InfectedCadaverData>();
        data.enableHeadTurn = false;
        return data;
    }

    /// <summary>Un cadavre infecte pose sur le sol (pivot aux pieds), ses champs serialises remplis comme dans le prefab.</summary>
    static InfectedCadaverController Cadaver(Vector3 position, Quaternion rotation, InfectedCadaverData data = null, bool withBone = false)
    {
        var go = new GameObject("Cadaver") { tag = "Enemy" };
        go.SetActive(false);
        go.transform.SetPositionAndRotation(position, rotation);
        var cadaver = go.AddComponent<InfectedCadaverController>();
        // The capsule is read back, not added, so it must already be on the object once the
        // controller is. A height of 2 centred at y 1 spans from the feet at the pivot to 2 m.
        var capsule = go.GetComponent<CapsuleCollider>();
        capsule.center = new Vector3(0f, 1f, 0f);
        capsule.height = 2f;
        capsule.radius = 0.4f;
        World.Set(cadaver, "enemyData", data ?? Data());
        World.Set(cadaver, "mainCollider", capsule);
        World.Set(cadaver, "audioSource", go.AddComponent<AudioSource>());
        World.Set(cadaver, "head", Program.Child("Head", go.transform));
        go.GetComponent<Rigidbody>();
        if (withBone)
        {
            // Un os du ragdoll sous le modele
            Transform model = Program.Child("Model", go.transform);
            World.Set(cadaver, "skeletonRoot", model);
            Transform bone = Program.Child("Spine", model);
            bone.gameObject.AddComponent<Rigidbody>();
            bone.gameObject.AddComponent<SphereCollider>();
        }
        go.SetActive(true);
        return cadaver;
    }

    /// <summary>L'IndicatorInstancier du HUD avec son prefab d'indicateur.</summary>
    static IndicatorInstancier Indicators()
    {
        GameObject prefab = StandIn.Prefab("DamageIndicator");
        prefab.AddComponent<DamageIndicator>();
        // Indicators are spawned from the DamageIndicator prefab under the HUD's own transform,
        // which is where the attack test looks for one.
        var instancier = new GameObject("HUD").AddComponent<IndicatorInstancier>();
        instancier.damageIndicator = prefab;
        instancier.prefabTransform = instancier.transform;
        return instancier;
    }

    static OffMeshLink Link(Vector3 start, Vector3 end)
    {
        // The link's Start and End are child transforms placed at the given world points.
        var link = new GameObject("Link").AddComponent<OffMeshLink>();
        link.startTransform = Program.Child("Start", link.transform);
        link.startTransform.position = start;
        link.endTransform = Program.Child("End", link.transform);
        link.endTransform.position = end;
        return link;
    }

    /// <summary>
    /// Reads the private stateManager through World.Get and returns its current state, so tests can
    /// check the type.
    /// </summary>
    static IAIState State(InfectedCadaverController cadaver) =>
        World.Get<StateManager>(cadaver, "stateManager").GetCurrentState();

}
