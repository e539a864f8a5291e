/*
 * Runs one directional quick-time dodge and then removes itself. startReaction spawns the prompt
 * UI and stores the expected direction (0 or 1), the time allowed and the arm to track. Each frame
 * Update turns the camera toward the arm, keeps the prompt on it and grows the circle. After a
 * short grace period it reads input: the right direction succeeds, the wrong one fails, Tab skips
 * as a success, and running out of time fails. CleanupQTE destroys the UI, reports the result
 * through OnQTEComplete and destroys the component; OnDestroy stops the QTE if the component is
 * removed any other way.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.InputSystem;

public class qtemanager : MonoBehaviour
{
    /// <summary>
    /// Seconds allowed for input after the grace period ends.
    /// </summary>
    private float reactionDelay;
    private float QTETimer;
    private bool haveReaction;

    public System.Action<bool> OnQTEComplete;

    private int direction;

    private PlayerController playerController;

    private GameObject qteUI;

    private InputAction moveAction;
    private TextMeshProUGUI textUI;
    private RawImage circle;

    // gestion du gamepad
    private bool isGamepad = false;

    private Transform targetArm;
    private Canvas uiCanvas;
    /// <summary>
    /// Grace period before input is read and the circle starts growing.
    /// </summary>
    private float waitingTime = 0.15f;
    /// <summary>
    /// Makes CleanupQTE run once, so OnQTEComplete fires at most one time.
    /// </summary>
    private bool wasCleanedUp = false;

    void Start()
    {
        PlayerInput playerInput = GetComponentInParent<PlayerInput>();
        if (playerInput != null)
        {
            moveAction = playerInput.actions["Move"];
        }

        // The gamepad check is made once at Start, so a pad plugged in later is not picked up by
        // this instance.
        isGamepad = Gamepad.current != null;
    }

    void Update()
    {
        if (haveReaction)
        {
            if (targetArm != null && playerController != null)
            {
                playerController.UpdateCameraToTarget(targetArm.position);
            }

            if (qteUI != null && targetArm != null)
            {
                qteUI.transform.position = Camera.main.WorldToScreenPoint(targetArm.position);
            }

            QTETimer += Time.deltaTime;

            // Example: with delay 1 the QTE fails at 1.15 s.
            if (QTETimer >= reactionDelay + waitingTime)
            {
                haveReaction = false;
                CleanupQTE(false);
                return;
            }

            // Tab stops the QTE and resumes actions, and is reported as a success.
            if (Keyboard.current != null && Keyboard.current.tabKey.wasPressedThisFrame)
            {
                if (playerController != null)
                {
                    playerController.StopQTE();
                }
                if (playerController != null)
                {
                    playerController.ResumeActions();
                }
                
                CleanupQTE(true);
                return;
            }

            if (moveAction != null && QTETimer >= waitingTime)
            {
                // Stick or keys past 0.5 left mean direction 0 and past 0.5 right mean direction
                // 1; on a pad Y maps to 0 and B to 1, checked as held buttons.
                Vector2 input = moveAction.ReadValue<Vector2>();

                // Controller input
                if (isGamepad)
                {
                    if (Gamepad.current.bButton.isPressed) CheckInput(1);
                    if (Gamepad.current.yButton.isPressed) CheckInput(0);
                }

                // Keyboard / stick input
                if (input.x < -0.5f) CheckInput(0);
                else if (input.x > 0.5f) CheckInput(1);
            }

            if (circle != null && QTETimer >= waitingTime)
            {
                // The circle grows from 0 at the end of the grace period to 2 at timeout: with
                // delay 1 and timer 0.65 the scale is 1.
                float scale = Mathf.Lerp(0f, 2f, (QTETimer - waitingTime) / reactionDelay);
                circle.transform.localScale = new Vector3(scale, scale, 1f);
            }
        }
    }

    private void CheckInput(int inputDirection)
    {
        // Any wrong direction fails at once rather than waiting for the timeout.
        if (inputDirection == direction)
        {
            Debug.Log("QTE Réussi! Bonne direction!");
            if (playerController != null)
            {
                playerController.TriggerDodgeCameraEffect(direction);

                // Assumes the player object also carries a SwimmingController, whose arm release
                // and punch trigger play the dodge.
                playerController.GetComponent<SwimmingController>().DisableArmForQte();
            }
            CleanupQTE(true);
        }
        else
        {
            Debug.Log("QTE Raté! Mauvaise direction!");
            CleanupQTE(false);
        }
    }

    private void CleanupQTE(bool success)
    {
        if (wasCleanedUp) return;
        wasCleanedUp = true;

        haveReaction = false;
        if (qteUI != null)
        {
            Destroy(qteUI);
            qteUI = null;
        }
        
        // The callback runs before Destroy(this), and Unity only removes the component at the end
        // of the frame.
        OnQTEComplete?.Invoke(success);
        Destroy(this);
    }

    void OnDestroy()
    {
        // Reached only when the component is destroyed without CleanupQTE; in that case no result
        // is reported.
        if (!wasCleanedUp)
        {
            if (playerController != null)
            {
                playerController.StopQTE();
            }
            if (qteUI != null)
            {
                Destroy(qteUI);
            }
        }
    }

    public void startReaction(float delay, PlayerController pc, GameObject ui, Transform armTarget, int dodgeDirection)
    {
        haveReaction = true;
        reactionDelay = delay;
        playerController = pc;
        QTETimer = 0f;
        targetArm = armTarget;
        direction = dodgeDirection;
        
        // A copy of the passed UI is spawned and activated, and that copy is what CleanupQTE
        // destroys.
        qteUI = Instantiate(ui);
        qteUI.SetActive(true);

        uiCanvas = qteUI.GetComponent<Canvas>();
        if (uiCanvas != null)
        {
            // Overlay mode lets the screen-space pixel position from WorldToScreenPoint be used
            // directly as the UI position.
            uiCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
        }
        
        qteUI.transform.position = Camera.main.WorldToScreenPoint(targetArm.position);
        
        textUI = qteUI.GetComponentInChildren<TextMeshProUGUI>();
        circle = qteUI.GetComponentInChildren<RawImage>();

        if (textUI != null)
        {
            Debug.Log(direction);
            // Keyboard labels are set first, and a connected gamepad then replaces them with its
            // button names.
            textUI.text = direction == 0 ? "Q" : "D";
        }

        // Affichage contextuel manette
        if (Gamepad.current != null && textUI != null)
        {
            textUI.text = direction == 0 ? "Y" : "B";
        }
    }
}
