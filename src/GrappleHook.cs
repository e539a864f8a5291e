/*
 * Tethers the body to a world point with a SpringJoint. StartGrapple raycasts from cam along its
 * forward axis, up to maxDistance and ignoring triggers, and adds a joint anchored at the hit.
 * StopGrapple destroys the joint, and Reel rewrites its limits from a stored rope length. While
 * attached, optional pullBoost accelerates the body toward the anchor each physics step, and
 * Update redraws a two-point line. _isGrappling gates each of these, so a second StartGrapple
 * while attached does nothing.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class GrappleHook : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private Transform cam;
    [SerializeField] private LineRenderer line;

    [Header("Grapple")]
    [SerializeField] private float maxDistance = 40f;
    [SerializeField] private float minDistance = 2.5f;
    /// <summary>
    /// Bounds the stored rope length, separately from the raycast range.
    /// </summary>
    [SerializeField] private float maxDistanceAllowed = 55f;

    [Header("Spring / Swing Feel")]
    [SerializeField] private float spring = 60f;
    [SerializeField] private float damper = 8f;
    [SerializeField] private float massScale = 4.5f;

    [Header("Reel")]
    [SerializeField] private float reelSpeed = 18f;

    [Header("Air Control Boost (optional)")]
    [SerializeField] private float pullBoost = 0f;
    [SerializeField] private LayerMask grappleMask = ~0;

    private Rigidbody _rb;
    private SpringJoint _joint;
    private Vector3 _anchorPoint;
    private float _currentDistance;
    private bool _isGrappling;

    private void Awake()
    {
        _rb = GetComponent<Rigidbody>();
        if (line != null)
        {
            line.positionCount = 2;
            line.enabled = false;
        }
    }

    private void Update()
    {
        if (_isGrappling)
            UpdateLine();
    }

    private void FixedUpdate()
    {
        if (!_isGrappling) return;

        if (pullBoost > 0f)
        {
            Vector3 dir = (_anchorPoint - transform.position).normalized;
            _rb.AddForce(dir * pullBoost, ForceMode.Acceleration);
        }
    }

    public void StartGrapple()
    {
        if (cam == null) return;
        if (_isGrappling) return;
        if (!Physics.Raycast(new Ray(cam.position, cam.forward), out RaycastHit hit, maxDistance, grappleMask, QueryTriggerInteraction.Ignore))
            return;

        _anchorPoint = hit.point;

        _joint = gameObject.AddComponent<SpringJoint>();
        // With no connected body, connectedAnchor is read as a world position, so the hit point is
        // used directly.
        _joint.autoConfigureConnectedAnchor = false;
        _joint.connectedAnchor = _anchorPoint;

        float dist = Vector3.Distance(transform.position, _anchorPoint);
        dist = Mathf.Clamp(dist, minDistance, maxDistanceAllowed);
        _currentDistance = dist;
        // Example: a hit 20 m away gives limits of 18 and 5 m, so the spring tightens slightly at
        // once and lets the body swing between them.
        _joint.maxDistance = _currentDistance * 0.9f;
        _joint.minDistance = _currentDistance * 0.25f;

        _joint.spring = spring;
        _joint.damper = damper;
        _joint.massScale = massScale;

        _isGrappling = true;
        if (line != null) { line.enabled = true; UpdateLine(); }
    }

    public void StopGrapple()
    {
        if (!_isGrappling) return;
        if (_joint != null) Destroy(_joint);
        _joint = null;
        _isGrappling = false;
        if (line != null) line.enabled = false;
    }

    public void Reel(float reelAmount)
    {
        if (!_isGrappling || _joint == null) return;

        // A positive amount shortens the rope. Example: 1 × 18 × 0.02 removes 0.36 m per call,
        // then the length is clamped to 2.5 to 55 m.
        _currentDistance -= reelAmount * reelSpeed * Time.fixedDeltaTime;
        _currentDistance = Mathf.Clamp(_currentDistance, minDistance, maxDistanceAllowed);
        _joint.maxDistance = _currentDistance * 0.9f;
        _joint.minDistance = _currentDistance * 0.25f;
    }

    public bool IsGrappling() => _isGrappling;

    private void UpdateLine()
    {
        if (line == null) return;
        // The rope is drawn from the camera when one is set, otherwise from the body.
        line.SetPosition(0, cam != null ? cam.position : transform.position);
        line.SetPosition(1, _anchorPoint);
    }
}
