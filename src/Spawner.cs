/*
 * Runs a fixed sequence of enemy waves. StartSpawning resets to the first wave, notifies
 * CollectibleManager, hides four zone objects and launches it. Each wave is copied, its kill total
 * is summed, and a coroutine spawns enemies at random spawn points at spawnRate per second.
 * RegisterKill, called from outside, schedules NextWave once the total is reached, and NextWave
 * starts the following wave 2 s later. ResetSpawner cancels pending work and destroys every
 * EnemyBase in the scene.
 */
using System.Collections;
using Ennemis;
using UnityEngine;

public class Spawner : MonoBehaviour
{
    [System.Serializable]
    struct Wave
    {
        public Ennemy[] ennemies;
        public float delayNewWave;
        public float spawnRate;

        public Wave(Ennemy[] ennemies, float delayNewWave, float spawnRate)
        {
            this.ennemies = ennemies;
            this.delayNewWave = delayNewWave;
            this.spawnRate = spawnRate;
        }
    }

    [System.Serializable]
    struct Ennemy
    {
        public GameObject ennemyPrefab;
        public int count;
    }

    [SerializeField] private Wave[] waves;
    [SerializeField] private Transform[] spawnPoints;

    /// <summary>
    /// Set in Awake; a second Spawner destroys its own GameObject so only the first one stays
    /// reachable.
    /// </summary>
    public static Spawner Instance { get; private set; }

    [SerializeField] private GameObject Zone1;
    [SerializeField] private GameObject Zone2;
    [SerializeField] private GameObject Zone3;
    [SerializeField] private GameObject Zone4;

    private bool isStarted = false;
    private int currentWave = 0;
    private Wave actualWave;
    private int numberKill;
    private int totalEnnemiATuerCetteVague;
    private bool isSpawning = false;

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }

    private void Start()
    {
        StartSpawning();
    }

    public void disableChangeZone()
    {
        Zone1.SetActive(false);
        Zone2.SetActive(false);
        Zone3.SetActive(false);
        Zone4.SetActive(false);
    }

    public void StartSpawning()
    {
        if (waves.Length == 0) return;

        isStarted = true;
        currentWave = 0;

        if (CollectibleManager.instance != null)
        {
            CollectibleManager.instance.OnNextWave(currentWave + 1);
        }
        
        disableChangeZone();
        LaunchWave();
    }

    private void LaunchWave()
    {
        // Arrays are references even inside a struct, so copying the elements keeps the
        // coroutine's count decrements out of the serialized waves data.
        Ennemy[] copiedEnnemies = new Ennemy[waves[currentWave].ennemies.Length];
        for (int i = 0; i < waves[currentWave].ennemies.Length; i++)
        {
            copiedEnnemies[i] = waves[currentWave].ennemies[i];
        }

        actualWave = new Wave(copiedEnnemies, waves[currentWave].delayNewWave, waves[currentWave].spawnRate);
        // Kills needed to clear the wave; entries with counts 3 and 2 give 5.
        totalEnnemiATuerCetteVague = 0;
        for (int i = 0; i < actualWave.ennemies.Length; i++)
        {
            totalEnnemiATuerCetteVague += actualWave.ennemies[i].count;
        }
        
        isSpawning = true;
        StartCoroutine(SpawnWaveRoutine());
    }
    private IEnumerator SpawnWaveRoutine()
    {
        if(!isStarted || actualWave.ennemies.Length == 0) yield break;

        // A spawnRate of 2 gives one enemy every 0.5 s, and zero or a negative rate falls back to
        // 1 s.
        float spawnDelay = actualWave.spawnRate > 0f ? 1f / actualWave.spawnRate : 1f;

        // Groups spawn in order: every enemy of entry 0 appears before any of entry 1.
        for(int i = 0; i < actualWave.ennemies.Length; i++)
        {
            while(actualWave.ennemies[i].count > 0)
            {
                SpawnEnnemy(actualWave.ennemies[i].ennemyPrefab);
                actualWave.ennemies[i].count--;
                yield return new WaitForSeconds(spawnDelay);
            }
        }
    }

    private void SpawnEnnemy(GameObject ennemyPrefab)
    {
        // The integer Random.Range excludes its upper bound, so any spawn point can be chosen.
        int rand = Random.Range(0, spawnPoints.Length);
        Instantiate(ennemyPrefab, spawnPoints[rand].position, spawnPoints[rand].rotation);
    }

    private void NextWave()
    {
        currentWave++;
        // Past the final wave, spawning stops and no further wave is started.
        if(currentWave >= waves.Length)
        {
            isSpawning = false;
            return;
        }

        numberKill = 0;
        if (CollectibleManager.instance != null)
        {
            CollectibleManager.instance.OnNextWave(currentWave + 1);
        }
        StartCoroutine(StartNextWaveAfterDelay());
    }

    private IEnumerator StartNextWaveAfterDelay()
    {
        // A fixed 2 s pause, added on top of the delayNewWave already waited through Invoke.
        yield return new WaitForSeconds(2f);
        LaunchWave();
    }

    /// <summary>
    /// Arrête tous les monstres en cours de spawn et résout complètement la vague en cours,
    /// remettant le spawner dans un état initial propre.
    /// </summary>
    public void ResetSpawner()
    {
        StopAllCoroutines();
        // Cancels a NextWave that RegisterKill may have scheduled and not yet run.
        CancelInvoke("NextWave");

        currentWave = 0;
        numberKill = 0;
        isStarted = false;
        isSpawning = false;
        actualWave = new Wave();
        totalEnnemiATuerCetteVague = 0;

        foreach (EnemyBase enemy in FindObjectsOfType<EnemyBase>())
            Destroy(enemy.gameObject);
    }

    public void RegisterKill()
    {
        numberKill++;
        // Reaching the wave's total schedules NextWave after that wave's delayNewWave.
        if (numberKill >= totalEnnemiATuerCetteVague)
        {
            Invoke("NextWave", actualWave.delayNewWave);
            // This was the last configured wave, so the ladder is lowered and StartWave's original
            // colour is restored.
            if (currentWave >= waves.Length-1)
            {
                isSpawning = false;
                MoveLadder.Instance.MoveDown();
                StartWave.Instance.RestoreOriginalColor();
            }
        }
    }
}
