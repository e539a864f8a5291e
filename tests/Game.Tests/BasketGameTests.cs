/*
 * Plays the basket mini-game through the StandIn loop. Game builds the tagged ball with BalleCible
 * and BallReset at Spawn, plus the MiniJeuBasket with its hidden UI and text fields. Basket wires
 * a trigger's OnPanierMarque to AjouterPoint, and Zone adds an entry trigger tied to a two-point
 * enemy spawner. Tests either move the player or ball and advance time, or call the game and
 * basket directly. Results are read from the chrono and score texts, the ball's position and
 * velocity, and the count of spawned enemies.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

// Issue 9, job 9: the basket game (ZoneTriggerMiniJeu, MiniJeuBasket, BalleCible, BallReset, PanierTrigger, ResetTrigger, SpawnerEnnemis).
public class BasketGameTests
{
    /// <summary>
    /// The ball's rest point. Its y of 0.12 equals the ball's sphere radius.
    /// </summary>
    static readonly Vector3 Spawn = new Vector3(0f, 0.12f, 30f);

    /// <summary>
    /// Entering the zone shows the UI and spawns one enemy on each spawn point, and the 10 s clock
    /// starts running. A ball shot at the basket 1 m ahead scores one point, lifts the remaining
    /// time and sends the ball back to Spawn at rest.
    /// </summary>
    [Fact]
    public void EnteringStartsTheGameAndAShotBasketScoresAndAddsTime()
    {
        World.Reset();
        PlayerController player = World.Player(out _);
        MiniJeuBasket game = Game(out BalleCible ball, out GameObject ui, out TextMeshProUGUI chrono, out TextMeshProUGUI score);
        GameObject zone = Zone(game, out List<Transform> points);
        Basket(game, new Vector3(0f, 0.5f, 31f));
        StandIn.Step();
        Assert.False(ui.activeSelf);

        player.transform.position = zone.transform.position;
        StandIn.Run(0.04f);
        Assert.True(ui.activeSelf);
        List<GameObject> enemies = Object.FindObjectsByType<Transform>(FindObjectsSortMode.None)
            .Where(t => t.name.StartsWith("Enemy")).Select(t => t.gameObject).ToList();
        // Both lists are sorted by x, so the comparison holds whatever order the enemies were
        // found in.
        Assert.Equal(points.Select(p => p.position).OrderBy(p => p.x), enemies.Select(e => e.transform.position).OrderBy(p => p.x));
        StandIn.Run(1f);
        // The chrono text uses a point as decimal separator (for example "0.0"), hence the
        // invariant culture.
        float left = float.Parse(chrono.text, System.Globalization.CultureInfo.InvariantCulture);
        Assert.InRange(left, 8.8f, 9f);

        ball.RecevoirTir(Vector3.forward, ball.transform.position, 5f);
        StandIn.Run(0.4f);
        Assert.Equal("Score: 1", score.text);
        // Compared with the earlier reading, 0.4 s has passed, yet the clock stands 2.5 to 2.7 s
        // higher. So the basket added roughly 3 s.
        Assert.InRange(float.Parse(chrono.text, System.Globalization.CultureInfo.InvariantCulture), left + 2.5f, left + 2.7f);
        Assert.Equal(Spawn, ball.transform.position);
        Assert.Equal(Vector3.zero, ball.GetComponent<Rigidbody>().linearVelocity);
        Assert.Empty(StandIn.Exceptions);
    }

    /// <summary>
    /// Starting the game again while it runs must keep the score. At the end, the clock shows 0.0
    /// and further baskets change neither score nor clock.
    /// </summary>
    [Fact]
    public void TheGameStopsAtZeroWithItsScoreAndLaterBasketsCountNothing()
    {
        World.Reset();
        World.Player(out _);
        MiniJeuBasket game = Game(out BalleCible ball, out _, out TextMeshProUGUI chrono, out TextMeshProUGUI score);
        PanierTrigger basket = Basket(game, new Vector3(0f, 0.5f, 31f));
        game.DemarrerMiniJeu();
        basket.OnPanierMarque.Invoke();
        StandIn.Run(4f);
        game.DemarrerMiniJeu();
        Assert.Equal("Score: 1", score.text);

        // Counting from the start, 4 + 9.1 = 13.1 s have run, which outlasts the 10 s limit even
        // with about 3 s added by the point.
        StandIn.Run(9.1f);
        Assert.Equal("0.0", chrono.text);
        basket.OnPanierMarque.Invoke();
        StandIn.Step();
        Assert.Equal("Score: 1", score.text);
        Assert.Equal("0.0", chrono.text);
        Assert.Empty(StandIn.Exceptions);
    }

    /// <summary>
    /// Only a shot ball is sent back. Moved by hand, it stays where it was put. Shot to the left,
    /// it is not back after 1 s but is at Spawn after 2 s.
    /// </summary>
    [Fact]
    public void AShotBallThatLandsGoesBackAfterItsDelayButAnUnshotOneStays()
    {
        World.Reset();
        World.Player(out _);
        MiniJeuBasket game = Game(out BalleCible ball, out _, out _, out _);
        StandIn.Run(0.1f);

        ball.transform.position = Spawn + new Vector3(3f, 0f, 0f);
        StandIn.Run(2f);
        Assert.Equal(Spawn + new Vector3(3f, 0f, 0f), ball.transform.position);

        ball.RecevoirTir(Vector3.left, ball.transform.position, 3f);
        StandIn.Run(1f);
        Assert.NotEqual(Spawn, ball.transform.position);
        StandIn.Run(1f);
        Assert.Equal(Spawn, ball.transform.position);
        Assert.Empty(StandIn.Exceptions);
    }

    /// <summary>
    /// The water box spans 2 × 1 × 2 m around (10, 0.5, 30). Dropping the ball inside returns it to
    /// Spawn within 0.04 s, with no delay.
    /// </summary>
    [Fact]
    public void ABallInAResetTriggerGoesBackAtOnce()
    {
        World.Reset();
        World.Player(out _);
        MiniJeuBasket game = Game(out BalleCible ball, out _, out _, out _);
        var water = new GameObject("Water");
        water.transform.position = new Vector3(10f, 0.5f, 30f);
        var box = water.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = new Vector3(2f, 1f, 2f);
        water.AddComponent<ResetTrigger>();
        StandIn.Run(0.1f);

        ball.transform.position = water.transform.position;
        StandIn.Run(0.04f);
        Assert.Equal(Spawn, ball.transform.position);
        Assert.Empty(StandIn.Exceptions);
    }

    /// <summary>
    /// Each zone is entered twice, and each spawner has two points. The once zone spawns only on
    /// its first entry (2 enemies), while the every zone spawns on both entries (4 enemies), for 6
    /// in all.
    /// </summary>
    [Fact]
    public void EnemiesSpawnOnlyOnTheFirstEntryUnlessEachEntrySpawns()
    {
        World.Reset();
        PlayerController player = World.Player(out _);
        MiniJeuBasket game = Game(out _, out _, out _, out _);
        GameObject once = Zone(game, out _), every = Zone(game, out _);
        // Moved to z -20 so the two zones, which Zone places at the same spot, do not overlap.
        every.transform.position = new Vector3(0f, 1f, -20f);
        World.Set(every.GetComponent<ZoneTriggerMiniJeu>(), "activeEnnemisUneSeuleFois", false);

        foreach (GameObject zone in new[] { once, once, every, every })
        {
            player.transform.position = zone.transform.position;
            StandIn.Run(0.04f);
            // Moving the player to Vector3.up takes him out of both zones, so the next visit
            // counts as a new entry.
            player.transform.position = Vector3.up;
            StandIn.Run(0.04f);
        }
        Assert.Equal(6, Object.FindObjectsByType<Transform>(FindObjectsSortMode.None).Count(t => t.name.StartsWith("Enemy")));
        Assert.Empty(StandIn.Exceptions);
    }

    /// <summary>
    /// The ball and the game are each built inactive and activated only after their fields are
    /// filled. layerReset is the Ground mask, and tempsImparti gives 10 s of play.
    /// </summary>
    static MiniJeuBasket Game(out BalleCible ball, out GameObject ui, out TextMeshProUGUI chrono, out TextMeshProUGUI score)
    {
        var ballObject = new GameObject("Ball") { tag = "Balle" };
        ballObject.SetActive(false);
        ballObject.transform.position = Spawn;
        ballObject.AddComponent<SphereCollider>().radius = 0.12f;
        ball = ballObject.AddComponent<BalleCible>();
        World.Set(ball, "layerReset", (LayerMask)LayerMask.GetMask("Ground"));
        var reset = ballObject.AddComponent<BallReset>();
        ballObject.SetActive(true);

        var go = new GameObject("MiniJeuBasket");
        go.SetActive(false);
        var game = go.AddComponent<MiniJeuBasket>();
        game.balleReset = reset;
        game.tempsImparti = 10f;
        game.conteneurUI = ui = Program.Child("UI", go.transform).gameObject;
        game.texteChrono = chrono = Program.Child("Chrono", ui.transform).gameObject.AddComponent<TextMeshProUGUI>();
        game.texteScore = score = Program.Child("Score", ui.transform).gameObject.AddComponent<TextMeshProUGUI>();
        go.SetActive(true);
        return game;
    }

    // The basket: its trigger's OnPanierMarque wired to AjouterPoint, as the scene wires it.
    static PanierTrigger Basket(MiniJeuBasket game, Vector3 at)
    {
        var go = new GameObject("Panier");
        go.transform.position = at;
        var box = go.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = new Vector3(2f, 1f, 1f);
        var basket = go.AddComponent<PanierTrigger>();
        // The event is created here so that the listener can be added to it.
        basket.OnPanierMarque = new UnityEngine.Events.UnityEvent();
        basket.OnPanierMarque.AddListener(game.AjouterPoint);
        return basket;
    }

    /// <summary>
    /// A 4 m trigger cube at (0, 1, 20) whose spawner points A and B sit 10 m apart at z 35. These
    /// points are handed back so tests can compare enemy positions with them.
    /// </summary>
    static GameObject Zone(MiniJeuBasket game, out List<Transform> points)
    {
        var zone = new GameObject("ZoneMiniJeu");
        zone.transform.position = new Vector3(0f, 1f, 20f);
        var box = zone.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = new Vector3(4f, 4f, 4f);
        var spawner = new GameObject("Spawner").AddComponent<SpawnerEnnemis>();
        spawner.prefabEnnemi = StandIn.Prefab("Enemy");
        points = spawner.pointsDeSpawn = new List<Transform> { new GameObject("A").transform, new GameObject("B").transform };
        points[0].position = new Vector3(-5f, 0f, 35f);
        points[1].position = new Vector3(5f, 0f, 35f);
        var trigger = zone.AddComponent<ZoneTriggerMiniJeu>();
        trigger.managerBasket = game;
        trigger.spawnerEnnemis = spawner;
        return zone;
    }
}
