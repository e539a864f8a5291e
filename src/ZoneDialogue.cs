/*
 * Starts a named dialogue through DialogueManager when the player enters the zone and tells it
 * when the player leaves. On entry it stops the player's sounds and sets the cursor mode. It also
 * passes itself so OnDialogueFinished can be called back to activate objects. With
 * allowDialogueLoop off, the name is stored in a static set shared by all zones. Later entries
 * then skip the dialogue and run the end actions directly.
 */
using System.Collections.Generic;
using UnityEngine;

public class ZoneDialogue : MonoBehaviour
{
    [SerializeField] private string dialogueName;

    [SerializeField] private DialogueManager dialogue;

    [SerializeField] private bool stopsPlayer = true;
    [SerializeField] private bool unlockCursor = true;

    public bool isPlayerInZone = false;
    public bool dialogueHasBeenPlayed = false;

    [SerializeField] private GameObject[] objectsToActivateOnDialogueEnd;

    [Header("Dialogue Pool Settings")]
    [SerializeField] private bool allowDialogueLoop = true;

    /// <summary>
    /// Static, so entries outlive any one zone. Zones with the same dialogueName share one entry
    /// until ResetDialoguePool or ResetAllPlayedDialogues clears it.
    /// </summary>
    private static HashSet<string> playedDialogues = new HashSet<string>();




    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            if (!allowDialogueLoop && playedDialogues.Contains(dialogueName))
            {
                OnDialogueFinished();
                return;
            }

            // While the flag is set, further entries do nothing until OnTriggerExit clears it.
            if (!isPlayerInZone)
            {
                isPlayerInZone = true;

                PlayerAudio playerAudio = other.transform.root.GetComponentInChildren<PlayerAudio>();
                if (playerAudio != null)
                {
                    playerAudio.StopAllSounds();
                }

                if (unlockCursor)
                {
                    Cursor.lockState = CursorLockMode.Confined;
                }
                else
                {
                    Cursor.lockState = CursorLockMode.Locked;
                }

                dialogue.Activate(dialogueName, stopsPlayer, unlockCursor, this);
                dialogueHasBeenPlayed = true;

                if (!allowDialogueLoop)
                {
                    playedDialogues.Add(dialogueName);
                }
            }
        }
    }


    void OnTriggerExit(Collider other)
    {
        // Exit checks the tag on the collider's root, while entry checks the collider's own tag.
        if (other.transform.root.CompareTag("Player"))
        {
            isPlayerInZone = false;

            if (dialogue != null)
            {
                dialogue.NotifyPlayerLeftZone();
            }
        }
    }

    public void OnDialogueFinished()
    {
        if (objectsToActivateOnDialogueEnd != null && objectsToActivateOnDialogueEnd.Length > 0)
        {
            foreach (GameObject objectToActivate in objectsToActivateOnDialogueEnd)
            {
                if (objectToActivate != null)
                {
                    objectToActivate.SetActive(true);
                    // hasWatch is set once for every non-null object activated, whatever that
                    // object is.
                    GameManager.Instance.hasWatch = true;
                }
            }
        }
    }

    public void ResetDialoguePool()
    {
        dialogueHasBeenPlayed = false;
        playedDialogues.Remove(dialogueName);
    }

    public static void ResetAllPlayedDialogues()
    {
        playedDialogues.Clear();
    }
}
