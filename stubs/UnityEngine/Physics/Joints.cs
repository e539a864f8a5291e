// Plain stand-in for Unity's joints (UnityEngine physics module): they hold their settings; bodies they join do not collide unless enableCollision.
using System;

namespace UnityEngine
{
    [RequireComponent(typeof(Rigidbody))]
    public class Joint : Component
    {
        public Rigidbody connectedBody { get; set; }
        public bool autoConfigureConnectedAnchor { get; set; } = true;
        /// <summary>
        /// This is only a stored value here, even when autoConfigureConnectedAnchor is on. Unity
        /// computes it from the anchor and the connected body in that case.
        /// </summary>
        public Vector3 connectedAnchor { get; set; }
        public bool enableCollision { get; set; }
        public float massScale { get; set; } = 1f;
    }

    public class HingeJoint : Joint
    {
        public bool useSpring { get; set; }
        public bool useMotor { get; set; }
        public bool useLimits { get; set; }
        public JointLimits limits { get; set; }
    }

    public class SpringJoint : Joint
    {
        public float spring { get; set; } = 10f;
        public float damper { get; set; } = 0.2f;
        public float minDistance { get; set; }
        public float maxDistance { get; set; }
        public float tolerance { get; set; } = 0.025f;
    }

    [Serializable]
    public struct JointLimits
    {
        public float min { get; set; }
        public float max { get; set; }
    }
}
