/*
 * Turns a box trigger into water that switches a player's SwimmingController into and out of
 * swimming. Entering or staying with the collider's bottom at or below the surface calls
 * EnterWater. Each stay callback also refreshes the surface height and a timestamp. FixedUpdate
 * calls ExitWater once no stay has been recorded for more than 0.15 seconds, so short gaps between
 * stay callbacks don't end swimming.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

[RequireComponent(typeof(BoxCollider))]
public class WaterVolume : MonoBehaviour
{
    [Header("Settings")]
    [SerializeField] public Volume _hdrpVolume;
    [SerializeField] BoxCollider _boxCollider;
    public float surfaceYOffset = 0f;

    /// <summary>
    /// Surface height is the top of the box bounds plus surfaceYOffset; a box topping out at y 3
    /// with offset -0.2 gives 2.8.
    /// </summary>
    public float WaterSurfaceY => _boxCollider.bounds.max.y + surfaceYOffset;

    SwimmingController currentSwimmer;

    float lastStayTime;

    void Awake()
    {
        if (_boxCollider == null)
            _boxCollider = GetComponent<BoxCollider>();
        // Forced to trigger so the enter and stay callbacks fire instead of the box blocking the
        // player.
        _boxCollider.isTrigger = true;
    }

    void FixedUpdate()
    {
        if (currentSwimmer != null)
        {
            if (Time.time - lastStayTime > 0.15f) // trigger not stayed for 0.15 sec
            {
                currentSwimmer.ExitWater();
                currentSwimmer = null;
            }
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag("Player")) return;

        SwimmingController sc = other.GetComponentInParent<SwimmingController>();
        TryEnter(sc, other);
    }

    void OnTriggerStay(Collider other)
    {
        if (!other.CompareTag("Player")) return;

        var sc = other.GetComponentInParent<SwimmingController>();
        if (sc != null)
        {
            currentSwimmer = sc;
            lastStayTime = Time.time;

            // A controller that is already swimming is not entered again, but the surface height
            // is still pushed on every stay.
            if (!sc.IsSwimming)
            {
                if (other.bounds.min.y <= WaterSurfaceY)
                {
                    sc.EnterWater(WaterSurfaceY);
                }
            }
            // keep updated for wave etc
            sc.UpdateWaterSurfaceY(WaterSurfaceY);
        }
    }

    void TryEnter(SwimmingController sc, Collider other)
    {
        if (sc != null)
        {
            if (other.bounds.min.y <= WaterSurfaceY)
            {
                currentSwimmer = sc;
                lastStayTime = Time.time;
                sc.EnterWater(WaterSurfaceY);
            }
        }
    }

    private void SetFogActive(bool state)
    {
        if (_hdrpVolume == null) return;

        if (_hdrpVolume.profile.TryGet<Fog>(out Fog fog))
        {
            fog.active = state;
        }
    }
}
