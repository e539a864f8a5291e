/*
 * Lets the player sway the menu view with the mouse or a gamepad within fixed limits. Yaw is
 * applied to this transform and pitch to a separate pitch transform, each as a base angle plus a
 * smoothed offset. Input only moves the clamped target offsets, and Update eases the current
 * offsets toward them. The base angles are taken at startup; SyncRotations rebases them on the
 * current pose and RecenterLook restores the startup values. While look is disabled or a menu
 * panel is open, Update writes nothing, which leaves the transforms to other code.
 */
using UnityEngine;

public class MenuHeadLook : MonoBehaviour
{
    [Header("Settings")]
    [Range(0.001f, 0.1f)]
    [SerializeField] private float m_LookSensitivity = 0.08f;
    [SerializeField] private float m_SmoothingSpeed = 8f;

    [Header("Yaw Limits")]
    [SerializeField] private float m_MinYaw = -35f;
    [SerializeField] private float m_MaxYaw = 35f;

    [Header("Pitch Limits")]
    [SerializeField] private float m_MinPitch = -20f;
    [SerializeField] private float m_MaxPitch = 15f;

    [Header("References")]
    [SerializeField] private Transform m_CameraPitch;

    /// <summary>
    /// Offsets in degrees, relative to the base angles. The targets follow input and the currents
    /// trail them.
    /// </summary>
    private float m_TargetYaw;
    private float m_TargetPitch;
    private float m_CurrentYaw;
    private float m_CurrentPitch;

    private float m_BaseYaw;
    private float m_BasePitch;

    /// <summary>
    /// Base angles captured in Awake and kept for RecenterLook.
    /// </summary>
    private float m_StartBaseYaw;
    private float m_StartBasePitch;

    private bool m_IsLookEnabled = true;

    private Vector2 lookDelta;
    private float m_gamepadSensitivity = 15f;

    private void Awake()
    {
        // Euler angles come back in 0..360, so 350 becomes -10 here. This keeps the base angles
        // and the clamp limits on one signed scale.
        m_BaseYaw = NormalizeAngle(transform.localEulerAngles.y);

        if (m_CameraPitch != null)
        {
            m_BasePitch = NormalizeAngle(m_CameraPitch.localEulerAngles.x);
        }

        m_StartBaseYaw = m_BaseYaw;
        m_StartBasePitch = m_BasePitch;
    }

    public void SetLookEnabled(bool isEnabled)
    {
        m_IsLookEnabled = isEnabled;
    }

    public void SyncRotations()
    {
        m_BaseYaw = NormalizeAngle(transform.localEulerAngles.y);
        m_TargetYaw = 0f;
        m_CurrentYaw = 0f;

        if (m_CameraPitch != null)
        {
            m_BasePitch = NormalizeAngle(m_CameraPitch.localEulerAngles.x);
            m_TargetPitch = 0f;
            m_CurrentPitch = 0f;
        }
    }

    public void RecenterLook()
    {
        // Only the targets are zeroed. The current offsets keep easing from where they are, so the
        // view drifts back rather than snapping.
        m_BaseYaw = m_StartBaseYaw;
        m_BasePitch = m_StartBasePitch;
        m_TargetYaw = 0f;
        m_TargetPitch = 0f;
    }

    private void Update()
    {
        if (!m_IsLookEnabled)
            return;

        if (MainMenuManager.Instance != null && MainMenuManager.Instance.IsAPanelOpened())
        {
            return;
        }

        if (UnityEngine.InputSystem.Mouse.current != null)
        {
            lookDelta = UnityEngine.InputSystem.Mouse.current.delta.ReadValue();
            MoveOnMenu();
        }

        if (UnityEngine.InputSystem.Gamepad.current != null)
        {
            // Gamepad look reads the "Move" action. A full stick deflection of 1 becomes 15 here,
            // which is 1.2 degrees per frame after the 0.08 sensitivity. If a mouse is also
            // present, both inputs are added in the same frame.
            var moveAction = UnityEngine.InputSystem.InputSystem.actions.FindAction("Move");
            var look = moveAction.ReadValue<Vector2>();
            lookDelta = look * m_gamepadSensitivity;
            MoveOnMenu();
        }

        // smooth from here!
        m_CurrentYaw = Mathf.Lerp(m_CurrentYaw, m_TargetYaw, Time.deltaTime * m_SmoothingSpeed);
        // Each lerp closes a fraction deltaTime times speed of the remaining gap. That is about 13
        // percent per frame at 60 fps with speed 8, so the motion eases out.
        m_CurrentPitch = Mathf.Lerp(m_CurrentPitch, m_TargetPitch, Time.deltaTime * m_SmoothingSpeed);

        transform.localRotation = Quaternion.Euler(0f, m_BaseYaw + m_CurrentYaw, 0f);

        if (m_CameraPitch != null)
        {
            m_CameraPitch.localRotation = Quaternion.Euler(m_BasePitch + m_CurrentPitch, 0f, 0f);
        }
    }

    private void MoveOnMenu()
    {
        m_TargetYaw += lookDelta.x * m_LookSensitivity;
        // Subtracted because a positive pitch angle tilts the view down, so moving the mouse up
        // looks up. For example, a 100-pixel mouse move at 0.08 adds 8 degrees before clamping.
        m_TargetPitch -= lookDelta.y * m_LookSensitivity;

        m_TargetYaw = Mathf.Clamp(m_TargetYaw, m_MinYaw, m_MaxYaw);
        m_TargetPitch = Mathf.Clamp(m_TargetPitch, m_MinPitch, m_MaxPitch);
    }

    private float NormalizeAngle(float angle)
    {
        while (angle > 180f)
            angle -= 360f;

        while (angle < -180f)
            angle += 360f;

        return angle;
    }

    public void SetLookSensitivity(float sensitivity)
    {
        // The floor matches the lower end of the inspector range, so a zero from the options
        // slider cannot freeze the look.
        m_LookSensitivity = Mathf.Max(0.001f, sensitivity);
    }
}
