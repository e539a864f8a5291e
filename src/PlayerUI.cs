using UnityEngine;
using TMPro;
using UnityEngine.InputSystem;

/// <summary>
/// Holds the player HUD: the interaction prompt and a list of UI elements that are all hidden while
/// a dialogue runs and shown again afterwards. Elements 0 and 1 are an either-or pair chosen by
/// drawAmmo, and every other element is plainly shown or hidden.
/// </summary>
public class PlayerUI : MonoBehaviour
{
    /// <summary>
    /// Static access point, overwritten by whichever PlayerUI runs Awake last.
    /// </summary>
    public static PlayerUI instance;
    
    [SerializeField] public GameObject interactText;
    [SerializeField] public GameObject[] UIElements;

    public bool drawAmmo = true;
    
    private void Awake()
    {
        instance = this;
    }

    private void OnEnable()
    {
        // Subscriptions live only while enabled, so a disabled HUD ignores dialogue events.
        DialogueManager.OnDialogueStarted += OnDialogueStarted;
        DialogueManager.OnDialogueFinished += OnDialogueFinished;
    }
    
    private void OnDisable()
    {
        DialogueManager.OnDialogueStarted -= OnDialogueStarted;
        DialogueManager.OnDialogueFinished -= OnDialogueFinished;
    }

    /// <summary>
    /// Toggles which of elements 0 and 1 is active, as ShowUIElements does, so UIElements needs at least two entries.
    /// </summary>
    public void SwitchDrawAmmo()
    {
        drawAmmo = !drawAmmo;

        if (drawAmmo)
        {
            UIElements[0].SetActive(true);
            UIElements[1].SetActive(false);
        }
        else
        {
            UIElements[0].SetActive(false);
            UIElements[1].SetActive(true);
            
        }
    }

    public void setInteractText(bool active)
    {
        interactText.SetActive(active);
    }

    private void OnDialogueStarted()
    {
        HideUIElements();
    }

    public void OnDialogueFinished()
    {
        ShowUIElements();
    }

    public void HideUIElements()
    {
        // Hides every element, including both halves of the ammo pair.
        foreach (var element in UIElements)
        {
            element.SetActive(false);
        }
    }
    
    /// <summary>
    /// Restores the HUD without losing the ammo choice: with drawAmmo false, element 0 stays off
    /// and element 1 turns on, and all others become active.
    /// </summary>
    public void ShowUIElements()
    {
        for (int i = 0; i < UIElements.Length; i++)
        {
            if (i == 0 || i == 1)
            {
                UIElements[i].SetActive((i == 0 && drawAmmo) || (i == 1 && !drawAmmo));
            }
            else
            {
                UIElements[i].SetActive(true);
            }
        }
    }
}
