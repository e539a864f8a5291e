using UnityEngine;

/// <summary>
/// On stair-layer ground, cancels gravity's downhill pull and downhill velocity while leaving
/// sideways motion.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class StairAntiSlip : MonoBehaviour
{
    [Header("Layers")]
    [SerializeField] private string stairLayerName = "Stair";

    [Header("Ground Check")]
    [SerializeField] private Transform groundCheck;
    [SerializeField] private float castRadius = 0.25f;
    [SerializeField] private float castDistance = 0.6f;

    [Header("Slope")]
    [Range(0f, 89f)]
    [SerializeField] private float maxSlopeAngle = 60f;

    [Header("Tuning")]
    [SerializeField] private float antiSlipStrength = 1f;
    [SerializeField] private float extraDragOnStairs = 0f;
    [Range(0f, 1f)]
    [SerializeField] private float minUpDotForGround = 0.6f;

    private Rigidbody _rb;
    private int _stairLayer;
    private int _stairMask;
    private float _baseLinearDamping;

    private void Awake()
    {
        _rb = GetComponent<Rigidbody>();

        _stairLayer = LayerMask.NameToLayer(stairLayerName);
        _stairMask = 1 << _stairLayer;

        // Captured once; it is written back every step off stairs, overriding other runtime
        // changes to linearDamping.
        _baseLinearDamping = _rb.linearDamping;

        if (groundCheck == null)
            groundCheck = transform;
    }

    private void FixedUpdate()
    {
        // Only "detect" when we're actually on Stair layer (ground cast restricted to stair mask)
        Vector3 normal;
        bool onStairs = TryGetStairsGround(out normal);

        if (!onStairs)
        {
            // Optional: restore base drag when not on stairs
            _rb.linearDamping = _baseLinearDamping;
            return;
        }

        // Extra drag only when on stairs
        _rb.linearDamping = _baseLinearDamping + extraDragOnStairs;

        // normal = ground normal (not "slope angle")
        float slopeAngle = Vector3.Angle(normal, Vector3.up);
        // Beyond maxSlopeAngle there is no brake, though the extra drag above still applies.
        if (slopeAngle > maxSlopeAngle)
            return;

        // Gravity projected on the slope plane = the natural slide direction
        // Example: on a 30 degree surface the slide vector is 9.81 × sin 30 ≈ 4.9 m/s² downhill;
        // at antiSlipStrength 1 the brake cancels it exactly.
        Vector3 slide = Vector3.ProjectOnPlane(Physics.gravity, normal);

        // Virtual "brake" (pseudo friction) along the slide direction (no Physics Material involved)
        _rb.AddForce(-slide * antiSlipStrength, ForceMode.Acceleration);

        // Push into the surface to keep contact and avoid bounces on steps
        _rb.AddForce(-normal * 5f, ForceMode.Acceleration);

        // Kill sliding velocity only (do not brake lateral movement), preserves horizontal velocity
        if (slide.sqrMagnitude > 0.0001f)
        {
            Vector3 slideDir = slide.normalized;
            Vector3 v = _rb.linearVelocity;

            // Only downhill speed is removed; moving uphill or across the slope is untouched.
            float intoSlope = Vector3.Dot(v, slideDir);
            if (intoSlope > 0f)
                _rb.linearVelocity = v - slideDir * intoSlope;
        }
    }

    private bool TryGetStairsGround(out Vector3 normal)
    {
        // We ONLY look at the Stair layer, so if it's on Ground, hit is null -> no stair behaviour.
        if (Physics.SphereCast(
                groundCheck.position + Vector3.up * 0.1f,
                castRadius,
                Vector3.down,
                out RaycastHit hit,
                castDistance,
                _stairMask,
                QueryTriggerInteraction.Ignore))
        {
            // On steps, the normal can be noisy; use Dot(normal, up) then normalize for safety
            if (Vector3.Dot(hit.normal, Vector3.up) >= minUpDotForGround)
            {
                // At the default 0.6 only normals within about 53 degrees of up get here, so
                // maxSlopeAngle values above that never apply.
                normal = hit.normal.normalized;
                return true;
            }
        }

        // Always assigned so the out parameter is set on a miss; the caller ignores it when false.
        normal = Vector3.up;
        return false;
    }
}
