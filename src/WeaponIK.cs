/*
 * Drives both hands of this object's Animator toward two target transforms during the IK pass,
 * with one weight shared by position and rotation for both hands.
 */
using UnityEngine;

public class WeaponIK : MonoBehaviour
{
    private Animator animator;
    public Transform leftHandTarget;
    public Transform rightHandTarget;

    /// <summary>
    /// At 0 the animated pose is kept, and at 1 the hands sit fully on their targets.
    /// </summary>
    [Range(0, 1)]
    public float ikWeight = 1f;

    void Start()
    {
        animator = GetComponent<Animator>();
    }

    /// <summary>
    /// Unity calls this only when IK Pass is enabled on an Animator layer; both targets are read
    /// without a check, so they must be assigned.
    /// </summary>
    void OnAnimatorIK(int layerIndex)
    {
        if (animator == null)
            return;

        // IK pour la main droite
        animator.SetIKPositionWeight(AvatarIKGoal.RightHand, ikWeight);
        animator.SetIKRotationWeight(AvatarIKGoal.RightHand, ikWeight);

        animator.SetIKPosition(AvatarIKGoal.RightHand, rightHandTarget.position);
        animator.SetIKRotation(AvatarIKGoal.RightHand, rightHandTarget.rotation);

        // IK pour la main gauche
        animator.SetIKPositionWeight(AvatarIKGoal.LeftHand, ikWeight);
        animator.SetIKRotationWeight(AvatarIKGoal.LeftHand, ikWeight);

        animator.SetIKPosition(AvatarIKGoal.LeftHand, leftHandTarget.position);
        animator.SetIKRotation(AvatarIKGoal.LeftHand, leftHandTarget.rotation);
    }
}
