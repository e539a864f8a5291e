// Plain stand-in for the Animation Rigging package (UnityEngine.Animations.Rigging): rigs, the rig builder and two-bone IK constraints, kept as set.
using System;

namespace UnityEngine.Animations.Rigging
{
    public class Rig : MonoBehaviour
    {
        [SerializeField] float m_Weight = 1f;
        public float weight { get => m_Weight; set => m_Weight = Mathf.Clamp01(value); }
    }

    public class RigBuilder : MonoBehaviour
    {
        public bool Build() => true;
    }

    [Serializable]
    public struct TwoBoneIKConstraintData
    {
        [SerializeField] Transform m_Target, m_Hint;
        public Transform target { get => m_Target; set => m_Target = value; }
        public Transform hint { get => m_Hint; set => m_Hint = value; }
    }

    public class TwoBoneIKConstraint : MonoBehaviour
    {
        [SerializeField] TwoBoneIKConstraintData m_Data;
        public ref TwoBoneIKConstraintData data => ref m_Data;
    }
}
