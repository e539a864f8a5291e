/*
 * A radiation zone that counts down while the player stays inside its trigger, deals 1 damage on a
 * timed tick, flashes a red overlay, pulses the warning text and plays danger music.
 * OnTriggerEnter and OnTriggerExit toggle isPlayerInZone, and Update drives the countdown, the
 * damage and the overlay fade each frame. An immune player starts the end cinematic instead. When
 * time runs out, the fall animation plays, and the respawn scene loads once that animation
 * completes.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine.UI;

public class ZoneTrigger : MonoBehaviour
{
    [Header("Paramètres de la Zone")]
    public int levelRadiation = 1; 
    public float timeAllowedInZone = 10f; 
    public string respawnSceneName = "Zone Prof";

    [Header("Debug & Test")]
    [Tooltip("Cochez cette case pour simuler la possession des 3 items (Immunité)")]
    public bool debugHasAllItems = false; 

    [Header("Cinématique de Fin")]
    public EndGameCinematic endCinematic;

    [Header("Feedback UI Classique")]
    [SerializeField] private GameObject warningUI; 
    [SerializeField] private TextMeshProUGUI warningText; 
    [SerializeField] private TextMeshProUGUI timerText; 

    [Header("Feedback Violent")]
    [SerializeField] private Image damageOverlay; 
    public float flashSpeed = 5f; 
    public Color flashColor = new Color(1f, 0f, 0f, 0.5f); 
    public float textPulseSpeed = 15f; 
    public float textPulseAmount = 0.15f; 

    [Header("Audio Danger (Pas cinématique)")]
    public AudioSource zoneAudioSource; 
    public AudioClip dangerMusic; 

    private bool isPlayerInZone = false;
    private float damageTickTimer = 0f;
    /// <summary>
    /// Set each frame by UpdateRadiationInterval before the damage check; it starts at 0.
    /// </summary>
    private float currentDamageInterval;
    /// <summary>
    /// Reset to timeAllowedInZone on exit, so leaving and re-entering restarts the full countdown.
    /// </summary>
    private float timeLeft; 
    /// <summary>
    /// Captured in Start so that pulsing scales relative to the authored size and exit can restore
    /// that size.
    /// </summary>
    private Vector3 originalTextScale; 
    /// <summary>
    /// Once set, Update only waits for the fall animation before loading the scene.
    /// </summary>
    private bool isDying = false; 

    private PlayerHealth health;
    private PlayerController player; 
    private WorkshopUI workshopUI;
    private AnimationDeath deathAnim;

    void Start()
    {
        health = FindFirstObjectByType<PlayerHealth>();
        player = FindFirstObjectByType<PlayerController>();
        workshopUI = FindFirstObjectByType<WorkshopUI>();
        
        if (player != null) 
        {
            deathAnim = player.GetComponent<AnimationDeath>();
        }

        if (warningUI != null) warningUI.SetActive(false);
        
        if (damageOverlay != null) damageOverlay.color = Color.clear;
        if (warningText != null) originalTextScale = warningText.transform.localScale;

        timeLeft = timeAllowedInZone;
    }

    void OnTriggerEnter(Collider other)
    {
        // Checking the root's tag lets colliders on the player's child objects count as the
        // player.
        if (other.transform.root.CompareTag("Player"))
        {
            isPlayerInZone = true;
            
            // Only the warning and music depend on this entry check; Update rechecks immunity
            // every frame and switches to the cinematic.
            if (!IsPlayerImmune())
            {
                if (warningUI != null) warningUI.SetActive(true);
                
                if (warningText != null) 
                {
                    warningText.text = "YOU'RE GONNA DIE";
                    warningText.color = Color.red;
                }

                // Musique de panique
                if (zoneAudioSource != null && dangerMusic != null)
                {
                    zoneAudioSource.clip = dangerMusic;
                    zoneAudioSource.Play();
                }
            }
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (other.transform.root.CompareTag("Player"))
        {
            isPlayerInZone = false;
            
            if (warningUI != null) warningUI.SetActive(false);
            if (warningText != null) warningText.transform.localScale = originalTextScale;
            if (damageOverlay != null) damageOverlay.color = Color.clear;

            timeLeft = timeAllowedInZone;
            damageTickTimer = 0f;

            // On coupe la musique
            if (zoneAudioSource != null && zoneAudioSource.isPlaying)
            {
                zoneAudioSource.Stop();
            }
        }
    }

    bool IsPlayerImmune()
    {
        if (debugHasAllItems) return true;

        // Without an Inventory in the scene or a WorkshopUI found in Start, the suit flag is not
        // consulted and the player counts as vulnerable.
        if (FindFirstObjectByType<Inventory>() == null || workshopUI == null) return false;

        return GameManager.Instance.hasSuit;
    }

    void Update()
    {
        if (isDying)
        {
            if (deathAnim != null && deathAnim.HasCompletedFallAnimation) 
            {
                SceneManager.LoadScene(respawnSceneName);
            }
            return;
        }

        // While loading, the countdown and damage pause, but the warning is kept visible for a
        // non-immune player in the zone.
        if (LoadingManager.Instance != null && LoadingManager.Instance.isLoading)
        {
            if (warningUI != null && isPlayerInZone && !IsPlayerImmune()) warningUI.SetActive(true);
            return; 
        }

        // --- CINÉMATIQUE ---
        if (isPlayerInZone && IsPlayerImmune())
        {
            // Clearing the flag makes this branch run once per entry, and the return skips the
            // countdown and damage.
            isPlayerInZone = false; 
            if (warningUI != null) warningUI.SetActive(false);

            if (endCinematic != null)
            {
                endCinematic.StartCinematic();
            }
            else
            {
                Debug.LogWarning("Attention: Le script EndGameCinematic n'est pas assigné dans le ZoneTrigger !");
            }
            return; 
        }

        UpdateRadiationInterval();

        if (isPlayerInZone && health != null)
        {
            timeLeft -= Time.deltaTime;
            if (timerText != null)
            {
                // With timeAllowedInZone 10 and timeLeft 2.5, the text reads "2.5 s" and the
                // colour lerps with t 0.25, so it is mostly red.
                timerText.text = Mathf.Max(timeLeft, 0f).ToString("F1") + " s";
                timerText.color = Color.Lerp(Color.red, Color.white, timeLeft / timeAllowedInZone);
            }

            if (warningText != null)
            {
                // The scale oscillates between 1 - textPulseAmount and 1 + textPulseAmount, which
                // is 0.85 to 1.15 with the defaults.
                float scaleMultiplier = 1f + Mathf.Sin(Time.time * textPulseSpeed) * textPulseAmount;
                warningText.transform.localScale = originalTextScale * scaleMultiplier;
            }

            damageTickTimer += Time.deltaTime;
            // The comparison is strict: at level 1 a hit lands once the accumulated time exceeds
            // 0.25 s. At level 3 the interval is 0, so any frame with nonzero deltaTime deals
            // damage.
            if (damageTickTimer > currentDamageInterval)
            {
                health.TakeDamage(1f);
                damageTickTimer = 0f; 
                
                if (damageOverlay != null) damageOverlay.color = flashColor;
            }

            // Death here depends only on the countdown, not on the health value.
            if (timeLeft <= 0f)
            {
                StartDeathSequence();
            }
        }
        
        // This fade runs outside the in-zone block, so each frame removes a fraction
        // flashSpeed*deltaTime of the remaining tint, about 8% per frame at 60 fps with flashSpeed
        // 5.
        if (damageOverlay != null && damageOverlay.color.a > 0f)
        {
            damageOverlay.color = Color.Lerp(damageOverlay.color, Color.clear, flashSpeed * Time.deltaTime);
        }
    }

    void StartDeathSequence()
    {
        isDying = true;

        if (warningUI != null) warningUI.SetActive(false);

        // Without AnimationDeath the scene loads immediately. Otherwise Update polls
        // HasCompletedFallAnimation.
        if (deathAnim != null)
        {
            deathAnim.StartFall();
        }
        else
        {
            SceneManager.LoadScene(respawnSceneName);
        }
    }

    /// <summary>
    /// Values other than 1 to 3 leave the previous interval unchanged.
    /// </summary>
    void UpdateRadiationInterval()
    {
        switch (levelRadiation)
        {
            case 1: currentDamageInterval = 0.25f; break;
            case 2: currentDamageInterval = 0.1f; break;
            case 3: currentDamageInterval = 0f; break;
        }
    }
}
