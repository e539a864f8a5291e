/*
 * Exposes a static instance whose theGameIsPaused flag other scripts write to. Update reads the
 * Pause input before applying the state, so a key press and an outside write, such as the continue
 * button, both pass through the same change check.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.HighDefinition;

/// <summary>
/// Toggles pause on the "Pause" action. It applies the paused or running state when it changes and
/// drives "_UIBlur" on the fullscreen pass material.
/// </summary>
public class PausingHandler : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private Canvas pauseMenuCanvas;
    [SerializeField] private PlayerController playerControllerComponent;
    [SerializeField] private CustomPassVolume volume;

    private FullScreenCustomPass pass;
    private Material mat;
    private Coroutine blurRoutine;

    public static PausingHandler instance;
    public bool theGameIsPaused;
    public float amountBlur;
    public float speedBlur = 0.4f;
    // L'etat deja applique : vrai au depart pour que la premiere frame applique la reprise.
    private bool pauseApplied = true;
    void Start()
    {
        instance = this;
        theGameIsPaused = false;

        // The first custom pass of the volume is taken as the full-screen pass, and its material
        // receives the blur value.
        pass = volume.customPasses[0] as FullScreenCustomPass;
        mat = pass.fullscreenPassMaterial;
    }

    void Update()
    {
        HandlePauseAction();
        HandlePauseMenuDisplay();
    }

    private void HandlePauseAction()
    {
        if(InputSystem.actions.FindAction("Pause").WasPressedThisFrame())
        {
            theGameIsPaused = !theGameIsPaused;
        }
    }

    private void HandlePauseMenuDisplay()
    {
        // Acts only when the flag differs from the last applied state, so the state is applied
        // once per change rather than every frame.
        if (theGameIsPaused == pauseApplied) return;
        pauseApplied = theGameIsPaused;
        if (theGameIsPaused) Pause();
        else Unpause();
    }
    private void Pause()
    {
        pauseMenuCanvas.gameObject.SetActive(true);
        // With the time scale at 0 the blur still animates, because the transition advances on
        // unscaled time.
        Time.timeScale = 0;
        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;
        playerControllerComponent.enabled = false;
        StartBlurTransition(2f, speedBlur);
    }

    private void Unpause()
    {
        pauseMenuCanvas.gameObject.SetActive(false);
        Time.timeScale = 1;
        Cursor.visible = false;
        Cursor.lockState = CursorLockMode.Locked;
        playerControllerComponent.enabled = true;
        StartBlurTransition(0f, speedBlur);
    }

    void StartBlurTransition(float target, float duration)
    {
        // Stopping the running transition keeps two coroutines from writing the value at once. The
        // new one starts from the current amountBlur, so reversing halfway continues from where
        // the blur is.
        if (blurRoutine != null)
            StopCoroutine(blurRoutine);

        blurRoutine = StartCoroutine(BlurTransition(target, duration));
    }

    IEnumerator BlurTransition(float target, float duration)
    {
        float start = amountBlur;
        float t = 0f;

        while (t < duration)
        {
            t += Time.unscaledDeltaTime;
            // Example: start 0, target 2, duration 0.4. After 0.1 s of unscaled time the fraction
            // is 0.25 and amountBlur is 0.5.
            amountBlur = Mathf.Lerp(start, target, t / duration);
            mat.SetFloat("_UIBlur", amountBlur);
            yield return null;
        }

        // Lerp clamps a fraction above 1, and this final write sets the exact target after the
        // loop.
        amountBlur = target;
        mat.SetFloat("_UIBlur", amountBlur);
    }

}
