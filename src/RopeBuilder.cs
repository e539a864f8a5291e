/*
 * Turns a chain of transforms into a physics rope: each link gets a Rigidbody, a Y-axis capsule
 * collider and a HingeJoint tied to the link before it. It runs from the component's context menu
 * in the editor, or at play start when buildOnAwake is set. Existing components are reused and
 * overwritten, so rebuilding updates the rope in place without stacking duplicates.
 */
using UnityEngine;
using System.Linq;

[ExecuteAlways]
public class RopeBuilder : MonoBehaviour
{
    [Header("Links")]
    [Tooltip("Si vide, tous les enfants directs seront utilisés comme maillons.")]
    [SerializeField] private Transform[] links;

    [Header("Joints")]
    [SerializeField] private bool useLimits = false;

    [Header("Rigidbody")]
    [SerializeField] private float linkMass = 0.1f;
    [SerializeField] private float angularDrag = 0.05f;
    [SerializeField] private bool freezeTopLink = true;

    [Header("Colliders")]
    [SerializeField] private float colliderRadius = 0.02f;
    [SerializeField] private float extraLengthFactor = 1f;
    [SerializeField] private float limitAngle = 90f;

    [Header("Build")]
    [SerializeField] private bool buildOnAwake = false;

    private void Awake()
    {
        if (Application.isPlaying && buildOnAwake)
            BuildRope();
    }

    [ContextMenu("Rebuild Rope")]
    public void BuildRope()
    {
        // The found children are stored in links, so later rebuilds reuse that list rather than
        // rescanning the hierarchy.
        if (links == null || links.Length == 0)
        {
            // Récupère tous les enfants directs comme maillons
            // Shorter names first, so that "Link (10)" comes after "Link (9)".
            links = transform
                .Cast<Transform>()
                .Where(t => t != transform)
                .OrderBy(t => t.name.Length).ThenBy(t => t.name)
                .ToArray();
        }

        // Fewer than two links make no chain, so nothing is changed.
        if (links.Length < 2)
        {
            Debug.LogWarning("[RopeBuilder] Pas assez de maillons.");
            return;
        }

        Rigidbody previous = null;

        for (int i = 0; i < links.Length; i++)
        {
            Transform link = links[i];

            // --- Rigidbody ---
            Rigidbody rb = link.GetComponent<Rigidbody>();
            if (!rb) rb = link.gameObject.AddComponent<Rigidbody>();
            rb.mass = linkMass;
            rb.linearDamping = 0f;
            rb.angularDamping = angularDrag;
            rb.useGravity = true;
            rb.interpolation = RigidbodyInterpolation.Interpolate;
            // Only the first link can be kinematic, pinning the rope's top while the rest hang
            // under gravity.
            rb.isKinematic = (i == 0 && freezeTopLink);

            // --- Collider ---
            CapsuleCollider col = link.GetComponent<CapsuleCollider>();
            if (!col) col = link.gameObject.AddComponent<CapsuleCollider>();
            col.direction = 1; // Y axis

            // Longueur estimée entre chaque lien
            if (i < links.Length - 1)
            {
                // The last link has no next link, so its capsule keeps whatever size it already
                // has. Example: links 0.2 apart with factor 1 give height 0.2 and a center 0.1
                // toward the next link, which a hanging rope has along local -Y.
                float dist = Vector3.Distance(link.position, links[i + 1].position);
                // The height never drops below the capsule's diameter: links 0.01 apart with
                // radius 0.02 still get height 0.04.
                col.height = Mathf.Max(dist * extraLengthFactor, colliderRadius * 2f);
                col.radius = colliderRadius;
                col.center = link.InverseTransformDirection(links[i + 1].position - link.position) * (extraLengthFactor * 0.5f);
            }

            // --- Joint ---
            HingeJoint hinge = link.GetComponent<HingeJoint>();
            if (!hinge) hinge = link.gameObject.AddComponent<HingeJoint>();

            hinge.autoConfigureConnectedAnchor = true;
            hinge.useSpring = false;
            hinge.useMotor = false;

            // With no connected body the first link's hinge is fixed to a point in the world, so
            // even a non-kinematic top link stays anchored.
            if (i == 0)
                hinge.connectedBody = null; // Première maille fixe (optionnelle)
            else
                hinge.connectedBody = previous;

            // Turns off collision between each link and the body its hinge joins, since
            // neighbouring capsules meet at their ends.
            hinge.enableCollision = false;

            if (useLimits)
            {
                // limitAngle applies both ways, so 90 lets a link swing up to 90 degrees either
                // side about the hinge axis.
                JointLimits limits = new JointLimits
                {
                    min = -limitAngle,
                    max = limitAngle
                };
                hinge.limits = limits;
                hinge.useLimits = true;
            }
            else
            {
                hinge.useLimits = false;
            }

            previous = rb;
        }

        Debug.Log("[RopeBuilder] Rope built with " + links.Length + " links.");
    }
}
