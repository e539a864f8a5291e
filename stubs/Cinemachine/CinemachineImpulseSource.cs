// Plain stand-in for Cinemachine 3's impulse source (Unity.Cinemachine): holds its definition; impulses shake nothing.
using System;
using UnityEngine;

namespace Unity.Cinemachine
{
    [Serializable]
    public class CinemachineImpulseDefinition
    {
        public float ImpulseDuration = 0.2f;
    }

    public class CinemachineImpulseSource : MonoBehaviour
    {
        public CinemachineImpulseDefinition ImpulseDefinition = new CinemachineImpulseDefinition();

        public void GenerateImpulse() { }
        public void GenerateImpulse(Vector3 velocity) { }
    }
}
