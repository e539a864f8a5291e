/*
 * Watches the player's PlayerHealth every frame and, once health is zero or below, runs a respawn
 * sequence. It starts the AnimationDeath fall, disables PlayerController and stops horizontal
 * motion. It then waits until both the respawn timer reaches respawnDelay and the fall animation
 * has finished. At that point it puts the player back at the stored respawn position and rotation,
 * refills health and re-enables controls. The static isRespawning flag and instance are shared
 * with other scripts, and StartLosing/StopLosing form a separate timed health drain.
 */
using UnityEngine;

public class PlayerRespawnHandler : MonoBehaviour
{
    [Header("Respawn Settings")]
    [SerializeField] private float respawnDelay = 3f;
    
    [Header("Health Point Settings")]
    public float hpLosingDuration = 2.5f;
    private float hpLosingTime = 0;
    
    private Vector3 lastPosition;
    private Quaternion lastRotation;
    
    private Rigidbody playerRigidbody;
    private float respawnTimer;
    
    public static bool isRespawning = false;
    public static PlayerRespawnHandler instance;
    
    void Start()
    {
        instance = this;
        
        lastPosition = transform.position;
        lastRotation = transform.rotation;
        playerRigidbody = GetComponent<Rigidbody>();
    }

    void Update()
    {
        IncrementTimerWhileRespawning();

        // While isRespawning is set, the early return only happens above 100 health, so
        // HandleRespawn keeps running each frame until the sequence itself clears the flag.
        if((GetComponent<PlayerHealth>().currentHealth > 0 && !isRespawning) || (GetComponent<PlayerHealth>().currentHealth > 100 && isRespawning))
            return; // player is not dead and not respawning
        
        HandleRespawn();
    }

    private void IncrementTimerWhileRespawning()
    {
        if(isRespawning)
            respawnTimer += Time.unscaledDeltaTime;
    }
    
    private void HandleRespawn()
    {
        AnimationDeath death = GetComponent<AnimationDeath>();
        
        // gestion de l'animation
        if (death != null && !death.IsFalling)
        {
            death.StartFall();
        }
        
        // gestion des input
        if (GetComponent<PlayerController>().enabled)
        {
            DisablePlayerControls();
        }
        
        // La logique de respawn principale est systematiquement retardee par le dilayer avant respawn
        bool animationDone = (death == null || death.HasCompletedFallAnimation);
        
        // Both gates must pass; with no AnimationDeath component only the delay matters, so
        // respawn happens respawnDelay seconds after controls were disabled.
        if (respawnTimer >= respawnDelay && animationDone)
        {
            // reset de la damage screen
            if (DamageBloodHandler.instance != null)
            {
                DamageBloodHandler.instance.ResetEffect();
            }
            
            if (death != null)
            {
                death.ResetFall();
            }
            
            transform.position = lastPosition;
            transform.rotation = lastRotation;
            
            PlayerHealth playerHealth = GetComponent<PlayerHealth>();
            // Health is refilled before Revive is called, and the timer is cleared so the next
            // death waits the full delay again.
            playerHealth.currentHealth = playerHealth.maxHealth;
            playerHealth.Revive();
            respawnTimer = 0;
            EnablePlayerControls();
        }
    }
    
    private void DisablePlayerControls()
    {
        isRespawning = true;
        GetComponent<PlayerController>().enabled = false;
        
        // Vertical velocity is kept so the body still falls under gravity; only horizontal drift
        // is removed.
        playerRigidbody.linearVelocity = new Vector3(0f, playerRigidbody.linearVelocity.y, 0f);
    }

    private void EnablePlayerControls()
    {
        GetComponent<PlayerController>().enabled = true;
        isRespawning = false;
    }
    
    public void SetRespawnPoint(Vector3 newRespawnPoint)
    {
        lastPosition = newRespawnPoint;
    }
    
    public void SetRespawnRotation(Quaternion newRespawnRotation)
    {
        lastRotation = newRespawnRotation;
    }
    
    public void StartLosing(float damageAmount)
    {
        // Meant to be called every frame while exposed: each call adds one frame's deltaTime, so
        // with hpLosingDuration 2.5 damage lands after 2.5 s of continuous calls, and then the
        // count restarts from zero.
        hpLosingTime += Time.deltaTime;

        if(hpLosingTime >= hpLosingDuration)
        {
            hpLosingTime = 0;
            GetComponent<PlayerHealth>().TakeDamage(damageAmount);
        }
    }
    
    public void StopLosing()
    {
        // Resetting here makes the next exposure wait a full interval before the first damage
        // tick.
        hpLosingTime = 0;
    }
}
