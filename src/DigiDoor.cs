/*
 * Drives the Animator's isOpen bool, applying the inspector value at Start and any later state
 * from setDoorState.
 */
using UnityEngine;

public class DigiDoor : MonoBehaviour
{
    private Animator animator;
    [SerializeField] private bool isOpen;
    void Start()
    {
        animator = GetComponent<Animator>();
        animator.SetBool("isOpen", isOpen);
    }

    public void setDoorState(bool state)
    {
        animator.SetBool("isOpen", state);
    }
}
