using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;

/// <summary>
/// Shows the button sprite for the current input device and sizes the object to the sprite.
/// </summary>
public class ButtonDisplayHandler : MonoBehaviour
{
    [Header("Controller Button Sprites")]
    [SerializeField] private Sprite keyboardKey;
    [SerializeField] private Sprite nintendoSwitchButton;
    [SerializeField] private Sprite playstationButton;
    [SerializeField] private Sprite xboxButton;
    
    
    private Image image; 
    private Sprite spriteToDisplay;
    
    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        image = GetComponent<Image>();
        // An unknown gamepad keeps the sprite chosen before, so the keyboard one is the first.
        spriteToDisplay = keyboardKey;
    }

    // Update is called once per frame
    void Update()
    {
        // Runs every frame so that switching devices updates the icon.
        SetSpriteBasedOnCurrentController();
    }

    private void SetSpriteBasedOnCurrentController()
    {
        if (Gamepad.current == null)
        {
            spriteToDisplay = keyboardKey;
        }
        else
        {
            // Names must match exactly. Any other gamepad keeps the sprite chosen before.
            switch (Gamepad.current.displayName)
            {
                case "Pro Controller":
                    spriteToDisplay = nintendoSwitchButton;
                    break;
                case "DualShock 4":
                    spriteToDisplay = playstationButton;
                    break;
                case "Xbox Controller":
                    spriteToDisplay = xboxButton;
                    break;
            }
        }
        
        image.sprite = spriteToDisplay;
        // Size comes from the sprite's pixels: a 200×100 sprite gives scale (2, 1, 1).
        transform.localScale = new Vector3((spriteToDisplay.textureRect.width/100), (spriteToDisplay.textureRect.height/100), 1);
    }
}
