/*
 * Lets the root object tagged Player, if it carries a PlayerController, Rigidbody and PlayerInput,
 * attach by pressing Interact inside this trigger and slide from one line end to the other at a
 * constant world speed. Entering the trigger caches the player's components and actions. Update
 * handles attaching and detaching with Jump. FixedUpdate moves the rigidbody along the line until
 * the end. The cached references are kept while the player is either in the zone or on the line,
 * and are cleared once neither holds.
 */
using UnityEngine;
using UnityEngine.InputSystem;

[RequireComponent(typeof(Collider))]
public class Zipline : MonoBehaviour
{
    // ======================
    //   CONFIG
    // ======================
    [Header("Zipline Settings")]
    [SerializeField] private bool useSelfAsLine = true;   // use this object's lossyScale.y when no points assigned
    [SerializeField] private Transform startPoint;        // optional: used only when useSelfAsLine is false
    [SerializeField] private Transform endPoint;          // optional
    [SerializeField] private float slideSpeed = 8f;
    [SerializeField] private float flatHeightTolerance = 0.05f; // below this diff, player can use either end

    // ======================
    //   PRIVATE REFS
    // ======================
    private PlayerController _player;
    private Rigidbody _playerRb;
    private PlayerInput _playerInput;
    private InputAction _interactAction;
    private InputAction _jumpAction;

    private bool _playerInZone;
    private bool _isUsingZipline;
    /// <summary>
    /// Normalized progress along the line, from 0 at _lineStart to 1 at _lineEnd.
    /// </summary>
    private float _t;
    /// <summary>
    /// Inverse line length, so that slideSpeed becomes world units per second. Example: length 16,
    /// speed 8 and fixed step 0.02 give 0.01 of progress per step, which is 2 s for the whole line.
    /// </summary>
    private float _invDist = 1f;
    /// <summary>
    /// On a near-flat line these hold the end nearer the player and the far end, rather than top
    /// and bottom.
    /// </summary>
    private Vector3 _lineStart;   // world-space top end
    private Vector3 _lineEnd;     // world-space bottom end

    // ======================
    //   UNITY FUNCTIONS
    // ======================
    private void Reset()
    {
        // Runs when the component is added or reset in the editor; making the collider a trigger
        // is what makes the enter and exit callbacks fire.
        GetComponent<Collider>().isTrigger = true;
    }

    private void OnTriggerEnter(Collider other)
    {
        // Checks the root's tag, so any child collider of the player counts.
        if (!other.transform.root.CompareTag("Player"))
            return;

        _player      = other.transform.root.GetComponent<PlayerController>();
        _playerRb    = other.transform.root.GetComponent<Rigidbody>();
        _playerInput = other.transform.root.GetComponent<PlayerInput>();

        // Returns before setting _playerInZone, so this entry does not mark the player as ready to
        // attach.
        if (_player == null || _playerRb == null || _playerInput == null)
        {
            Debug.LogWarning("[Zipline] Missing PlayerController/Rigidbody/PlayerInput.");
            return;
        }

        // Get Input Actions explicitly
        _interactAction = _playerInput.actions["Interact"];
        _jumpAction     = _playerInput.actions["Jump"];

        if (_interactAction == null)
            Debug.LogWarning("[Zipline] Action 'Interact' not found in PlayerInput.");
        if (_jumpAction == null)
            Debug.LogWarning("[Zipline] Action 'Jump' not found in PlayerInput.");

        _playerInZone = true;
        Debug.Log("[Zipline] Player in zone - Interact pour s'accrocher");
    }

    private void OnTriggerExit(Collider other)
    {
        if (!other.transform.root.CompareTag("Player"))
            return;

        // References stay cached while the player is sliding, because the ride can carry them out
        // of the trigger and FixedUpdate and Jump still need them.
        _playerInZone = false;

        // If not on zipline, clean up refs
        if (!_isUsingZipline)
        {
            _player      = null;
            _playerRb    = null;
            _playerInput = null;
            _interactAction = null;
            _jumpAction     = null;
        }
    }

    private void Update()
    {
        // Nothing runs until a player with a PlayerInput has entered the trigger.
        if (_playerInput == null)
            return;

        // Attach when pressing Interact inside zone
        if (_playerInZone && !_isUsingZipline)
        {
            if (_interactAction != null && _interactAction.WasPressedThisFrame())
            {
                StartZipline();
            }
        }

        // Jump to detach
        if (_isUsingZipline)
        {
            if (_jumpAction != null && _jumpAction.WasPressedThisFrame())
            {
                ExitZipline(jump: true);
            }
        }
    }

    private void FixedUpdate()
    {
        if (!_isUsingZipline || _playerRb == null)
            return;

        _t += Time.fixedDeltaTime * slideSpeed * _invDist;
        // Lerp clamps progress above 1, so the last step lands exactly on the end point.
        Vector3 target = Vector3.Lerp(_lineStart, _lineEnd, _t);
        _playerRb.MovePosition(target);

        // Reaching the end detaches the player without a jump.
        if (_t >= 1f)
            ExitZipline(false);
    }

    // ======================
    //   LINE ENDPOINTS
    // ======================
    private void GetRawEnds(out Vector3 endA, out Vector3 endB)
    {
        // Both transforms are needed; if either is missing, the object's own axis is used even
        // when useSelfAsLine is false.
        if (!useSelfAsLine && startPoint != null && endPoint != null)
        {
            endA = startPoint.position;
            endB = endPoint.position;
        }
        else
        {
            // Zipline is the scaled object itself:
            // its own "up" axis IS the line. Half-height = lossyScale.y / 2
            Vector3 center = transform.position;
            Vector3 axis   = transform.up;
            // Example: position (0,5,0), up axis vertical and scale y 10 give ends at (0,0,0) and
            // (0,10,0).
            float   half   = transform.lossyScale.y * 0.5f;
            endA = center - axis * half;
            endB = center + axis * half;
        }
    }

    // ======================
    //   START / STOP
    // ======================
    private void StartZipline()
    {
        if (_player == null || _playerRb == null)
            return;

        GetRawEnds(out Vector3 endA, out Vector3 endB);

        Vector3 playerPos = _playerRb.position;

        // If the line is roughly horizontal, ignore height - pick the closer end.
        // Otherwise the taller world-space end is always the true top.
        float dy = Mathf.Abs(endA.y - endB.y);

        // Example: ends at heights 3.00 and 3.03 give dy 0.03, which is below 0.05, so the player
        // starts from whichever end is nearer.
        if (dy < flatHeightTolerance)
        {
            float dA = Vector3.Distance(playerPos, endA);
            float dB = Vector3.Distance(playerPos, endB);

            if (dA <= dB) { _lineStart = endA; _lineEnd = endB; }
            else          { _lineStart = endB; _lineEnd = endA; }
        }
        else
        {
            Vector3 top    = (endA.y >= endB.y) ? endA : endB;
            Vector3 bottom = (endA.y >= endB.y) ? endB : endA;

            float dTop    = Vector3.Distance(playerPos, top);
            float dBottom = Vector3.Distance(playerPos, bottom);

            // Block when the player is closer to the bottom than to the top
            if (dBottom < dTop)
            {
                Debug.Log("[Zipline] Player is at bottom, cannot start.");
                return;
            }

            _lineStart = top;
            _lineEnd   = bottom;
        }

        float dist = Vector3.Distance(_lineStart, _lineEnd);
        // Rejects lines shorter than 0.1, which would give a very large _invDist and an almost
        // instant slide.
        if (dist < 0.1f)
        {
            Debug.LogWarning("[Zipline] Line too short.");
            return;
        }

        _invDist = 1f / dist;
        _isUsingZipline = true;
        _t = 0f;

        // Movement, gravity and both velocities are cleared so that nothing pushes against
        // MovePosition. The body is then placed at the start end.
        _player.playerCantMove = true;
        _playerRb.useGravity = false;
        _playerRb.linearVelocity = Vector3.zero;
        _playerRb.angularVelocity = Vector3.zero;
        _playerRb.position = _lineStart;

        Debug.Log("[Zipline] Started");
    }

    private void ExitZipline(bool jump)
    {
        if (!_isUsingZipline)
            return;

        // The flag is cleared first, so FixedUpdate stops moving the body and later exit calls
        // return early.
        _isUsingZipline = false;

        if (_player != null)
            _player.playerCantMove = false;

        if (_playerRb != null)
            _playerRb.useGravity = true;

        // Apply jump force AFTER setting gravity/movement
        if (jump && _player != null && _playerRb != null)
        {
            // Gravity is already back on, so the upward impulse of the player's jumpForce produces
            // a normal arc.
            _playerRb.AddForce(Vector3.up * _player.jumpForce, ForceMode.Impulse);
        }

        Debug.Log("[Zipline] Exited");

        // Clean up refs if we're no longer in the zone
        if (!_playerInZone)
        {
            _player      = null;
            _playerRb    = null;
            _playerInput = null;
            _interactAction = null;
            _jumpAction     = null;
        }
    }
}
