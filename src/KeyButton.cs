/*
 * A keypad button plays its press animation and forwards the press to the DigitalCode on this
 * object or a parent, choosing the call by buttonType.
 */
using UnityEngine;

public class KeyButton : MonoBehaviour
{
    [SerializeField] private ButtonType buttonType;
    private DigitalCode digitCode;
    [SerializeField] private int digit;

    private Animator animator;
    void Start() //simply just call methodes 
    {
        // A DigitalCode is needed on this object or an ancestor for presses to work.
        digitCode = GetComponentInParent<DigitalCode>();
        animator = GetComponent<Animator>();
    }

    void Update()
    {

    }
    public void IsPressed()
    {
        animator.SetTrigger("Pressed");
        switch (buttonType)
        {
            case ButtonType.Key:
                // Key buttons send their inspector digit as text, e.g. 7 becomes "7".
                digitCode.EnterDigit(digit.ToString());
                break;
            case ButtonType.Check:
                digitCode.CheckCode();
                break;
            case ButtonType.Close:
                digitCode.CloseKeypad();
                break;
            case ButtonType.Delete:
                digitCode.DeleteDigit();
                break;
        }

    }

    public enum ButtonType
    {
        Key = 0,
        Close = 1,
        Check = 2,
        Delete = 3
    }
}
