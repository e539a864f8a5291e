/*
 * Opens a door once enough collectibles have been gathered, for doors that need one or two. In
 * Start, if the GameManager flag for this door is already set, the door is moved up by
 * openedOffset to its open spot. Otherwise CheckIfCanOpen compares the collected total to the
 * requirement. If there are enough, it switches to the door camera, hides the player UI, plays the
 * open animation and sets the flag, and ReturnToPlayerView restores the player view after a fixed
 * delay.
 */
using UnityEngine;
using System.Collections;

public class AutomaticDoor : MonoBehaviour
{
    [Header("Configuration d'Ouverture")]
    [Tooltip("Nombre de composants nécessaires pour ouvrir cette porte")]
    [SerializeField] private int requiredComponents = 1;

    [SerializeField] private Animator animator;

    [SerializeField] GameObject cam;
    [SerializeField] GameObject rawImage;

    Vector3 openedOffset = new Vector3(0f, 3.94f, 0f);

    void Start()
    {
        // Only requirements of 1 and 2 are handled, and the check runs only from Start, so
        // collecting more later in the same scene does not open the door.
        if(requiredComponents == 1)
        {
            if(GameManager.Instance.firstDoor)
            {
                transform.position += openedOffset;
            } else
            {
                CheckIfCanOpen();
            }
        }

        if(requiredComponents == 2)
        {
            if (GameManager.Instance.secondDoor)
            {
                transform.position += openedOffset;
            } else
            {
                CheckIfCanOpen();
            }
        }
    }

    void Update()
    {
        
    }

    private void CheckIfCanOpen()
    {
        if (CollectibleManager.instance == null)
        {
            return; // Sécurité si le manager n'existe pas encore ou est absent de la scène
        }

        if (CollectibleManager.instance.GetTotalCollected() >= requiredComponents)
        {
            cam.SetActive(true);
            rawImage.SetActive(false);
            PlayerUI.instance.HideUIElements();
            animator.SetBool("isOpen", true);
            StartCoroutine(ReturnToPlayerView());

            // The flag is set only when the door actually opens, so the next Start places the door
            // open at once without replaying the camera sequence.
            if (requiredComponents == 1)
            {
                GameManager.Instance.firstDoor = true;
            }

            if(requiredComponents == 2)
            {
                GameManager.Instance.secondDoor = true;
            }

        }
    }

    private IEnumerator ReturnToPlayerView()
    {
        yield return new WaitForSeconds(0.867f);

        cam.SetActive(false);
        rawImage.SetActive(true);
        PlayerUI.instance.ShowUIElements();
    }
}
