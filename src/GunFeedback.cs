/*
 * Plays a gun's shot and reload feedback. Clips go through a GunSoundManager found in the parents,
 * and each shot briefly flashes a point light and emits one shell particle. Gun calls DoFeedbacks
 * on each shot and reloadShootSound when a reload starts.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;

public class GunFeedback : MonoBehaviour
{
    [Header("Visual Effects")]

    [Tooltip("La lumiere (Point Light)")]
    [SerializeField] private Light muzzleFlashLight;
    [Tooltip("Duree du flash")]
    [SerializeField] private float flashDuration = 0.05f;
    [SerializeField] private float muzzleFlashIntensity;

    private Coroutine flashCoroutine;

    [Header("Shell Ejection (Optimized)")]
    [Tooltip("Assigne ici le Particle System cree sur ton arme")]
    [SerializeField] private ParticleSystem shellParticles;

    [Header("Audio")]
    [SerializeField, Range(0, 1)] private float volume = 0.5f;
    [SerializeField] private AudioClip shootSound;
    [SerializeField] private AudioClip reloadSound;
    private GunSoundManager soundManager; 
    
    void Start()
    {
        if (muzzleFlashLight != null)
        {
            muzzleFlashLight.enabled = false;
        }
        // Start needs a child at FirePoint/Point Light, and that light replaces whatever light was
        // assigned in the inspector.
        soundManager = GetComponentInParent<GunSoundManager>();

        // On récupère la lumière même si ils sont inactif dans la hierarchy 
        muzzleFlashLight = transform
            .Find("FirePoint/Point Light")
            .gameObject.GetComponent<Light>();
        muzzleFlashLight.enabled = false;
    }

    void Update() { }

    public void DoFeedbacks()
    {
        // Needs a GunSoundManager among the parents, found in Start, so Start must have run first.
        soundManager.PlaySoundGun(shootSound, volume);

        // Restarting the routine keeps the light on during rapid fire until flashDuration after
        // the latest shot.
        if (flashCoroutine != null)
            StopCoroutine(flashCoroutine);

        flashCoroutine = StartCoroutine(MuzzleFlashRoutine());

        if (shellParticles != null)
        {
            shellParticles.Emit(1);
        }
    }

    public void reloadShootSound()
    {
        soundManager.reloadShootSound(reloadSound, volume);
    }

    IEnumerator MuzzleFlashRoutine()
    {
        if (muzzleFlashLight != null)
        {
            muzzleFlashLight.enabled = true;
            // Intensity varies by ±20% per shot: 10 gives a value from 8 to 12.
            muzzleFlashLight.intensity = muzzleFlashIntensity * Random.Range(0.8f, 1.2f);
        }

        yield return new WaitForSeconds(flashDuration);

        if (muzzleFlashLight != null) muzzleFlashLight.enabled = false;
       
    }
}
