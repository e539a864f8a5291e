/*
 * Plays a three-stage death sequence on the player. StartFall blocks movement, plays two clips,
 * slows time to 0.3 and shows a white flash. Update then pitches the transform backward, rolls it
 * onto its side and fades a black overlay in, with fallStep selecting the stage.
 * HasCompletedFallAnimation reports when that fade is nearly done, and ResetFall undoes the state.
 * Awake fetches the controller and Start creates the AudioSource, so StartFall depends on both
 * having run.
 */
using UnityEngine;
using Unity.Cinemachine;
using UnityEngine.UI;
using UnityEngine.Audio;

public class AnimationDeath : MonoBehaviour
{
    [Header("Cinemachine Settings")]
    public CinemachineImpulseSource impulseSource;

    [Header("Visual Effects")]
    public CanvasGroup overlayCanvasGroup;
    public Image overlayImage;
    
    [Header("Sound Effects")]
    private AudioSource audioSource;
    public AudioClip deathClip;
    public AudioClip melodieDeathClip;
    public AudioMixerGroup audioMixerGroup;

    public float fallSpeed = 120f;
    public float rollSpeed = 150f;
    public float shakeForce = 0.5f;
    public float flashFadeSpeed = 2f;
    public float blackFadeSpeed = 0.5f;

    private PlayerController controller;
    private float currentAngleX = 0f;
    private float currentAngleZ = 0f;
    private Vector3 startAngle;
    private bool isFalling = false;
    /// <summary>
    /// 0 is idle, 1 pitches back, 2 rolls, 3 fades to black; Update acts only on 1 to 3.
    /// </summary>
    private int fallStep = 0;

    public bool IsFalling => isFalling;

    public bool HasCompletedFallAnimation
    {
        get
        {
            // With no overlay assigned, reaching stage 3 alone counts as complete.
            return fallStep >= 3 && (overlayCanvasGroup == null || overlayCanvasGroup.alpha >= 0.98f);
        }
    }

    private void Awake()
    {
        controller = GetComponent<PlayerController>();
    }

    private void Start()
    {
        audioSource = gameObject.AddComponent<AudioSource>();
        audioSource.outputAudioMixerGroup = audioMixerGroup;
    }

    public void StartFall()
    {
        // Repeated calls during a fall do nothing, so startAngle is not recaptured from a
        // half-tilted pose.
        if (!isFalling)
        {
            isFalling = true;
            Gun.leGunPasEstActifAttentionLesFilles = true;
            audioSource.PlayOneShot(melodieDeathClip);
            audioSource.PlayOneShot(deathClip);
            controller.playerCantMove = true;
            controller.GetComponent<PlayerAudio>().StopAllSounds();
            fallStep = 1;
            // Update adds offsets to this captured orientation each frame instead of accumulating
            // onto the live rotation.
            startAngle = transform.eulerAngles;
            currentAngleX = 0f;
            currentAngleZ = 0f;
            // Stage 1 uses unscaled time, so it runs at full speed; stage 2 uses scaled time and
            // so plays at 0.3 speed until stage 3 restores 1.
            Time.timeScale = 0.3f;
            
            if (overlayCanvasGroup != null)
            {
                if (overlayImage != null) overlayImage.color = Color.white;
                overlayCanvasGroup.alpha = 1f;
            }

            if (impulseSource != null)
            {
                impulseSource.GenerateImpulse(Vector3.down * shakeForce);
            }
        }
    }

    public void ResetFall()
    {
        isFalling = false;
        fallStep = 0;
        // All angles are zeroed, not restored to startAngle, so yaw also returns to 0.
        transform.eulerAngles = Vector3.zero;
        
        if (overlayCanvasGroup != null)
        {
            overlayCanvasGroup.alpha = 0f;
            if (overlayImage != null) overlayImage.color = Color.clear;
        }

        controller.playerCantMove = false;
        Time.timeScale = 1f;
        Gun.leGunPasEstActifAttentionLesFilles = false;
    }

    void Update()
    {
        // A zero fallSpeed would also leave stage 1 unable to ever reach -60 degrees.
        if (fallSpeed == 0) return; // Empêche le gel anormal de l'état

        if (fallStep == 1)
        {
            // Example: 120 degrees per real second reaches -60 after 0.5 s.
            currentAngleX -= fallSpeed * Time.unscaledDeltaTime;
            if(overlayCanvasGroup != null && overlayImage != null)
            {
                // The white check limits this fade to the flash. At flashFadeSpeed 2 the alpha
                // drops from 1 to 0 in the same 0.5 s.
                if (overlayCanvasGroup.alpha > 0f && overlayImage.color == Color.white)
                {
                    overlayCanvasGroup.alpha -= flashFadeSpeed * Time.unscaledDeltaTime;
                }
            }
            
            if (currentAngleX <= -60f)
            {
                fallStep = 2;
                if (impulseSource != null)
                {
                    impulseSource.GenerateImpulse(Random.insideUnitSphere * (shakeForce * 0.5f));
                }
            }

            transform.eulerAngles = new Vector3(startAngle.x + currentAngleX, startAngle.y, startAngle.z);
        }

        if (fallStep == 2)
        {
            // Example: at timeScale 0.3, rollSpeed 150 gives 45 degrees per real second, so the
            // roll to -90 takes about 2 s while X eases back from -60 toward 0.
            currentAngleX = Mathf.MoveTowards(currentAngleX, 0f, fallSpeed * 0.8f * Time.deltaTime);
            currentAngleZ = Mathf.MoveTowards(currentAngleZ, -90f, rollSpeed * Time.deltaTime);
            
            // MoveTowards stops exactly on -90, so this test is reached rather than skipped.
            if (currentAngleZ <= -90f)
            {
                fallStep = 3;
                if (impulseSource != null)
                {
                    impulseSource.GenerateImpulse(Vector3.right * (shakeForce * 1.2f));
                }
            }

            transform.eulerAngles = new Vector3(startAngle.x + currentAngleX, startAngle.y, startAngle.z + currentAngleZ);
        }

        if (fallStep == 3)
        {
            Time.timeScale = 1f;
            
            if (overlayCanvasGroup != null)
            {
                if (overlayImage != null) overlayImage.color = Color.black;
                // Starting from an alpha near 0 left by the flash, 0.5 per unscaled second reaches
                // 0.98 in about 2 s.
                overlayCanvasGroup.alpha = Mathf.MoveTowards(overlayCanvasGroup.alpha, 1f, blackFadeSpeed * Time.unscaledDeltaTime);
            }
        }
    }
}
