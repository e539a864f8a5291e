using UnityEngine;
using UnityEngine.Animations.Rigging;


/// <summary>
/// Places the hands on the held weapon through two TwoBoneIK constraints, then adds per-weapon
/// offsets to two shoulder bones.
/// </summary>
[RequireComponent(typeof(Animator))]
public class FPSHandsIK : MonoBehaviour
{
    // Composants internes
    private Animator animator;

    [Header("IK Targets (auto-assignés)")]
    public Transform rightHandTarget;
    public Transform leftHandTarget;
    public Transform leftHintTarget;
    public Transform rightHintTarget;

    [Header("Offset actif (lecture seule)")]
    public WeaponHandOffset currentOffset;

    private Transform rightShoulderRoot;
    private Transform leftShoulderRoot;
    private Vector3 rightShoulderOriginalLocalPos;
    private Quaternion rightShoulderOriginalLocalRot;
    private Vector3 leftShoulderOriginalLocalPos;
    private Quaternion leftShoulderOriginalLocalRot;
    private bool originsCached = false;

    [SerializeField] private Transform currentWeapon;

    // Two Bone IK Constraint References
    private TwoBoneIKConstraint rigRight;
    private TwoBoneIKConstraint rigLeft;
    [SerializeField] private Transform weaponHolder;

    void Start()
    {
        // Récupérer les composants de l'agent
        animator = GetComponent<Animator>();

        // Récupérer les contraintes IK Two Bone dans le Rig
        CacheRigConstraints();
    }

    /// <summary>
    /// Runs after animation each frame. The offsets are added to the cached originals every frame,
    /// so they never build up.
    /// </summary>
    void LateUpdate()
    {
        // Caching waits for the first LateUpdate after a refresh, so the originals are read from
        // the pose produced by the rebuilt rig.
        if (!originsCached)
        {
            CacheShoulderRoots();
            originsCached = true;
        }
        if (currentOffset != null)
        {
            ApplyOffsets();
        }
    }

    /// <summary>
    /// Récupère les contraintes IK des deux Rig (Rig Arm et Rig Arm 2) par référence directe.
    /// </summary>
    private void CacheRigConstraints()
    {
        // These hierarchy paths must match the model exactly. If a path is not found, that
        // constraint stays null and is skipped.
        Transform rigRightObj = transform.Find("Mesh et Rig/Rig Arm");
        Transform rigLeftObj = transform.Find("Mesh et Rig/Rig Arm 2");

        if (rigRightObj)
        {
            rigRight = rigRightObj.GetComponentInChildren<TwoBoneIKConstraint>();
        }

        if (rigLeftObj)
        {
            rigLeft = rigLeftObj.GetComponentInChildren<TwoBoneIKConstraint>();
        }
    }

    /// <summary>
    /// The roots are looked up by these bone names. If a name is missing, that side gets no offset.
    /// </summary>
    private void CacheShoulderRoots()
    {
        rightShoulderRoot = FindDeepChild(transform, "J_Shoulder_R");
        leftShoulderRoot = FindDeepChild(transform, "J_Shoulder_L");

        if (rightShoulderRoot != null)
        {
            rightShoulderOriginalLocalPos = rightShoulderRoot.localPosition;
            rightShoulderOriginalLocalRot = rightShoulderRoot.localRotation;
        }
        if (leftShoulderRoot != null)
        {
            leftShoulderOriginalLocalPos = leftShoulderRoot.localPosition;
            leftShoulderOriginalLocalRot = leftShoulderRoot.localRotation;
        }
    }

    /// <summary>
    /// Met à jour les cibles IK pour l'arme actuellement en main
    /// </summary>
    public void RefreshIKTargets()
    {
        // 1) Récupérer les enfants "TR Arm" et "TL Arm"
        Transform IKP = currentWeapon.Find("ForRig");
        if (IKP == null)
        {
            Debug.LogWarning($"FPSHandsIK: pas de ForRig dans {currentWeapon.name}");
            return;
        }

        rightHandTarget = IKP.Find("TR Arm");
        leftHandTarget = IKP.Find("TL Arm");
        leftHintTarget = IKP.Find("Hint_Gauche");
        rightHintTarget = IKP.Find("Hint_Droit");

        // 3) Lire le WeaponOffsetReference sur l'arme instanciée
        var offsetRef = currentWeapon.GetComponent<WeaponOffsetReference>();
        currentOffset = offsetRef != null ? offsetRef.offset : null;
        // 2) Assigner ces Transforms aux targets des contraintes IK
        if (rigRight == null || rigLeft == null)
        {
            // SetWeaponInHand can run before Start, so the constraints are fetched here if they
            // are still missing.
            CacheRigConstraints();
        }

        if (rigRight != null)
        {
            rigRight.data.target = rightHandTarget;
            rigRight.data.hint = rightHintTarget;
        }
        
        if (rigLeft != null)
        {
            rigLeft.data.target = leftHandTarget;
            rigLeft.data.hint = leftHintTarget;
        }

        var builder = GetComponent<RigBuilder>();
        // Changing a constraint's target or hint takes effect only after the rig graph is rebuilt.
        builder.Build();

        // 4) Réinitialiser le cache des transformations pour forcer un nouveau cache avec les bons constantes
        originsCached = false;
    }
    /// <summary>
    /// Applique les offsets de position et de rotation sur les Transforms identifiés.
    /// </summary>
    private void ApplyOffsets()
    {
        if (rightShoulderRoot != null)
        {
            rightShoulderRoot.localPosition = rightShoulderOriginalLocalPos + currentOffset.rightRootPositionOffset;
            rightShoulderRoot.localRotation = rightShoulderOriginalLocalRot * Quaternion.Euler(currentOffset.rightRootRotationOffset);
        }
        if (leftShoulderRoot != null)
        {
            leftShoulderRoot.localPosition = leftShoulderOriginalLocalPos + currentOffset.leftRootPositionOffset;
            leftShoulderRoot.localRotation = leftShoulderOriginalLocalRot * Quaternion.Euler(currentOffset.leftRootRotationOffset);
        }
    }

    /// <summary>
    /// Méthode de secours : recherche récursive du Transform d'enfant par son nom.
    /// </summary>
    /// <param name="parent">Transform parent de départ</param>
    /// <param name="childName">Nom de l'enfant recherché</param>
    /// <returns>Transform correspondant ou null</returns>
    Transform FindDeepChild(Transform parent, string childName)
    {
        // Depth-first search. The first match in child order wins, so duplicate names resolve to
        // the earliest one.
        foreach (Transform child in parent)
        {
            if (child.name == childName) return child;
            Transform result = FindDeepChild(child, childName);
            if (result != null) return result;
        }
        return null;
    }
    public void SetWeaponInHand(Transform weapon)
    {
        currentWeapon = weapon;
        RefreshIKTargets();
    }

}
