using UnityEngine;

/// <summary>
/// Triggered by Projectile when a Smoke grenade detonates.
/// </summary>
public class SmokeEffect : MonoBehaviour, IGrenadeEffect
{
    [Header("Smoke Settings")]
    [SerializeField] private float smokeDuration = 6f;
    [SerializeField] private float smokeRadius = 10f;

    public void OnDetonate(Vector3 position)
    {
    }

    /// <summary>
    /// Editor-only view of smokeRadius, drawn while selected; a radius of zero or less draws
    /// nothing.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        if (smokeRadius > 0f)
        {
            Gizmos.color = new Color(0.5f, 0.5f, 0.5f, 0.2f);
            Gizmos.DrawSphere(transform.position, smokeRadius);
        }
    }
}
