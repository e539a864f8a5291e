using UnityEngine;

/// <summary>
/// Pressed while an enemy or the player stands high enough on it; while pressed, the linked door
/// cannot be opened.
/// </summary>
public class PressurePlate : MonoBehaviour
{
    [SerializeField] private Animator animator;
    [SerializeField] private float distance = 0.5f;
    public bool isActive;
    [SerializeField] private GameObject door;

    void OnTriggerStay(Collider other)
    {
        if (other.CompareTag("Enemy") || other.CompareTag("Player"))
        {
            // check if mob is on plate zone 
            if (other.transform.position.y - transform.position.y > distance)
            {
                if (!isActive)
                {
                    ChangePlateState(true);
                   
                }
            }
            else
            {
                // if mob is not in the zone 
                if (isActive)
                {
                    ChangePlateState(false);
                }
            }
        }
    }
    void OnTriggerExit(Collider other)
    {
        // Only an enemy or the player leaving releases the plate; one still on it presses it again
        // at its next OnTriggerStay.
        if (other.CompareTag("Enemy") || other.CompareTag("Player"))
        {
            ChangePlateState(false);
        }
    }
    void ChangePlateState(bool state){
        isActive = state;
        animator.SetBool("IsPressed",state);
        door.GetComponentInChildren<OpenDoor>().canBeOpen = !state;
    }
}
