using System.Collections;
using UnityEngine;

/// <summary>
/// Cinématique de fin : lancée par le ZoneTrigger quand le joueur immunisé entre dans la zone.
/// Le joueur est figé, les crédits défilent, puis la scène de fin est chargée par le LoadingManager.
/// Elle ne démarre qu'une seule fois, même si le joueur ressort et rentre dans la zone.
/// </summary>
public class EndGameCinematic : MonoBehaviour
{
    [Header("Crédits")]
    [Tooltip("Le panneau qui porte le ScrollingCredits, inactif dans la scène")]
    [SerializeField] private GameObject creditsPanel;
    [SerializeField] private float creditsDuration = 30f;

    [Header("Scène")]
    [SerializeField] private string sceneToLoad = "MenuRescale";

    private bool hasStarted = false;

    public void StartCinematic()
    {
        if (hasStarted) return;
        hasStarted = true;

        if (GameManager.Instance != null && GameManager.Instance.playerController != null)
            GameManager.Instance.playerController.playerCantMove = true;

        // Le ScrollingCredits démarre son défilement dans son OnEnable
        if (creditsPanel != null) creditsPanel.SetActive(true);

        StartCoroutine(EndSequence());
    }

    IEnumerator EndSequence()
    {
        yield return new WaitForSecondsRealtime(creditsDuration);
        LoadingManager.Instance.LoadScene(sceneToLoad);
    }
}
