/*
 * Drives the 3D main menu as a singleton. A title screen waits for any key or a left click, then
 * enables head look and unlocks interactions one frame later. HandleInteraction accepts one
 * interactable at a time through IsBusy. Where configured, it plays a VHS insert or door
 * animation, then zooms the camera through MenuCameraController and loads the game, quits, or
 * opens the options or credits panel. Closing a panel sends the camera back to default, and
 * UnlockMenu then clears IsBusy and restores head look. SetCursorState keeps the system cursor and
 * the custom cursor in step with UI mode.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

public class MainMenuManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to run Awake; any later instance destroys its whole GameObject.
    /// </summary>
    public static MainMenuManager Instance { get; private set; }

    [Header("References")] [SerializeField]
    private MenuCameraController m_CameraController;

    [SerializeField] private MenuHeadLook m_HeadLook;

    [SerializeField] private AudioSource m_BackgroundMusic;

    [SerializeField] private GameObject m_CustomCursor;

    [Header("Panels")] [SerializeField] private GameObject m_TitleScreenPanel;

    [SerializeField] private GameObject m_OverlayBlocker;
    [SerializeField] private GameObject m_OptionsPanel;
    [SerializeField] private GameObject m_CreditsPanel;

    [Header("VHS Animation (Play)")]
    [SerializeField]
    private float m_VhsInsertDuration = 1f;

    [SerializeField] private Transform m_VhsCassette;
    [SerializeField] private Transform m_VhsTargetPosition;
    [SerializeField] private float m_WaitBeforeLoad = 0.5f;

    [Header("Door Animation (Quit)")]
    [SerializeField]
    private float m_WaitBeforeQuit = 0.5f;
    [SerializeField]
    private Animator m_DoorAnimator;
    [SerializeField]
    private float m_doorAnimationDuration = 0.5f;

    [Header("Game")]
    [SerializeField]
    private string m_GameSceneName = "Merge";

    // État
    private bool m_IsAtTitleScreen = true;
    /// <summary>
    /// Blocks HandleInteraction while a transition runs. It starts true in Awake and is cleared one
    /// frame after the title screen is left, when a panel opens, or in UnlockMenu.
    /// </summary>
    public bool IsBusy { get; private set; }

    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;

        // Starts with options, credits and the overlay hidden, so only the title panel shows.
        CloseAllPanelsImmediate();

        if (m_TitleScreenPanel != null)
            m_TitleScreenPanel.SetActive(true);

        // Interaction stays blocked until the title screen is dismissed.
        IsBusy = true;

        if (m_HeadLook != null)
            m_HeadLook.SetLookEnabled(false);

        // Hides and locks the system cursor; because IsBusy is already true, the custom cursor
        // stays hidden too.
        SetCursorState(false);
        
        if(m_BackgroundMusic != null && !m_BackgroundMusic.isPlaying)
        {
            m_BackgroundMusic.Play();
        }
        
    }

    void Update()
    {
        if (m_IsAtTitleScreen)
        {
            // Any keyboard key or a left mouse click leaves the title screen; the null checks
            // cover a missing device.
            if (
                (Keyboard.current != null && Keyboard.current.anyKey.wasPressedThisFrame) ||
                (Mouse.current != null && Mouse.current.leftButton.wasPressedThisFrame))
            {
                StartMain3DMenu();
            }
        }

        if (m_OptionsPanel.gameObject.activeSelf || m_CreditsPanel.gameObject.activeSelf)
        {
            // While options or credits is shown, the project-wide Back action closes the panel and
            // sends the camera back.
            if (InputSystem.actions.FindAction("Back").WasPressedThisFrame())
                {
                    CloseOpenedPanel();
                }
        }
    }

    private void StartMain3DMenu()
    {
        m_IsAtTitleScreen = false;

        if (m_TitleScreenPanel != null)
            m_TitleScreenPanel.SetActive(false);

        if (m_HeadLook != null)
            m_HeadLook.SetLookEnabled(true);

        // IsBusy is cleared only on the next frame, so during the frame that dismissed the title
        // screen HandleInteraction still refuses input.
        StartCoroutine(UnlockInteractionsNextFrame());
    }

    private IEnumerator UnlockInteractionsNextFrame()
    {
        yield return null;

        IsBusy = false;
        // Called again now that IsBusy is false, so the custom cursor, hidden until now, becomes
        // active.
        SetCursorState(false);
    }

    public void HandleInteraction(InteractableObject interactable)
    {
        // A null interactable, or one arriving during another transition, is ignored.
        if (interactable == null || IsBusy)
            return;

        // IsBusy is set before SetCursorState, so the custom cursor is hidden for the whole
        // transition.
        IsBusy = true;
        SetCursorState(false);

        if (m_HeadLook != null)
            m_HeadLook.SetLookEnabled(false);

        if (
            interactable.Action ==
            InteractableObject.MenuAction.NewGame)
        {
            // The cassette animation runs only when both transforms are assigned; otherwise the
            // camera zooms straight in and LoadGameScene runs when the zoom ends.
            if (
                m_VhsCassette != null &&
                m_VhsTargetPosition != null)
            {
                StartCoroutine(InsertVhsThenZoomAndLoad(interactable.FocusPoint));
                return;
            }

            m_CameraController.FocusOn(
                interactable.FocusPoint,
                LoadGameScene);

            return;
        }

        if (interactable.Action == InteractableObject.MenuAction.Quit)
        {
            // Without a door animator, the camera zooms and then quits directly.
            if (m_DoorAnimator != null)
            {
                StartCoroutine(OpenDoorThenZoomAndQuit(interactable.FocusPoint));
                return;
            }
            
            m_CameraController.FocusOn(
                interactable.FocusPoint,
                QuitGame);
            
            return;
        }

        // Options, Credits and any other action zoom first and then run ExecuteAction.
        m_CameraController.FocusOn(
            interactable.FocusPoint,
            () => ExecuteAction(interactable.Action));
    }
    // --- ANIMATION COROUTINES ---

    private IEnumerator InsertVhsThenZoomAndLoad(Transform focusPoint)
    {
        // 1. Insertion de la VHS
        Vector3 startPosition = m_VhsCassette.position;
        Vector3 targetPosition = m_VhsTargetPosition.position;
        float elapsedTime = 0f;

        // The lerp factor is elapsedTime / duration: with the default 1 s and 0.25 s elapsed, the
        // cassette sits a quarter of the way to the target.
        while (elapsedTime < m_VhsInsertDuration)
        {
            m_VhsCassette.position = Vector3.Lerp(startPosition, targetPosition, elapsedTime / m_VhsInsertDuration);
            elapsedTime += Time.deltaTime;
            yield return null;
        }
        m_VhsCassette.position = targetPosition; // S'assurer d'arriver pile à l'endroit

        // 2. Zoom de la caméra
        bool isZoomFinished = false;
        // The callback only sets a local flag; the loop below checks it each frame, so the
        // coroutine resumes once the zoom has finished.
        m_CameraController.FocusOn(focusPoint, () => { isZoomFinished = true; });

        while (!isZoomFinished)
        {
            yield return null;
        }

        // Loading here goes through LoadingManager rather than LoadGameScene, so the
        // CanStreamedLevelBeLoaded check does not apply on this path.
        yield return new WaitForSeconds(m_WaitBeforeLoad);

        // 3. Chargement de la scène
        LoadingManager.Instance.LoadScene(m_GameSceneName);
    }

    private IEnumerator OpenDoorThenZoomAndQuit(Transform focusPoint)
    {
        // 1. Ouverture de la porte
        m_DoorAnimator.SetBool("isOpen", true);
        
        // The wait is a fixed duration and does not read the animator's state.
        yield return new WaitForSeconds(m_doorAnimationDuration);

        // 2. Zoom de la caméra
        bool isZoomFinished = false;
        m_CameraController.FocusOn(focusPoint, () => { isZoomFinished = true; });

        while (!isZoomFinished)
        {
            yield return null;
        }
        
        yield return new WaitForSeconds(m_WaitBeforeQuit);

        // 3. Quitter le jeu
        QuitGame();
    }

    /// <summary>
    /// Only Options and Credits open a panel; every other action that reaches this switch just
    /// unlocks the menu.
    /// </summary>
    private void ExecuteAction(InteractableObject.MenuAction action)
    {
        switch (action)
        {
            case InteractableObject.MenuAction.Options:
                OpenOptions();
                break;

            case InteractableObject.MenuAction.Credits:
                OpenCredits();
                break;

            default:
                UnlockMenu();
                break;
        }
    }

    private void LoadGameScene()
    {
        // If the scene cannot be loaded, the menu unlocks instead, without sending the camera back
        // to default.
        if (Application.CanStreamedLevelBeLoaded(m_GameSceneName))
        {
            SceneManager.LoadScene(m_GameSceneName);
        }
        else
        {
            UnlockMenu();
        }
    }

    private void OpenOptions()
    {
        // Hides any other panel first, so only one panel and the overlay blocker are shown.
        CloseAllPanelsImmediate();

        if (m_OverlayBlocker != null)
            m_OverlayBlocker.SetActive(true);

        if (m_OptionsPanel != null)
            m_OptionsPanel.SetActive(true);

        // UI mode frees and shows the system cursor, and the custom cursor stays hidden whatever
        // IsBusy is; clearing IsBusy afterwards lets new interactions through while the panel is
        // open.
        SetCursorState(true);
        IsBusy = false;
    }

    private void OpenCredits()
    {
        CloseAllPanelsImmediate();

        if (m_OverlayBlocker != null)
            m_OverlayBlocker.SetActive(true);

        if (m_CreditsPanel != null)
            m_CreditsPanel.SetActive(true);

        SetCursorState(true);
        IsBusy = false;
    }

    /// <summary>
    /// Called by the Back action and by MainMenuButtonHandler.BackToTitle. It hides the panels,
    /// recenters head look and keeps interactions blocked until the camera is back, when UnlockMenu
    /// runs.
    /// </summary>
    public void CloseOpenedPanel()
    {
        CloseAllPanelsImmediate();

        // Without a camera controller, the menu unlocks at once.
        if (m_CameraController == null)
        {
            UnlockMenu();
            return;
        }

        IsBusy = true;

        if (m_HeadLook != null)
            m_HeadLook.RecenterLook();

        m_CameraController.ReturnToDefault(UnlockMenu);
    }

    private void CloseAllPanelsImmediate()
    {
        if (m_OverlayBlocker != null)
            m_OverlayBlocker.SetActive(false);

        if (m_OptionsPanel != null)
            m_OptionsPanel.SetActive(false);

        if (m_CreditsPanel != null)
            m_CreditsPanel.SetActive(false);
    }

    private void UnlockMenu()
    {
        IsBusy = false;

        if (m_HeadLook != null)
            m_HeadLook.SetLookEnabled(true);

        SetCursorState(false);
    }

    /// <summary>
    /// When uiMode is true the system cursor is shown and free; when false it is hidden and locked.
    /// The custom cursor shows only outside UI mode while not busy, so whoever changes IsBusy calls
    /// this afterwards to refresh it, as UnlockMenu does.
    /// </summary>
    private void SetCursorState(bool uiMode)
    {
        Cursor.visible = uiMode;
        Cursor.lockState = uiMode ? CursorLockMode.None : CursorLockMode.Locked;

        if (m_CustomCursor != null)
            m_CustomCursor.SetActive(!uiMode && !IsBusy);
    }

    private void QuitGame()
    {
        Application.Quit();
    }
    
    /// <summary>
    /// True while options or credits is active; unassigned panels count as closed.
    /// </summary>
    public bool IsAPanelOpened()
    {
        return (m_OptionsPanel != null && m_OptionsPanel.activeSelf) ||
               (m_CreditsPanel != null && m_CreditsPanel.activeSelf);
    }
}
