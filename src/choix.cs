/*
 * Button callback that passes the next-line target and choice position, set by ShowChoices, to
 * DialogueManager.instance.StartPlayerDialogue.
 */
using UnityEngine;

public class choix : MonoBehaviour
{
    public int choiceTarget;
    public int choiceIndex;

    public void Choix()
    {
        DialogueManager.instance.StartPlayerDialogue(choiceTarget, choiceIndex);
    }
}
