/*
 * Swaps between two panels: opening the controls screen hides the options screen, and closing it
 * shows the options screen again.
 */
using UnityEngine;

public class OpenControlsOption : MonoBehaviour
{
    [SerializeField] GameObject ControlsCommand;
    [SerializeField] GameObject OptionCommand;

    public void OpenControl()
    {
        ControlsCommand.SetActive(true);
        OptionCommand.SetActive(false);
    }

    public void CloseControl()
    {
        ControlsCommand.SetActive(false);
        OptionCommand.SetActive(true);
    }
}
