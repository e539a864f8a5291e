using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// Picks the gamepad sprite when a gamepad is connected and the keyboard sprite otherwise, only
/// when the object is enabled, so the prompt does not change while it stays shown.
/// </summary>
public class InteractButton : MonoBehaviour
{
    public Image image;
    public Sprite buttonKeySprite;
    public Sprite buttonGamepadSprite;

    private void OnEnable()
    {
        if (Gamepad.current == null)
        {
            image.sprite = buttonKeySprite;
        }
        if (Gamepad.current != null)
        {
            image.sprite = buttonGamepadSprite;
        }
    }
}
