/*
 * Opens and closes the watch stat menu on the StatMenu action. Closing is always allowed. Opening
 * needs a Gun that is neither reloading nor unable to shoot. Toggling plays the arm animation,
 * swaps weapons and arm rig weights, and hides the crosshair. A coroutine then applies the pause
 * and cursor state through ToggleMenu, the IMenu method that ZoomWatch also calls. isAnimation
 * blocks new toggles until that coroutine ends.
 */
using UnityEngine;
using UnityEngine.Animations.Rigging;
using UnityEngine.InputSystem;

public class WatchManager : MonoBehaviour , IMenu
{
    [SerializeField] private GameObject weapons;
    [SerializeField] private GameObject descriptionBox;

    private InputAction toggleStatMenu;


    [SerializeField] private Animator armsAnim;
    [SerializeField] private Rig Arm1;
    [SerializeField] private Rig Arm2;
    private Gun currentWeapon;
    private CrossHair crossHair;

    public bool watchActive = false;
    private bool isAnimation;
    void Start()
    {
        toggleStatMenu = InputSystem.actions.FindAction("StatMenu");
    }

    void Update()
    {
        // The crosshair is looked up lazily, since the player UI may not exist yet at Start.
        if (!crossHair && GameManager.Instance.playerUI)
        {
            crossHair = GameManager.Instance.playerUI.GetComponentInChildren<CrossHair>();
        }
        if (toggleStatMenu.WasPressedThisFrame() && !isAnimation)
        {
            // If no Gun exists when opening, nothing happens, so the watch stays closed.
            currentWeapon = FindFirstObjectByType<Gun>();
            if (watchActive)
            {
                ToggleStatMenu();
            }
            else if (currentWeapon != null)
            {
                if (!currentWeapon.IsReloading() && currentWeapon.GetCanShoot())
                {
                    ToggleStatMenu();
                }
            }

        }
    }
    void ToggleStatMenu()
    {
        descriptionBox.SetActive(false);
        watchActive = !watchActive;
        isAnimation = true;
        armsAnim.SetBool("isWatch", watchActive);
        if (watchActive)
        {
            WeaponInventory.Instance.DisableAllWeapon();
            // Zero rig weight releases the arms from the weapon IK while the watch animation
            // plays. On close, the weight goes back to 1 before the weapon is enabled.
            Arm1.weight = 0;
            Arm2.weight = 0;
        }
        else
        {
            Arm1.weight = 1;
            Arm2.weight = 1;
            WeaponInventory.Instance.EnableCurrentWeapon(true);
        }
        crossHair.gameObject.SetActive(!watchActive);
        if (EagleVisionActivator.instance != null && EagleVisionActivator.instance.GetIsActivated())
        {
            EagleVisionActivator.instance.Desactivate();
        }
        StartCoroutine(attendRoutine(watchActive));
    }
    public void ToggleMenu(bool isLocked)
    {
        // A locked menu freezes scaled time, frees and shows the cursor, hides the weapons and
        // disables the PlayerController on this same GameObject.
        Time.timeScale = isLocked ? 0 : 1;
        Cursor.visible = isLocked;
        Cursor.lockState = isLocked ? CursorLockMode.None : CursorLockMode.Locked;
        GameManager.Instance.weapons.SetActive(!isLocked);
        gameObject.GetComponent<PlayerController>().enabled = !isLocked;
    }

    System.Collections.IEnumerator attendRoutine(bool isLock)
    {
        if (isLock)
        {
            // Opening waits 0.9 real seconds before locking, and realtime waiting works whatever
            // timeScale is. Closing unlocks after one frame.
            yield return new WaitForSecondsRealtime(0.9f);
        }
        else
        {
            yield return null;
        }
        ToggleMenu(isLock);
        // isAnimation is cleared only here, so StatMenu presses are ignored until the lock or
        // unlock has been applied.
        isAnimation = false;
    }

}
