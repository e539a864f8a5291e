using UnityEngine;
using UnityEngine.InputSystem;

[RequireComponent(typeof(Collider))]
public class VineSwing : MonoBehaviour
{
    [Header("Vine Setup")]
    [SerializeField] private Transform anchorPoint;
    [SerializeField] private Transform ropeVisual;  // optionnel
    /// <summary>
    /// Any value of 0 or below uses the player's distance to the anchor at the moment of attaching.
    /// </summary>
    [SerializeField] private float ropeLength = -1f; // –1 = auto
    [SerializeField] private float detachUpwardBoost = 0f;

    [Header("Joint Settings")]
    [SerializeField] private float spring = 80f;
    [SerializeField] private float damper = 4f;

    [Header("Balancier")]
    [SerializeField] private float minSwingSpeed = 6f; // Vitesse min du départ

    // Références
    private PlayerController _player;
    private Rigidbody _playerRb;
    private SpringJoint _joint;
    private PlayerInput _playerInput;
    private InputAction _interactAction;
    private InputAction _jumpAction;

    private bool _playerInZone;
    private bool _isSwinging;

    void Reset() => GetComponent<Collider>().isTrigger = true;

    void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag("Player")) return;

        // Read from the collider's own object, so the tagged collider must sit on the player root.
        _player = other.GetComponent<PlayerController>();
        _playerRb = other.GetComponent<Rigidbody>();
        _playerInput = other.GetComponent<PlayerInput>();

        if (_player == null || _playerRb == null || _playerInput == null)
        {
            Debug.LogWarning("[Vine] Missing PlayerController/Rigidbody/PlayerInput.");
            return;
        }

        _interactAction = _playerInput.actions["Interact"];
        _jumpAction = _playerInput.actions["Jump"];

        _playerInZone = true;
        Debug.Log("[Vine] Player in zone - Interact pour s'accrocher");
    }

    void OnTriggerExit(Collider other)
    {
        if (!other.CompareTag("Player")) return;
        _playerInZone = false;
        if (!_isSwinging)
            ClearPlayerRefs();
    }

    void Update()
    {
        // References outlive the trigger while swinging, so Jump still detaches after leaving the
        // zone.
        if (_playerInput == null) return; // pas encore de joueur

        // ÉTAT : joueur dans la zone & pas en balancement -> on attend Interact
        if (_playerInZone && !_isSwinging && _interactAction != null && _interactAction.WasPressedThisFrame())
        {
            Attach();
        }

        // ÉTAT : déjà accroché -> jump = se détacher
        if (_isSwinging && _jumpAction != null && _jumpAction.WasPressedThisFrame())
        {
            Detach();
        }

        // Mise à jour visuelle
        UpdateRopeVisual();
    }

 


    void FixedUpdate()
    {
    }

    #region Attach / Detach
    private void Attach()
    {
        if (anchorPoint == null)
        {
            Debug.LogWarning("[Vine] Missing anchorPoint.");
            return;
        }

        // Détruire un éventuel joint précédent
        if (_joint != null) Destroy(_joint);

        Vector3 ropeDir = anchorPoint.position - _playerRb.position;
        float length = ropeLength > 0f ? ropeLength : ropeDir.magnitude;

        // Ajouter un SpringJoint au GameObject du joueur
        _joint = _player.gameObject.AddComponent<SpringJoint>();
        // With no connected body the connected anchor is a world position, so the rope hangs from
        // a fixed point.
        _joint.autoConfigureConnectedAnchor = false;
        _joint.connectedAnchor = anchorPoint.position;
        _joint.maxDistance = length;
        // Equal min and max with zero tolerance hold the rope length fixed; the spring pulls back
        // any stretch.
        _joint.minDistance = length;
        _joint.spring = spring;
        _joint.damper = damper;
        _joint.massScale = 1f;
        _joint.tolerance = 0f;


        // 🔹 Pendule : on transforme la vitesse horizontale en vitesse tangentielle

        // 1. On part de la vélocité actuelle du joueur
        Vector3 horizontal = Vector3.ProjectOnPlane(_playerRb.linearVelocity, ropeDir);

        // Sans vitesse, on part de la direction du regard
        if (horizontal.sqrMagnitude < 0.0001f)
            horizontal = Vector3.ProjectOnPlane(_player.transform.forward, ropeDir);

        // 2. Vitesse tangentielle, au moins minSwingSpeed
        if (horizontal.sqrMagnitude > 0.0001f)
        {
            // Speed along the rope was removed by the projection; only the part across it becomes
            // swing speed.
            Vector3 tangentDir = horizontal.normalized;
            // Example: entering at 2 m/s gives 6 m/s with the default minSwingSpeed; faster
            // entries keep their speed.
            float tangentSpeed = Mathf.Max(horizontal.magnitude, minSwingSpeed);
            _playerRb.linearVelocity = tangentDir * tangentSpeed;
        }
        else
        {
            // Corde alignée avec le regard : direction perpendiculaire par défaut
            Vector3 fallbackDir = Vector3.Cross(ropeDir.normalized, Vector3.up);
            // The cross product is zero when the rope is vertical, so world right is used.
            if (fallbackDir.sqrMagnitude < 0.0001f)
                fallbackDir = Vector3.right;
            _playerRb.linearVelocity = fallbackDir.normalized * minSwingSpeed;
        }
        // Blocks the player's own movement during the swing; Detach gives it back.
        _player.playerCantMove = true;

        _isSwinging = true;
        Debug.Log($"[Vine] Attached (len = {length})");
    }

    private void Detach()
    {
        if (!_isSwinging) return;

        _isSwinging = false;

        if (_joint != null)
        {
            Destroy(_joint);
            // Destroy is deferred to the end of the frame, so the field is cleared now.
            _joint = null;
        }

        if (_player != null)
            _player.playerCantMove = false;

        // VelocityChange adds detachUpwardBoost straight to speed, whatever the mass.
        if (_playerRb != null && detachUpwardBoost > 0f)
            _playerRb.AddForce(Vector3.up * detachUpwardBoost, ForceMode.VelocityChange);

        Debug.Log("[Vine] Detached");

        // If the player left the zone mid-swing, references are dropped here rather than in
        // OnTriggerExit.
        if (!_playerInZone)
            ClearPlayerRefs();
    }

    // Libère les références une fois que le joueur n'est plus là
    private void ClearPlayerRefs()
    {
        _player = null;
        _playerRb = null;
        _playerInput = null;
        _interactAction = null;
        _jumpAction = null;
    }

    #endregion

    #region Visuals

    private void UpdateRopeVisual()
    {
        if (!_isSwinging || ropeVisual == null || anchorPoint == null || _playerRb == null)
            return;

        Vector3 anchorPos = anchorPoint.position;
        Vector3 playerPos = _playerRb.position;

        Vector3 dir = (anchorPos - playerPos);
        float dist = dir.magnitude;

        if (dist < 0.001f) return;

        dir /= dist;

        // Position de la corde au milieu (entre ancre et joueur)
        Vector3 midPoint = (anchorPos + playerPos) * 0.5f;

        // Place la corde au milieu
        ropeVisual.position = midPoint;

        // Oriente la corde pour pointer de l'ancre vers le joueur
        ropeVisual.up = dir;

        // Étire la corde pour couvrir toute la distance
        // Le scale de base de 2 unités devient dist unités
        Vector3 s = ropeVisual.localScale;
        // For a mesh 2 units tall along Y: a 6 m gap gives scale.y 3.
        s.y = dist * 0.5f; // Divise par 2 car le cylindre fait 2 unités de base
        ropeVisual.localScale = s;
    }

    #endregion
}
