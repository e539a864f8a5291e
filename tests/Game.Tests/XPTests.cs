/*
 * Tests XP orbs. An XPManager keeps a pool of orbs built from a prefab, an enemy's death spawns
 * some of them, and orbs are pulled toward the player within a radius or through a collector
 * trigger. Each collected orb adds one to GameManager.currentXP and updates a fading toast. The
 * Player builder makes the orb prefab, a manager kept inactive until its fields are set, and the
 * toast. Orbs reads the manager's private pool list.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

// Issue: player state; XP orbs from a dead enemy, picked up by the player, counted and shown.
public class XPTests
{
    [Fact]
    public void DeadEnemyDropsOrbsThatFlyToThePlayerAndCountAsXP()
    {
        World.Reset();
        // A fixed seed keeps the number of orbs dropped the same on every run.
        Random.InitState(3);
        PlayerController player = Player(5f, out XPManager manager, out TextMeshProUGUI toast);
        var enemy = new GameObject("Enemy");
        enemy.transform.position = new Vector3(0f, 0f, 12f);
        World.Set(enemy.AddComponent<Dead>(), "mainCollider", enemy.AddComponent<CapsuleCollider>());

        enemy.GetComponent<Dead>().TakeDamage(500f);
        XPOrb[] orbs = Orbs(manager).Where(o => o.gameObject.activeSelf).ToArray();
        Assert.InRange(orbs.Length, 5, 20);
        StandIn.Run(0.3f);
        // After 0.3 s every orb has moved more than 0.05 from (0, 0.5, 12), so the orbs scatter
        // from the drop point.
        Assert.All(orbs, o => Assert.True((o.transform.position - new Vector3(0f, 0.5f, 12f)).magnitude > 0.05f));
        StandIn.Run(2f);
        Assert.All(orbs, o => Assert.True(o.gameObject.activeSelf));
        // The pull radius is 5, so the orbs stay uncollected until the player is moved to z = 10,
        // about two units from the drop.
        Assert.Equal(0, GameManager.Instance.currentXP);

        player.transform.position = new Vector3(0f, 1f, 10f);
        StandIn.Run(1.5f);
        Assert.All(orbs, o => Assert.False(o.gameObject.activeSelf));
        Assert.Equal(orbs.Length, GameManager.Instance.currentXP);
        // Each orb adds 1, so the last toast shows "+ 1 XP" with a total equal to the number of
        // orbs.
        Assert.Equal($"+ 1 XP (Total: {orbs.Length})", toast.text);
        Assert.Equal(1f, toast.GetComponent<CanvasGroup>().alpha);
        StandIn.Run(4.5f);
        // The toast is fully visible right after a pickup and has faded to zero alpha 4.5 s later.
        Assert.True(toast.GetComponent<CanvasGroup>().alpha <= 0f);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void ThePlayersCollectorPullsOrbsThatTouchIt()
    {
        World.Reset();
        // Radius 0 turns off the manager's pull, so only the collector can bring the orb in.
        PlayerController player = Player(0f, out XPManager manager, out _);
        var collector = Program.Child("Collector", player.transform).gameObject;
        collector.AddComponent<SphereCollider>().radius = 3f;
        collector.GetComponent<SphereCollider>().isTrigger = true;
        collector.AddComponent<XPCollector>();

        // The orb spawns 2 units to the side, inside the collector's radius of 3.
        manager.SpawnXP(player.transform.position + new Vector3(2f, 0f, 0f));
        StandIn.Run(1f);
        Assert.Equal(1, GameManager.Instance.currentXP);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void ThePoolLendsOnlyItsOrbsAndTakesCollectedOnesBack()
    {
        World.Reset();
        PlayerController player = Player(0f, out XPManager manager, out _, poolSize: 2);
        // A second manager is expected to destroy itself within a step, leaving one instance.
        var twin = new GameObject("XPManager 2");
        twin.SetActive(false);
        twin.AddComponent<XPManager>().xpPrefab = manager.xpPrefab;
        twin.SetActive(true);
        StandIn.Step();
        Assert.False(twin);

        // Three spawns with a pool of 2 give only two active orbs, and no extra XPOrb objects are
        // created.
        for (int i = 0; i < 3; i++) manager.SpawnXP(new Vector3(i * 3f, 1f, 10f));
        Assert.Equal(2, Orbs(manager).Count(o => o.gameObject.activeSelf));
        Assert.Equal(2, Object.FindObjectsByType<XPOrb>(FindObjectsInactive.Include, FindObjectsSortMode.None).Length);

        World.Set(manager, "radius", 50f);
        StandIn.Run(2f);
        Assert.Equal(2, GameManager.Instance.currentXP);
        // With the pull off again, a new spawn must reuse a returned orb. Its emission colour is
        // expected to be back to white, and the object count stays at 2.
        World.Set(manager, "radius", 0f);
        manager.SpawnXP(new Vector3(0f, 1f, 30f));
        StandIn.Step();
        XPOrb again = Orbs(manager).Single(o => o.gameObject.activeSelf);
        Assert.Equal(Color.white, again.GetComponent<MeshRenderer>().material.GetColor("_EmissionColor"));
        Assert.Equal(2, Object.FindObjectsByType<XPOrb>(FindObjectsInactive.Include, FindObjectsSortMode.None).Length);
    }

    /// <summary>
    /// A concrete enemy with nothing added, so EnemyBase's own TakeDamage and death are what run.
    /// </summary>
    class Dead : Ennemis.EnemyBase { }

    static XPOrb[] Orbs(XPManager manager) =>
        World.Get<System.Collections.Generic.List<GameObject>>(manager, "pool").Select(o => o.GetComponent<XPOrb>()).ToArray();

    /// <summary>The player, the XP pool (orbs on the "XP" layer, pulled within radius) and the XP toast.</summary>
    static PlayerController Player(float radius, out XPManager manager, out TextMeshProUGUI toast, int poolSize = 50)
    {
        PlayerController player = World.Player(out _);
        var orb = StandIn.Prefab("XP Orb");
        orb.tag = "XP";
        // The orb's tag, its layer and the manager's xpLayerMask all use "XP", so the manager's
        // search finds the orbs.
        orb.layer = LayerMask.NameToLayer("XP");
        orb.AddComponent<SphereCollider>().radius = 0.5f;
        orb.AddComponent<Rigidbody>();
        var material = new Material(Shader.Find("HDRP/Lit"));
        material.SetColor("_EmissionColor", Color.white);
        orb.AddComponent<MeshRenderer>().sharedMaterial = material;
        orb.AddComponent<XPOrb>();

        var managerObject = new GameObject("XPManager");
        managerObject.SetActive(false);
        manager = managerObject.AddComponent<XPManager>();
        manager.xpPrefab = orb;
        manager.poolSize = poolSize;
        World.Set(manager, "radius", radius);
        World.Set(manager, "xpLayerMask", (LayerMask)LayerMask.GetMask("XP"));
        managerObject.SetActive(true);

        toast = new GameObject("XP Toast").AddComponent<TextMeshProUGUI>();
        toast.gameObject.AddComponent<XPUIDisplay>();
        return player;
    }
}
