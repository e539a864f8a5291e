/*
 * Tracks player health. Damage arrives from contact with objects whose tag is in damageTags and
 * that carry a DamageDealer, or from direct TakeDamage and TakeDrowningDamage calls. A normal hit
 * shakes the camera, starts a brief invincibility window and restarts a delayed regeneration
 * coroutine. Reaching zero sets isDead and calls Die, which resets the spawner and grapple,
 * removes qtemanager components, ends any QTE and starts the AnimationDeath fall. Revive clears
 * isDead, refills health and moves the player to checkpointActuel.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.Rendering;

public class PlayerHealth : MonoBehaviour
{
    [Header("Health Settings")]
    public float maxHealth = 100f;
    public float currentHealth;
    public float invincibilityDuration = 0.5f;

    [Header("Regen Settings (COD Style)")]
    public float regenDelay = 5f; // Secondes avant de commencer à se soigner
    public float regenRate = 20f;  // HP par seconde
    /// <summary>
    /// Kept so the latest regeneration can be stopped when new damage arrives.
    /// </summary>
    private Coroutine regenCoroutine;

    [Header("Visuals (Vignette)")]
    public Volume globalVolume;
    
    [Header("Collision Config")]
    public List<string> damageTags = new List<string> { "Enemy", "Trap" };

    [Header("Respawn & Puzzles")]
    [Tooltip("Glisse ici le déclencheur de ta porte pour le réinitialiser à la mort")]
    public DeclencheurPorte declencheurPorte;
    
    [Tooltip("L'endroit où le joueur doit réapparaître")]
    public Transform checkpointActuel;

    private bool isInvincible = false;
    private bool isDead = false;
    
    public bool IsDead
    {
        get { return isDead; }
    }

    private CinemachineImpulseSource impulseSource;
    private void Start()
    {
        currentHealth = maxHealth;
        impulseSource = GetComponent<CinemachineImpulseSource>();
    }

    private void Update()
    {
        // Debug
        if (UnityEngine.InputSystem.Keyboard.current != null && UnityEngine.InputSystem.Keyboard.current.mKey.wasPressedThisFrame)
        {
            // Pressing M zeroes health; the check below then handles death in the same frame.
            currentHealth = 0;
        }

        // Catches health reaching zero through other paths. The isDead flag makes Die run once per
        // death even though this runs every frame.
        if (!isDead && currentHealth <= 0)
        {
            currentHealth = 0f;
            isDead = true;
            Die();
        }
        UpdateBloodEffect();
    }

    /// <summary>
    /// Stay callbacks repeat while contact lasts, so damage recurs once per invincibility window.
    /// Example: a 10-damage enemy with a 0.5 s window deals 20 per second.
    /// </summary>
    private void OnCollisionStay(Collision col) { HandleDamage(col.gameObject); }
    private void OnTriggerStay(Collider other) { HandleDamage(other.gameObject); }

    private void HandleDamage(GameObject obj)
    {
        if (isInvincible || isDead) return;

        if (damageTags.Contains(obj.tag))
        {
            if (obj.TryGetComponent(out DamageDealer damageDealer))
            {
                TakeDamage(damageDealer.damageAmount);
            }
        }
    }

    public void TakeDamage(float amount)
    {
        // Direct callers go through the same invincibility and death checks as contact damage.
        if (isInvincible || isDead) return;
        
        currentHealth -= amount;

        if (impulseSource != null)
        {
            impulseSource.GenerateImpulse();
        }

        // Annuler la régénération si le joueur prend un coup
        if (regenCoroutine != null) StopCoroutine(regenCoroutine);

        if (currentHealth <= 0)
        {
            currentHealth = 0;
            isDead = true;
            Die();
        }
        else
        {
            // Every survived hit restarts invincibility and the regeneration delay.
            StartCoroutine(InvincibilityRoutine());
            // Démarrer le minuteur de régénération
            regenCoroutine = StartCoroutine(RegenerationRoutine());
            
            if (DamageBloodHandler.instance != null)
            {
                DamageBloodHandler.instance.AddDamage(amount);

                DamageBloodHandler.instance.StartAnimation(transform.position);
            }
        }
    }

    public void TakeDrowningDamage(float amount)
    {
        // Drowning skips invincibility, camera shake and blood, so each call lowers health.
        if (isDead) return;

        currentHealth -= amount;

        // Annuler la régénération pendant la noyade
        if (regenCoroutine != null) StopCoroutine(regenCoroutine);

        if (currentHealth <= 0)
        {
            currentHealth = 0;
            isDead = true;
            Die();
        }
        else
        {
            // Each tick restarts the delay, so healing begins only regenDelay after the last tick.
            regenCoroutine = StartCoroutine(RegenerationRoutine());
        }
    }
    

    public void Revive()
    {
        // Réinitialiser le grappin pour éviter le bug du doigt coupé
        GetComponent<GrappleSystem>().ResetGrapple();
        isDead = false;
        if (Spawner.Instance != null)
        {
            Spawner.Instance.StartSpawning();
        }

        // On remet la vie au max
        currentHealth = maxHealth;

        // On téléporte le joueur à sa position de départ si elle a été définie
        if (checkpointActuel != null)
        {
            // Sécurité pour le CharacterController (il ne se téléporte pas toujours bien s'il est actif)
            CharacterController cc = GetComponent<CharacterController>();
            if (cc != null) cc.enabled = false;
            transform.position = checkpointActuel.position;
            if (cc != null) cc.enabled = true;
        }
    }

    private IEnumerator InvincibilityRoutine()
    {
        isInvincible = true;
        // WaitForSeconds uses scaled time, so a changed time scale stretches or shrinks this
        // window.
        yield return new WaitForSeconds(invincibilityDuration);
        isInvincible = false;
    }

    private IEnumerator RegenerationRoutine()
    {
        // 1. On attend le délai de sécurité (5 secondes)
        yield return new WaitForSeconds(regenDelay);

        // 2. On remonte doucement
        while (currentHealth < maxHealth)
        {
            // Example: at 20 HP per second, going from 40 to 100 takes 3 s after the 5 s delay.
            currentHealth += regenRate * Time.deltaTime;
            // Stops the last frame from overshooting maxHealth, which ends the loop.
            currentHealth = Mathf.Min(currentHealth, maxHealth);
            yield return null;
        }
    }

    private void UpdateBloodEffect()
    {
    }

    public void Die()
    {
        // Zeroes health itself, since Die is public and may be called without going through
        // damage.
        currentHealth = 0f;
        if (Spawner.Instance != null)
        {
            Spawner.Instance.ResetSpawner();
        }
        GetComponent<GrappleSystem>().ResetGrapple();
        // Removes every qtemanager component on this object, not just the first.
        foreach (var s in GetComponents<qtemanager>())
        {
            Destroy(s);
        }
        PlayerController controller = GetComponent<PlayerController>();
        if (controller != null && controller.IsInQTE())
        {
            controller.StopQTE();
        }
        // The fall animation runs only if an AnimationDeath component is present.
        if(GetComponent<AnimationDeath>() != null)
        {
            GetComponent<AnimationDeath>().StartFall();
        }
    }
}
