/*
 * Plays a knockdown after an explosion as one coroutine. It blocks movement, flashes white, plays
 * a ringing clip, enables HDRP depth of field and pushes the rigidbody away from the blast. The
 * body then tilts in the air, drops over a fixed 0.4 s, lies stunned with pulsing blur, and rises
 * while the blur clears, after which controls and blur are switched off. isRecovering blocks
 * overlapping sequences, and each blur step is skipped when Awake found no depth-of-field
 * override.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition; // Requis pour le Depth of Field
using UnityEngine.UI;

public class PlayerExplosionRecovery : MonoBehaviour
{
    [Header("Composants")]
    [SerializeField] private Volume globalVolume;
    [SerializeField] private Image flashImage;
    [SerializeField] private AudioClip ringingSound; // Le son d'oreilles qui sifflent

    [Header("Réglages de l'Explosion")]
    [SerializeField] private float knockbackForce = 40f;
    [SerializeField] private float airDuration = 0.3f;

    [Header("Réglages de la Chute")]
    [SerializeField] private float impactTiltAngle = -15f;
    [SerializeField] private float fallAngleX = 60f; 
    [SerializeField] private float fallDuration = 1.5f; 
    [SerializeField] private float recoveryDuration = 2.5f;

    private Rigidbody rb;
    private AudioSource audioSource;
    private UnityEngine.Rendering.HighDefinition.DepthOfField dof;
    private PlayerController movementController;
    
    private bool isRecovering = false;

    private void Awake()
    {
        rb = GetComponent<Rigidbody>();
        movementController = GetComponent<PlayerController>();
        
        // On ajoute une source audio dynamiquement pour le sifflement d'oreilles
        audioSource = gameObject.AddComponent<AudioSource>();
        // Play later uses this clip; with none assigned, the ringing step is skipped.
        audioSource.clip = ringingSound;
        audioSource.playOnAwake = false;

        // Takes the depth-of-field override from the volume profile once.
        if (globalVolume != null && globalVolume.profile.TryGet(out UnityEngine.Rendering.HighDefinition.DepthOfField tempDof))
        {
            dof = tempDof;
        }
    }

    public void TriggerExplosionEffect(Vector3 explosionPos)
    {
        // An explosion during recovery is ignored entirely, knockback included.
        if (isRecovering) return;
        StartCoroutine(KnockdownRoutine(explosionPos));
    }

    private IEnumerator KnockdownRoutine(Vector3 explosionPos)
    {
        isRecovering = true;

        // 1. On coupe les contrôles
        if (movementController != null) movementController.playerCantMove = true;

        // 2. Flash et Sifflement
        if (flashImage) flashImage.color = new Color(1f, 1f, 1f, 0.9f);
        if (ringingSound) audioSource.Play();

        // 3. Flou flash
        if (dof) dof.active = true;

        // 4. Projection initiale
        Vector3 direction = (transform.position - explosionPos).normalized;
        // Setting y after normalizing leaves a non-unit vector. Example: a blast directly below
        // gives (0, 0.5, 0) and an upward impulse of 20; a level blast gives about 44.7.
        direction.y = 0.5f; 
        if (rb != null) rb.AddForce(direction * knockbackForce, ForceMode.Impulse);

        // 5. Phase AIR
        Quaternion startRot = transform.rotation;
        // Keeps the current yaw, pitches to impactTiltAngle and clears any roll.
        Quaternion impactRot = Quaternion.Euler(impactTiltAngle, transform.eulerAngles.y, 0);
        
        float elapsed = 0f;
        while (elapsed < airDuration)
        {
            elapsed += Time.deltaTime;
            float t = (elapsed / airDuration);
            // Smoothstep eases in and out; for example t = 0.5 gives 0.5 and t = 0.25 gives about
            // 0.16.
            float smoothT = t * t * (3f - 2f * t);
            transform.rotation = Quaternion.Slerp(startRot, impactRot, smoothT);
            if (flashImage) flashImage.color = new Color(1f, 1f, 1f, Mathf.Lerp(0.9f, 0.4f, smoothT));
            yield return null;
        }

        // 6. Phase CHUTE SUR LE SOL
        elapsed = 0f;
        Quaternion fallStartRot = transform.rotation;
        // Keeps yaw and targets pitch fallAngleX with a 15 degree roll.
        Quaternion targetGroundRot = Quaternion.Euler(fallAngleX, transform.eulerAngles.y, 15f);
        
        float fallTime = 0.4f;
        while (elapsed < fallTime)
        {
            elapsed += Time.deltaTime;
            float t = (elapsed / fallTime);
            // Squaring t speeds the drop up toward the end.
            float smoothT = t * t; 
            
            transform.rotation = Quaternion.Slerp(fallStartRot, targetGroundRot, smoothT);
            
            if (flashImage) flashImage.color = new Color(1f, 1f, 1f, Mathf.Lerp(0.4f, 0f, t));
            
            yield return null;
        }
        
        // Clears the flash fully however the last frame's timing landed.
        if (flashImage) flashImage.color = new Color(1f, 1f, 1f, 0f);

        // 7. ÉTOURDISSEMENT COUCHÉ (fallDuration)
        float stunTimer = 0f;
        while (stunTimer < fallDuration)
        {
            stunTimer += Time.deltaTime;

            // Flou pulsé pour l’effet “étourdi”
            if (dof)
            {
                // PingPong ranges 0 to 5, so near blur swings between 1 and 6, with a full cycle
                // every 3.3 s or so.
                dof.nearMaxBlur = Mathf.PingPong(Time.time * 3f, 5f) + 1f;
                dof.farMaxBlur = 50f; 
            }

            yield return null;
        }

        // 8. PHASE DE REDRESSEMENT (recoveryDuration)
        elapsed = 0f;
        Quaternion currentRot = transform.rotation;
        // Upright keeps only the yaw, dropping both pitch and roll.
        Quaternion uprightRot = Quaternion.Euler(0f, transform.eulerAngles.y, 0f);

        while (elapsed < recoveryDuration)
        {
            elapsed += Time.deltaTime;
            float t = (elapsed / recoveryDuration);
            float smoothT = t * t * (3f - 2f * t); 

            transform.rotation = Quaternion.Slerp(currentRot, uprightRot, smoothT);

            if (dof) 
            {
                // Blur restarts from fixed values of 4 and 50 rather than the last pulse value.
                dof.nearMaxBlur = Mathf.Lerp(4f, 0f, smoothT);
                dof.farMaxBlur = Mathf.Lerp(50f, 0f, smoothT);
            }
            yield return null;
        }

        if (dof) dof.active = false;
        if (movementController != null) movementController.playerCantMove = false;
        // Cleared last, so a new knockdown can start only after controls are back.
        isRecovering = false;
    }
}
