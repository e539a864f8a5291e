/*
 * Starts the wave sequence once GameManager reports hasSuit. Update launches ShakeThenStartWave a
 * single time. The coroutine plays the alarm and stops the menu music, then repeatedly emits
 * camera impulses and flickers the emergency light for shakeDuration. After that it enables the
 * wave music and the wave manager. Awake keeps one component in the static Instance and destroys
 * the game object of any later duplicate.
 */
using UnityEngine;
using System.Collections;
using Unity.Cinemachine;

public class StartWave : MonoBehaviour
{
    public static StartWave Instance { get; private set; }
    public GameObject waveManager;
    public CinemachineCamera cameraCine;
    public GameObject musiqueMenu;
    public GameObject musiqueWave;

    [Header("Screen Shake")]
   [SerializeField] public CinemachineImpulseSource impulseSource;
    public float shakeForce = 1f;
    public float shakeDuration = 5f;
    public float shakeRepeatRate = 0.15f;

    [Header("Emergency Light")]
    public Light emergencyLight;
    public float flickerSpeed = 0.1f;
    public Color emergencyColor = Color.red;
    private Color originalColor;
    private float originalIntensity;
    private AudioSource alarmAudio;
    /// <summary>
    /// Set before the coroutine starts, so Update never launches the sequence twice.
    /// </summary>
    private bool waveStarted = false;

    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }

    void Start()
    {
        alarmAudio = GetComponent<AudioSource>();
    }

    void Update()
    {
        if (GameManager.Instance.hasSuit && !waveStarted)
        {
            waveStarted = true;
            StartCoroutine(ShakeThenStartWave());
        }
    }

    public void RestoreOriginalColor()
    {
        emergencyLight.color = originalColor;
        emergencyLight.intensity = originalIntensity;
    }

    IEnumerator ShakeThenStartWave()
    {

        // Impulse duration is set to the repeat interval, matching the spacing between
        // GenerateImpulse calls below.
        impulseSource.ImpulseDefinition.ImpulseDuration = shakeRepeatRate;
        alarmAudio.Play();
        musiqueMenu.SetActive(false);
        // The light's original look is captured here, not in Start, so RestoreOriginalColor only
        // has real values after this coroutine has begun.
        originalColor = emergencyLight.color;
        originalIntensity = emergencyLight.intensity;

        float elapsed = 0f;

        while (elapsed < shakeDuration)
        {
            // Strength follows half a sine wave: 0 at the start, 1 at mid-duration (2.5 s with the
            // default 5 s), and back toward 0 at the end.
            float strength = Mathf.Sin((elapsed / shakeDuration) * Mathf.PI);
            float currentForce = shakeForce * strength;

            Vector3 direction = new Vector3(
                Random.Range(-1f, 1f),
                Random.Range(-0.5f, 0.5f),
                0f
            ) * currentForce;

            impulseSource.GenerateImpulse(direction);

            // The state switches every flickerSpeed of elapsed time. Since elapsed grows in
            // shakeRepeatRate steps, the defaults of 0.15 and 0.1 make some states last two steps.
            bool toggle = Mathf.FloorToInt(elapsed / flickerSpeed) % 2 == 0;
            emergencyLight.color     = toggle ? emergencyColor : originalColor;
            // On phases brighten up to three times the original intensity at peak strength; off
            // phases drop to 20 percent.
            emergencyLight.intensity = toggle ? originalIntensity * (1f + strength * 2f) : originalIntensity * 0.2f;

            yield return new WaitForSeconds(shakeRepeatRate);
            elapsed += shakeRepeatRate;
        }

        // After the shake the light keeps the emergency colour at its original intensity.
        emergencyLight.color     = emergencyColor;
        emergencyLight.intensity = originalIntensity;
        alarmAudio.Stop();
        musiqueWave.SetActive(true);
        waveManager.SetActive(true);
    }
}
