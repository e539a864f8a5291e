/*
 * Once the player has entered this trigger, holding numpad 6 and 7 together activates the Rat
 * object. isInside stays true after that first entry.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class RatHeinsenberg : MonoBehaviour
{
    [SerializeField] private GameObject Rat;

    private bool isInside;

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            isInside = true;
        }
    }

    void Update()
    {
        if (isInside && Keyboard.current.numpad6Key.isPressed && Keyboard.current.numpad7Key.isPressed)
        {
            Rat.SetActive(true);
        }
    }
}
