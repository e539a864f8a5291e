// Plain stand-in for Cinemachine 3's cameras (Unity.Cinemachine): CinemachineCamera with its lens and targets, and CinemachineBrain with its blend settings.
using System;
using UnityEngine;

namespace Unity.Cinemachine
{
    [Serializable]
    public struct LensSettings
    {
        public float FieldOfView;
    }

    [Serializable]
    public struct CameraTarget
    {
        public Transform TrackingTarget;
        public Transform LookAtTarget;
    }

    public class CinemachineCamera : MonoBehaviour
    {
        public LensSettings Lens = new LensSettings { FieldOfView = 40f };
        public CameraTarget Target;
    }

    [Serializable]
    public struct CinemachineBlendDefinition
    {
        public enum Styles { EaseInOut, EaseOut, HardIn }

        public Styles Style;
        public float Time;

        public CinemachineBlendDefinition(Styles style, float time)
        {
            Style = style;
            Time = time;
        }
    }

    public class CinemachineBlend
    {
        public float TimeInBlend;
        public float Duration;
    }

    public class CinemachineBrain : MonoBehaviour
    {
        public CinemachineBlendDefinition DefaultBlend = new CinemachineBlendDefinition(CinemachineBlendDefinition.Styles.EaseInOut, 2f);

        // The stand-in cuts between cameras: there is never a blend in progress.
        public CinemachineBlend ActiveBlend => null;
    }
}
