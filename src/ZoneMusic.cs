using System.Collections;
using Ennemis;
using UnityEngine;

/// <summary>
/// Trigger zone around a living enemy that asks MusicManager to play zoneClip while the player is
/// inside. Entry registers the zone once, and leaving or the enemy dying starts an exitDelay
/// countdown before the zone is unregistered. Coming back during the countdown cancels it, and once
/// the enemy is dead the zone reacts to nothing.
/// </summary>
public class ZoneMusic : MonoBehaviour
{
   [SerializeField] private AudioClip zoneClip;
    [SerializeField] private float exitDelay = 10f;

    private EnemyBase enemy;
    private Coroutine exitCoroutine;
    private bool isPlayerInside = false;
    /// <summary>
    /// Keeps this zone counted at most once by MusicManager until the delayed unregister runs.
    /// </summary>
    private bool isRegistered = false;

    void Start()
    {
        enemy = GetComponentInParent<EnemyBase>();
    }

    void Update()
    {
        // The enemy's death is handled like an exit, and turning off the collider prevents further
        // trigger events.
        if (!enemy.IsAlive() && isPlayerInside)
        {
            GetComponent<BoxCollider>().enabled = false;
            HandleExit();
            isPlayerInside = false;
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag("Player") || !enemy.IsAlive()) return;

        isPlayerInside = true;

        // Returning during a pending exit cancels it and keeps the current registration and music,
        // so neither is requested again.
        if (exitCoroutine != null)
        {
            // Le joueur revient dans la bonne zone : on annule la sortie
            StopCoroutine(exitCoroutine);
            exitCoroutine = null;
            // Pas de RegisterZone — on a déjà compté cette zone
            return;
        }

        if (!isRegistered)
        {
            isRegistered = true;
            MusicManager.Instance?.RegisterZone();
        }

        MusicManager.Instance?.PlayMusic(zoneClip);
    }

    private void OnTriggerExit(Collider other)
    {
        if (!other.CompareTag("Player") || !enemy.IsAlive()) return;

        isPlayerInside = false;
        HandleExit();
    }

    private void HandleExit()
    {
        // A zone that was never registered has nothing to unregister.
        if (!isRegistered) return;

        // Each exit restarts the countdown instead of running two in parallel.
        if (exitCoroutine != null) StopCoroutine(exitCoroutine);
        exitCoroutine = StartCoroutine(DelayedUnregister());
    }

    private IEnumerator DelayedUnregister()
    {
        // Unregistering happens only after the full delay, 10 s by default, without the player
        // coming back.
        yield return new WaitForSeconds(exitDelay);
        isRegistered = false;
        MusicManager.Instance?.UnregisterZone();
        exitCoroutine = null;
    }
}
