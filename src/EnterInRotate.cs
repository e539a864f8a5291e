/*
 * Enters and leaves a rotation puzzle by toggling every object in rotateObject. Interact starts
 * the use animation. After 25/60 s it flips the objects and marks the puzzle active. While the
 * puzzle is active, pressing Interact flips the objects back. It then waits a half-second before
 * the highlight returns and re-entry is allowed.
 */
using UnityEngine;
using Unity.VisualScripting;
using System.Collections;

public class EnterInRotate : MonoBehaviour, Iinteractable
{
    public GameObject[] rotateObject;
    public bool isInEnigme = false;
    private bool _isCoolingDown = false;
    private Animator animator;
    private UnityEngine.InputSystem.InputAction interact;
    AutoHighlight highlight;
    void Start()
    {
        animator = GetComponent<Animator>();
        highlight = GetComponentInChildren<AutoHighlight>();
        interact = UnityEngine.InputSystem.InputSystem.actions.FindAction("Interact");
    }

    void Update()
    {
        // isInEnigme turns true only after the delay, so the press used to enter does not also
        // exit in the same frame.
        if (interact.WasPressedThisFrame() && isInEnigme == true)
        {
            ExitEnigme();
        }
    }

    public void Interact(Inventory inventory)
    {
        if (!isInEnigme && !_isCoolingDown)
        {
            animator.SetBool("isUse", true);
            highlight.SetGlowingStrenght(0f);
            // Blocks a second entry during the delay, so the objects are swapped once.
            _isCoolingDown = true;
            StartCoroutine(PlayEnigme());
        }
    }


    void ExitEnigme()
    {
        foreach (GameObject obj in rotateObject)
        {
            obj.SetActive(!obj.activeSelf);
        }
        isInEnigme = false;
        animator.SetBool("isUse", false);
        StartCoroutine(ExitCooldown());
    }
    IEnumerator ExitCooldown()
    {
        _isCoolingDown = true;
        yield return new WaitForSeconds(0.5f);
        highlight.SetGlowingStrenght(0.3f);
        _isCoolingDown = false;
    }

    public IEnumerator PlayEnigme()
    {
        yield return new WaitForSeconds(25f / 60f);
        foreach (GameObject obj in rotateObject)
        {
            obj.SetActive(!obj.activeSelf);
        }
        isInEnigme = true;
        _isCoolingDown = false;
    }
}
