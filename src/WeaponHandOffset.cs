/*
 * Per-weapon position and rotation offsets for the right and left wrist bones, stored as an asset
 * created from the editor menu.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "WeaponHandOffset", menuName = "FPS/Weapon Hand Offset")]
public class WeaponHandOffset : ScriptableObject
{
    [Header("Main droite - J_Wrist_R")]
    public Vector3 rightRootPositionOffset;
    public Vector3 rightRootRotationOffset;

    [Header("Main gauche - J_Wrist_L")]
    public Vector3 leftRootPositionOffset;
    public Vector3 leftRootRotationOffset;
}
