/*
 * Drives an HDRP spotlight with a draining battery, a flickering reserve phase and optional
 * distance-based intensity. The FlashLight input toggles the light, but is refused with a click
 * when the battery is empty and the light is off. Each frame Update drains or recharges the
 * battery, runs the reserve flicker, and, when changeIntensity is set, retargets intensity from
 * raycasts. Reaching zero charge while lit starts reserve mode, where lightDimmer flips at random
 * intervals until reserveDuration runs out and the light shuts off. Any recharge while off ends
 * reserve mode.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.HighDefinition;

public class FlashLight : MonoBehaviour
{
    [Header("Réglages Flashlight")]
    public float intensiteLumen = 40000f;
    public float coneVisibility = 0.005f;

    [Header("Light Intensity")]
    public float intensityMultiplier = 0.02f;
    public float smoothSpeed = 5f;
    public float distanceSeuil = 50f;
    
    [SerializeField] private float distanceBias = 2f;
    [Header("Settings")]
    [SerializeField] public FlashlightSettings settings;

    [Header("Audio")]
    [SerializeField] private AudioClip[] clips;
    
    private InputAction flashLightAction;
    private HDAdditionalLightData hdLightData;
    private Light lightComponent;
    private AudioSource audioSource;
    
    public bool changeIntensity = false;

    /// <summary>
    /// Kept within 0 to settings.maxBattery by HandleBattery; filled in Awake when settings is
    /// assigned.
    /// </summary>
    [SerializeField]public float currentBattery;
    private float flashingTimer;
    private float currentReserveTimer;
    /// <summary>
    /// Set when charge reaches zero while lit; cleared when the light shuts off or gains any charge
    /// while off.
    /// </summary>
    public bool isInReserveMode = false;
    
    [SerializeField] private Transform raycastOrigin;
    [SerializeField] private LayerMask raycastMask;


    void Awake()
    {
        lightComponent = GetComponent<Light>();
        hdLightData = GetComponent<HDAdditionalLightData>();
        audioSource = GetComponent<AudioSource>();

        // Taken from the global action asset; OnDestroy removes the handler so the action no
        // longer calls into this component.
        flashLightAction = InputSystem.actions.FindAction("FlashLight");
        if (flashLightAction != null)
        {
            flashLightAction.performed += OnLightPerformed;
        }

        if (settings != null)
        {
            currentBattery = settings.maxBattery;
        }
    }

    void Start()
    {
        ConfigurationHdrp();
    }

    void ConfigurationHdrp()
    {
        if (hdLightData != null && settings != null)
        {
            hdLightData.volumetricDimmer = coneVisibility;
            hdLightData.lightDimmer = 1f;
            lightComponent.intensity = intensiteLumen;
            // Inner cone one degree narrower than the outer, floored at zero: a 30° spot gets 29°.
            lightComponent.innerSpotAngle = Mathf.Max(0f, lightComponent.spotAngle - 1f);
        }
    }

    void Update()
    {
        // Without settings, no battery, flicker or intensity logic runs.
        if (settings == null) return;

        HandleBattery();
        HandleFlashing(); 
        if (changeIntensity)
        {
            HandleIntensity();
        }
    }

    void HandleFlashing()
    {
        if (lightComponent.enabled && isInReserveMode)
        {
            currentReserveTimer -= Time.deltaTime;
            flashingTimer -= Time.deltaTime;

            if (flashingTimer <= 0f)
            {
                // A dimmer above 0.1 counts as on; the step flips it between 0 and 1.
                bool isCurrentlyOn = hdLightData.lightDimmer > 0.1f;
                hdLightData.lightDimmer = isCurrentlyOn ? 0f : 1f;

                flashingTimer = Random.Range(settings.minFlashDelay, settings.maxFlashDelay);

                // The clip plays only on on-to-off flips, and only when at least two clips are
                // assigned.
                if (isCurrentlyOn && audioSource != null && clips.Length > 1)
                {
                    audioSource.PlayOneShot(clips[1], 1f);
                }
            }

            if (currentReserveTimer <= 0f)
            {
                TurnOffLightCompletely();
            }
        }
        else if (lightComponent.enabled && !isInReserveMode)
        {
            // Outside reserve mode the dimmer is held at 1, so a flicker left at 0 doesn't
            // persist.
            hdLightData.lightDimmer = 1f;
        }
    }

    void HandleBattery()
    {
        if (lightComponent.enabled)
        {
            if (currentBattery > 0f)
            {
                currentBattery -= settings.drainSpeed * Time.deltaTime;
            }
            
            // The !isInReserveMode check stops the reserve timer from being reset every frame
            // while the charge stays at 0.
            if (currentBattery <= 0f && !isInReserveMode)
            {
                currentBattery = 0f;
                StartReserveMode();
            }
        }
        else
        {
            // While off, charge grows by gainSpeed per second, e.g. gainSpeed 5 over 0.2 s adds 1,
            // and any positive charge ends reserve mode.
            currentBattery += settings.gainSpeed * Time.deltaTime;
            if (currentBattery > 0f)
            {
                isInReserveMode = false;
                hdLightData.lightDimmer = 1f;
            }
        }
        
        currentBattery = Mathf.Clamp(currentBattery, 0f, settings.maxBattery);
    }

    void StartReserveMode()
    {
        isInReserveMode = true;
        currentReserveTimer = settings.reserveDuration;
        // Zero makes the first flicker happen on the next HandleFlashing call.
        flashingTimer = 0f; 
    }

    void TurnOffLightCompletely()
    {
        lightComponent.enabled = false;
        isInReserveMode = false;
        hdLightData.lightDimmer = 1f;
        
        if (audioSource != null && clips.Length > 0)
        {
            audioSource.PlayOneShot(clips[0], 0.7f);
        }
    }


    void HandleIntensity()
    {
        // éclaire à l'infinit si rien trouvé
        float intensiteTarget = intensiteLumen;
        float minDistanceFound = float.MaxValue;
        bool hitFound = false;

        // A 6×6 grid of rays with offsets -1, -0.6, -0.2, 0.2, 0.6 and 1, each scaled by 10% of
        // spotAngle, so a 50° spot samples yaw and pitch from -5° to +5°.
        int numRays = 6;
        float angleOffset = lightComponent.spotAngle * 0.1f;
        float distanceFactor = 1f;
        for (int x = 0; x < numRays; x++)
        {
            for (int y = 0; y < numRays; y++)
            {
                float offsetX = (numRays == 1) ? 0f : ((float)x / (numRays - 1) - 0.5f) * 2f;
                float offsetY = (numRays == 1) ? 0f : ((float)y / (numRays - 1) - 0.5f) * 2f;

                float yawAngle = offsetX * angleOffset;
                Quaternion rayRotation = Quaternion.Euler(offsetY * angleOffset, yawAngle, 0f);

                
                Vector3 rayDirection = transform.rotation * rayRotation * Vector3.forward;

                RaycastHit hit;
                
                // Only the nearest non-trigger hit across the grid is kept.
                if (Physics.Raycast(raycastOrigin.position, rayDirection, out hit, Mathf.Infinity, raycastMask, QueryTriggerInteraction.Ignore))
                {
                    if (!hit.collider.isTrigger)
                    {
                        hitFound = true;
                        if (hit.distance < minDistanceFound)
                        {
                            minDistanceFound = hit.distance;
                        }
                    }
                }
            }
        }

        if (hitFound)
        {
            distanceFactor = intensityMultiplier * minDistanceFound;
            // With defaults and nearest hit d, the target is 40000 · d/(d+50) · 0.02·d. For d = 10
            // that is about 1333, for d = 50 it is 20000, and with no hit it stays intensiteLumen.
            intensiteTarget = intensiteLumen * minDistanceFound / (minDistanceFound + distanceSeuil) * distanceFactor;
        }
        
        // Eases toward the target by deltaTime·smoothSpeed per frame, about 8% at 60 fps with
        // smoothSpeed 5.
        lightComponent.intensity = Mathf.Lerp(lightComponent.intensity, intensiteTarget, Time.deltaTime * smoothSpeed);
    }
    
    void OnLightPerformed(InputAction.CallbackContext context)
    {
        // An empty, unlit flashlight plays the click but stays off; a lit one in reserve can still
        // be switched off.
        if (currentBattery <= 0f && !lightComponent.enabled)
        {
            if (audioSource != null && clips.Length > 0)
            {
                audioSource.PlayOneShot(clips[0], 0.7f);
            }
            return;
        }

        lightComponent.enabled = !lightComponent.enabled;

        if (!lightComponent.enabled)
        {
            // Resets a dimmer left at 0 by a flicker, so the next switch-on starts bright.
            hdLightData.lightDimmer = 1f;
        }

        if (audioSource != null && clips.Length > 0)
        {
            audioSource.PlayOneShot(clips[0], 0.7f);
        }
    }

    private void OnDestroy()
    {
        if (flashLightAction != null)
        {
            flashLightAction.performed -= OnLightPerformed;
        }
    }
}
