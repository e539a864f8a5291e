/*
 * Lets the player rebind one binding of an input action interactively. StartRebind disables the
 * whole action map, shows a popup with the current binding and waits for input, and Escape
 * cancels. Either outcome hides the popup, re-enables the map and refreshes the label. A completed
 * rebind also stores the map's binding overrides as JSON in PlayerPrefs under "rebinds".
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.UI;
using TMPro;
using UnityEngine.InputSystem.Layouts;
using static UnityEngine.InputSystem.InputActionRebindingExtensions;

public class RebindUI : MonoBehaviour
{
    public InputActionReference actionReference;
    public int bindingIndex;

    public GameObject rebindPopup;
    public TMP_Text displayText;

    public TMP_Text currentBindingText;

    private RebindingOperation rebindOperation;
    private InputActionMap actionMap;

    private void Start()
    {
        actionMap = actionReference.action.actionMap;
        UpdateDisplay();
    }

    public void StartRebind()
    {
        // The Input System will not rebind an action while it is enabled, so the map stays
        // disabled until the operation ends.
        actionMap.Disable();

        rebindPopup.SetActive(true);
        currentBindingText.text = "Actuel : " + actionReference.action.GetBindingDisplayString(bindingIndex);

        // After a match, the operation waits 0.1 s for another matching control before completing.
        rebindOperation = actionReference.action.PerformInteractiveRebinding(bindingIndex)
             .WithCancelingThrough("<Keyboard>/escape")
            .OnMatchWaitForAnother(0.1f)
            .OnCancel(operation =>
            {
                InternalCancel();
            })
            .OnComplete(operation =>
            {
                operation.Dispose();

                rebindPopup.SetActive(false); // <-- ici tu ferme le popup
                UpdateDisplay();
                SaveRebinds();

                actionMap.Enable();
            })
            .Start();
    }

    private void InternalCancel()
    {
        if (rebindOperation != null)
        {
            rebindOperation.Dispose();
            rebindOperation = null;
        }
        actionMap.Enable();
        rebindPopup.SetActive(false);
        UpdateDisplay();
    }

    private void UpdateDisplay()
    {
        var displayString = actionReference.action.GetBindingDisplayString(bindingIndex);

        displayText.text = KeyNameLocalizer.Localize(displayString);
    }

    private void SaveRebinds()
    {
        // Saves every override in the map, not just this binding, so several RebindUI instances on
        // one map share one entry.
        string json = actionReference.action.actionMap.SaveBindingOverridesAsJson();
        PlayerPrefs.SetString("rebinds", json);
    }
}
