/*
 * Cycles through the watch pages when the SwitchWatchMenu action is performed while the watch is
 * open. It reads the vertical axis as the step and keeps exactly one page active.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class SwapWatchMenu : MonoBehaviour
{

    [SerializeField] GameObject[] menuPages;
    int index = 0;

    InputAction switchMenu;
    WatchManager watch;

    void Start()
    {
        watch = GetComponentInParent<WatchManager>();
        switchMenu = InputSystem.actions.FindAction("SwitchWatchMenu");
        if (switchMenu != null)
        {
            switchMenu.performed += OnSwitchMenuPerformed;
        }
    }
    void Update()
    {

    }
    
    public void ChangePage(int input)
    {
        // menuPages must not be empty. With 3 pages at index 0 and input -1: -1 % 3 = -1, plus 3
        // gives 2, and (0 + 2) % 3 = 2. At index 2 with input 1: (2 + 1 + 3) % 3 = 0.
        index = (index + input % menuPages.Length + menuPages.Length) % menuPages.Length;
        foreach (var menu in menuPages)
        {
            menu.SetActive(false);
        }
        menuPages[index].SetActive(true);
    }

    void OnSwitchMenuPerformed(InputAction.CallbackContext context)
    {
        if (watch.watchActive)
        {
            float newInput = switchMenu.ReadValue<Vector2>().y;
            // The cast truncates toward zero, so only |y| of at least 1 changes the page. A value
            // of 0 just reactivates the current page.
            ChangePage((int)newInput);
        }
    }

    void OnDestroy()
    {
        // Removing the handler stops the action from calling back into a destroyed component.
        if (switchMenu != null)
        {
            switchMenu.performed -= OnSwitchMenuPerformed;
        }
    }
}
