/*
 * A one-time door: Interact works only when the door is closed, allowed to open and not already
 * opening. It then waits 25/60 s and triggers the door animator. It also sets its own isUse bool,
 * plays the open sound and dims the highlight. Nothing here closes the door again, and isOpen
 * stays true.
 */
using UnityEngine;
using Unity.VisualScripting;
using System.Collections;

public class OpenDoor : MonoBehaviour, Iinteractable
{
    public Animator animator;
    [SerializeField] private UnityEngine.Audio.AudioMixerGroup mixerGroup;
    [Header("Audio")]
    [Tooltip("Le son joué lors de l'ouverture de la porte")]
    [SerializeField] private AudioClip openSound;
    private AudioSource source;
    private Animator ownAnimator;
    public bool interacting;
    public bool isOpen;
    /// <summary>
    /// A PressurePlate clears this while it is pressed.
    /// </summary>
    public bool canBeOpen = true;
    [SerializeField] AutoHighlight highlight;
     void Start()
    {
        if (animator == null)
        {
            // With no animator assigned, the first one found on this object or its children is
            // used, which can be ownAnimator itself.
            animator = GetComponentInChildren<Animator>();
        }
        ownAnimator = GetComponent<Animator>();
        // The AudioSource is added at runtime so it can be routed to mixerGroup.
        source = gameObject.AddComponent<AudioSource>();
        source.outputAudioMixerGroup = mixerGroup;
    }

    public void Interact(Inventory inventory)
    {
        Debug.Log("Interacted with door");

        if (isOpen == false && canBeOpen && !interacting)
        {
            // The routine runs once, even when Interact comes again during its delay.
            interacting = true;
            StartCoroutine(openDoorRoutine());
        }
    }

    public IEnumerator openDoorRoutine()
    {
        yield return new WaitForSeconds(25f / 60f);
        animator.SetTrigger("openComplete");
        ownAnimator.SetBool("isUse",true);
        if (openSound != null)
        {
            source.PlayOneShot(openSound);
        }
        isOpen = true;
        highlight.SetGlowingStrenght(0f);

    }

}
