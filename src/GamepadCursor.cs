using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Moves the system cursor with the gamepad stick in menus.
/// </summary>
public class GamepadCursor : MonoBehaviour
{
   [SerializeField] private float cursorSpeed = 1000f;
   
   private Vector2 cursorPosition;
   private InputAction cursorMoveAction;

   private void Start()
   {
      cursorPosition = new Vector2(Screen.width / 2f, Screen.height / 2f);
      cursorMoveAction = InputSystem.actions.FindAction("GamepadMove");
   }

   private void Update()
   {
      // Works only while the cursor is unlocked and a gamepad is connected.
      if(Cursor.lockState != CursorLockMode.None || Gamepad.current == null) 
         return;
      
      HandleCursorPosition();
   }
   
   
   private void HandleCursorPosition()
   {
      // A mouse move takes the cursor: the stick carries on from where the mouse left it.
      if (Mouse.current.delta.ReadValue() != Vector2.zero)
         cursorPosition = Mouse.current.position.ReadValue();
      if (cursorMoveAction.IsPressed())
      {
         // Unscaled time keeps the cursor moving while time scale is 0. Full stick moves
         // cursorSpeed pixels per second, and the cursor stays on the screen.
         cursorPosition += cursorMoveAction.ReadValue<Vector2>() * cursorSpeed * Time.unscaledDeltaTime;
         cursorPosition.x = Mathf.Clamp(cursorPosition.x, 0f, Screen.width);
         cursorPosition.y = Mathf.Clamp(cursorPosition.y, 0f, Screen.height);
         Mouse.current.WarpCursorPosition(cursorPosition);
      }
   }
}
