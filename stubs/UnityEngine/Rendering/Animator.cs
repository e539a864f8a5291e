// Plain stand-in for Unity's Animator: keeps its parameters (by name or StringToHash id) and the last state played; the controller's graph is not run, so triggers stay set and the state changes only by Play.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public enum AvatarIKGoal { LeftHand = 2, RightHand = 3 }

    public struct AnimatorStateInfo
    {
        internal int hash;
        public bool IsName(string name) => Animator.StringToHash(name) == hash;
    }

    public class Animator : Behaviour
    {
        Dictionary<int, float> parameters = new Dictionary<int, float>();
        int stateHash;
        Vector3[] ikPositions = new Vector3[4];
        Quaternion[] ikRotations = new Quaternion[4];
        float[] ikPositionWeights = new float[4], ikRotationWeights = new float[4];

        // CRC-32 of the name, as Unity's own hash.
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in Encoding.UTF8.GetBytes(name))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320u & (0u - (crc & 1u)));
            }
            return (int)~crc;
        }

        public void SetFloat(int id, float value) => parameters[id] = value;
        public float GetFloat(int id) => parameters.TryGetValue(id, out float v) ? v : 0f;
        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public void SetBool(int id, bool value) => parameters[id] = value ? 1f : 0f;
        public bool GetBool(string name) => parameters.TryGetValue(StringToHash(name), out float v) && v != 0f;
        public void SetTrigger(string name) => parameters[StringToHash(name)] = 1f;

        // The host plays a state as the controller would reach it; the state is kept for GetCurrentAnimatorStateInfo.
        public void Play(string stateName) => stateHash = StringToHash(stateName);
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { hash = stateHash };

        public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) => ikPositions[(int)goal] = goalPosition;
        public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation) => ikRotations[(int)goal] = goalRotation;
        public void SetIKPositionWeight(AvatarIKGoal goal, float value) => ikPositionWeights[(int)goal] = value;
        public void SetIKRotationWeight(AvatarIKGoal goal, float value) => ikRotationWeights[(int)goal] = value;
    }
}
