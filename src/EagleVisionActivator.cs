/*
 * Toggles an eagle vision effect from the "EagleVision" input action. The custom pass on this
 * object follows the toggle at once, while the Volume weight fades between 0 and 1 over
 * eagleVisionActivationDuration seconds. Each frame, Update reads input, syncs the pass, then
 * advances the fade. isActivating blocks further toggles until a fade completes. The static
 * instance lets other scripts query or cancel the effect.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;

public class EagleVisionActivator : MonoBehaviour
{
    [SerializeField] private Volume eagleVisionVolume;
    private UnityEngine.Rendering.HighDefinition.CustomPassVolume customPassVolume;
    [SerializeField] private float eagleVisionActivationDuration = 1f;
    private float volumeTimer;

    private InputAction activateEagleVisionAction;
    private bool isActivated;
    private bool isActivating;

    public static EagleVisionActivator instance;

    // Start is called before the first frame update
    void Start()
    {
        instance = this;
        activateEagleVisionAction = InputSystem.actions.FindAction("EagleVision");
        
        eagleVisionVolume.weight = 0;
        customPassVolume = gameObject.GetComponent<UnityEngine.Rendering.HighDefinition.CustomPassVolume>();
        volumeTimer = 0;
        isActivated = false;
        isActivating = false;
    }

    // Update is called once per frame
    void Update()
    {
        HandleInput();
        HandleCustomPass();
        EagleVisionActivation();
    }

    public void HandleInput()
    {
        // A press is ignored mid-fade or while the targeting system is zooming, so a toggle cannot
        // reverse a fade halfway.
        if (activateEagleVisionAction.WasPressedThisFrame() && !isActivating && !TargetingSystem.Instance.isZooming)
        {
            isActivating = true;
            isActivated = !isActivated;
        }
    }

    private void HandleCustomPass()
    {
        if (customPassVolume == null) return;

        customPassVolume.enabled = isActivated;
    }

    private void EagleVisionActivation()
    {
        if (isActivated)
        {
            if (eagleVisionVolume.weight >= 1)
            {
                isActivating = false;
                return;
            }
            volumeTimer += Time.deltaTime;
            // Each frame adds deltaTime divided by the duration to the weight. With a 1 s duration
            // and 0.02 s frames, it rises 0.02 per frame and reaches 1 after about 50 frames.
            eagleVisionVolume.weight += Time.deltaTime / eagleVisionActivationDuration;
            if (volumeTimer >= eagleVisionActivationDuration)
            {
                // Once the timer covers the full duration, the weight snaps to its end value and
                // the lock is released.
                eagleVisionVolume.weight = 1f;
                volumeTimer = 0;
                isActivating = false;
                return;
            }
        }
        else
        {
            if (eagleVisionVolume.weight <= 0)
            {
                isActivating = false;
                return;
            }
            volumeTimer += Time.deltaTime;
            eagleVisionVolume.weight -= Time.deltaTime / eagleVisionActivationDuration;
            if (volumeTimer >= eagleVisionActivationDuration)
            {
                eagleVisionVolume.weight = 0f;
                volumeTimer = 0;
                isActivating = false;
            }
        }
    }

    public bool GetIsActivated() => isActivated;

    /// <summary>
    /// Starts a fade-out and holds the input lock until the weight reaches 0.
    /// </summary>
    public void Desactivate()
    {
        isActivating = true;
        isActivated = false;
    }
}
