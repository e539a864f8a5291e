/*
 * Drives a screen blood effect. Each hit raises a target strength, and a timed fade-in, hold and
 * fade-out scales that target into intensity. Every frame, intensity is pushed to a per-instance
 * copy of the image material and to a post-processing Volume weight. StartAnimation begins or
 * restarts the timed cycle, and AddDamage raises the target; while no cycle runs, the target
 * slowly sinks toward zero. ResetEffect clears all of this and destroys the active DamageIndicator
 * objects under the child holding IndicatorInstancier.
 */
using UnityEngine;
using UnityEngine.UI;

public class DamageBloodHandler : MonoBehaviour
{
    [Header("Blood Settings")]
    [SerializeField] private Image bloodImage;
    [SerializeField] private UnityEngine.Rendering.Volume bloodVolume;
    [Range(0, 1)][SerializeField] public float intensity;

    [Header("Animation Settings")]
    [SerializeField] private float apparitionDuration;
    [SerializeField] private float inBetweenDuration;
    [SerializeField] private float disparitionDuration;

    private float timer;
    private bool animating;

    private GameObject indicatorCanvas;

    public static DamageBloodHandler instance;
    
    private void Start()
    {
        instance = this;
        
        // Copying the material keeps the SetFloat and SetVector calls on this image from changing
        // the shared asset or other images that use it.
        bloodImage.material = Instantiate(bloodImage.material);
        bloodImage.color = Color.white;
        
        // GetComponentInChildren also searches this object itself; ResetEffect uses the found
        // object as the parent of spawned indicators.
        indicatorCanvas = GetComponentInChildren<IndicatorInstancier>().transform.gameObject;
    }

    private void Update()
    {
        // Runs before Animate, so the pushed value is the one Animate computed on the previous
        // frame.
        HandleBloodIntensity();

        if(animating)
        {
            Animate();
        }
        // Not an else: on the frame Animate ends the cycle, this decay also runs. At 0.05 per
        // second, a target of 0.3 takes 6 seconds to reach 0, and intensity itself is not changed
        // here.
        if(!animating)
        {
            targetIntensity = Mathf.MoveTowards(targetIntensity, 0, Time.deltaTime * 0.05f);
        }
    }

    private void HandleBloodIntensity()
    {
        bloodImage.color = Color.white;
        bloodImage.material.SetFloat("_Intensity", intensity);
        bloodVolume.weight = intensity;
    }


    public void StartAnimation(Vector2 position)
    {
        animating = true;
        timer = 0;

        // The blood centre moves only when intensity is exactly 0, so a hit during a visible
        // effect keeps the current position.
        if (intensity == 0)
        {
            bloodImage.material.SetVector("_Position", position);
        }
    }

    public void Animate()
    {
        timer += Time.deltaTime;
        float factor;

        // Example with durations 0.5, 1 and 0.5: at timer 0.25 the factor is 0.5, from 0.5 to 1.5
        // it is 1, at 1.75 it is 1 - 0.25/0.5 = 0.5, and from 2 the cycle ends. A zero duration
        // skips its phase without dividing by zero.
        if (timer < apparitionDuration)
        {
            // Temps d'apparition
            factor = timer / apparitionDuration;
        }
        else if (timer < apparitionDuration + inBetweenDuration)
        {
            // Temps pendant l'apparition
            factor = 1f;
        }
        else if (timer < apparitionDuration + inBetweenDuration + disparitionDuration)
        {
            // Temps de disparition
            factor = 1f - ((timer - apparitionDuration - inBetweenDuration) / disparitionDuration);
        }
        else
        {
            // Fin de l'effet
            animating = false;
            timer = 0;
            factor = 0;
            // Clearing the target makes the next hit start again from 0.15.
            targetIntensity = 0f;
        }

        intensity = targetIntensity * factor;
    }

    /// <summary>
    /// Restarts the cycle from the fade-in without changing animating.
    /// </summary>
    public void ResetVisibleBloodTimer()
    {
        timer = 0;
    }
    
    
     public void ResetEffect()
    {
        animating = false;
        intensity = 0;
        timer = 0;
        targetIntensity = 0;
        
        // Supprime tous les indicateurs actifs
        foreach (Transform child in indicatorCanvas.transform)
        {
            // Inactive DamageIndicator children and all other children are kept.
            if (child.GetComponent<DamageIndicator>() != null && child.gameObject.activeSelf)
            {
                Destroy(child.gameObject);
            }
        }
    }

    private float targetIntensity = 0f;

    /// <summary>
    /// Each call adds 0.15, clamped to 1, so seven hits reach the maximum (1.05 clamped).
    /// </summary>
    public void AddDamage(float damageAmount)
    {
        targetIntensity += 0.15f;
        targetIntensity = Mathf.Clamp01(targetIntensity);
    }


}
