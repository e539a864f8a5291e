using UnityEngine;

namespace Ennemis
{
    /// <summary>
    /// A health state for a body part. Add it to any transform that should be dismemberable.
    /// When dismembered, the part is hidden on the live model and a detached duplicate falls away with physics.
    /// </summary>
    public class BodyPartHealth : MonoBehaviour
    {
        [Header("Configuration")]
        [SerializeField] private BodyPartType partType = BodyPartType.Other;
        [SerializeField] private float maxHp = 50f;
        [SerializeField] private float detachedLifetime = 5f;
        [Header("Detached part")]
        [Tooltip("Root du modele 3D de l'ennemi a dupliquer (juste le mesh, pas l'IA).")]
        [SerializeField] private Transform modelRoot;
        [SerializeField] private Transform hips;
        [Header("Children to hide on dismemberment")]
        [Tooltip("Transforms supplementaires a mettre a scale zero quand la partie est arrachee.")]
        [SerializeField] private Transform[] childrenToHide;

        private float currentHp;
        private bool isDismembered;
        private DismembermentTracker tracker;

        private void Awake()
        {
            currentHp = maxHp;
            tracker = GetComponentInParent<DismembermentTracker>();
        }

        /// <summary>
        /// Multiplicateur de degats selon le type de membre.
        /// </summary>
        public float GetDamageMultiplier()
        {
            switch (partType)
            {
                case BodyPartType.Head:  return 3f; // tete : 3x les degats
                case BodyPartType.Torso: return 1.2f; // torse : legerement plus
                case BodyPartType.LeftArm:
                case BodyPartType.RightArm: return 1f;
                case BodyPartType.LeftLeg:
                case BodyPartType.RightLeg: return 0.8f;
                default: return 1f;
            }
        }

        /// <summary>
        /// The amount is applied exactly as given, and GetDamageMultiplier is not used here. Once a
        /// part is dismembered, further hits are ignored. A negative amount raises HP with no cap
        /// at maxHp.
        /// </summary>
        public void TakeDamage(float damage)
        {
            if (isDismembered) return;

            currentHp -= damage;
            if (currentHp <= 0f)
                Dismember();
        }

        /// <summary>
        /// This guard makes a second call do nothing, so the clone is spawned and the tracker is
        /// notified at most once per part.
        /// </summary>
        private void Dismember()
        {
            if (isDismembered) return;
            isDismembered = true;

            // Check whether this body part sits under the torso in the model hierarchy
            bool wasTorsoChild = false;
            // The walk stops at modelRoot, which itself is never checked. With no modelRoot it
            // runs to the scene root.
            for (Transform t = transform.parent; t != null && t != modelRoot; t = t.parent)
            {
                if (t.TryGetComponent<BodyPartHealth>(out var parentPart)
                    && parentPart.GetPartType() == BodyPartType.Torso)
                {
                    wasTorsoChild = true;
                    break;
                }
            }

            // Spawn the detached duplicate of the part with its children
            SpawnDetachedPart(wasTorsoChild);

            // Hide the part on the live model: scale the whole part to zero.
            transform.localScale = Vector3.zero;

            Debug.Log($"[Dismemberment] {gameObject.name} ({partType}) dismembered! Was torso child: {wasTorsoChild}", this);

            // Disable all colliders in the part
            foreach (var col in GetComponentsInChildren<Collider>())
                col.enabled = false;

            // Hide additional configured children
            foreach (var child in childrenToHide)
            {
                if (child != null)
                {
                    child.localScale = Vector3.zero;
                    foreach (var col in child.GetComponentsInChildren<Collider>())
                        col.enabled = false;
                }
            }

            if (tracker != null) tracker.NotifyPartLost(partType);
        }

        private void SpawnDetachedPart(bool wasTorsoChild)
        {
            if (modelRoot == null)
            {
                Debug.LogWarning($"[Dismemberment] {gameObject.name} ({partType}) : modelRoot non assigné !", this);
                return;
            }

            // Chemin de la partie depuis la racine du modèle (conservé pour retrouver
            // le bon enfant dans le clone).
            string relativePath = GetRelativePath(modelRoot, transform);

            // Duplicate the ENTIRE VisualRoot at the same position as modelRoot
            GameObject clone = Instantiate(modelRoot.gameObject, modelRoot.position, modelRoot.rotation);
            // The clone has no parent, so it no longer follows the enemy.
            clone.transform.SetParent(null); // Detach from enemy

            // Find the target part in the clone
            Transform clonedPart = string.IsNullOrEmpty(relativePath)
                ? clone.transform
                : clone.transform.Find(relativePath);
            
            // Safety check: if Find failed, remove the clone and log an error
            if (clonedPart == null)
            {
                Debug.LogError($"[Dismemberment] Transform.Find('{relativePath}') a retourné null. Chemin : '{relativePath}'");
                Destroy(clone);
                return;
            }

            // When a part under the torso is dismembered, shrink the hips down AND scale up the part.
            // This truncates the model visually without touching the bone hierarchy.
            if (wasTorsoChild)
            {
                // Shrink hips to near-zero so the rest of the body disappears into the hip point
                if (hips != null)
                {
                    string hipsRelPath = GetRelativePath(modelRoot, hips);
                    Transform clonedHips = string.IsNullOrEmpty(hipsRelPath)
                        ? clone.transform
                        : clone.transform.Find(hipsRelPath);

                    if (clonedHips != null)
                        clonedHips.localScale = Vector3.one * 0.01f;
                }

                // Scale UP the part 100x to compensate for the shrunken hips
                clonedPart.localScale = Vector3.one * 100f;
            }

            // Hide everything else in the clone (we only want the destroyed part)
            HideAllExcept(clone.transform, clonedPart);

            // Disable all colliders inside the clone
            foreach (var col in clone.GetComponentsInChildren<Collider>())
                col.enabled = false;

            // Keep colliders on the detached part so it rests on the floor instead of falling through.
            foreach (var col in clonedPart.GetComponentsInChildren<Collider>(true))
            {
                if (col is MeshCollider meshCollider && !meshCollider.convex)
                {
                    col.enabled = false;
                    continue;
                }

                col.enabled = true;
            }

            // Add Rigidbody for physics
            if (!clone.TryGetComponent<Rigidbody>(out var rb))
                rb = clone.AddComponent<Rigidbody>();
            rb.isKinematic = false;
            // There is an upward push of 2 plus a random push of up to 3 in any direction, so the
            // upward part can be cancelled.
            rb.AddForce((Vector3.up * 2f + Random.insideUnitSphere * 3f), ForceMode.Impulse);
            rb.AddTorque(Random.insideUnitSphere * 2f, ForceMode.Impulse);

            // Auto-destroy
            Destroy(clone, detachedLifetime);
        }

        /// <summary>
        /// Ancestors of keepPart cannot be scaled to zero, because that would hide keepPart too.
        /// Instead the method recurses into them and only hides their other children. The subtree
        /// of keepPart is left untouched.
        /// </summary>
        private void HideAllExcept(Transform current, Transform keepPart)
        {
            foreach (Transform child in current)
            {
                if (child == keepPart) continue;
                if (IsAncestorOf(child, keepPart))
                {
                    HideAllExcept(child, keepPart);
                    continue;
                }

                child.localScale = Vector3.zero;
            }
        }

        private bool IsAncestorOf(Transform potentialAncestor, Transform target)
        {
            // The walk starts at the parent, so a transform is never its own ancestor.
            for (Transform t = target.parent; t != null; t = t.parent)
                if (t == potentialAncestor) return true;
            return false;
        }

        /// <summary>
        /// This builds a slash path relative to root, e.g. Model/Hips/Spine/Arm → "Hips/Spine/Arm".
        /// It returns "" for root itself. If target is not under root, the path runs up to the
        /// scene root.
        /// </summary>
        private string GetRelativePath(Transform root, Transform target)
        {
            if (target == root) return "";
            string path = target.name;
            for (Transform t = target.parent; t != null && t != root; t = t.parent)
                path = t.name + "/" + path;
            return path;
        }

        public bool IsDismembered() { return isDismembered; }
        public BodyPartType GetPartType() { return partType; }
        /// <summary>
        /// This can be negative after a killing hit, because HP is never clamped.
        /// </summary>
        public float GetCurrentHp() { return currentHp; }
        public float GetMaxHp() { return maxHp; }
    }
}
