/*
 * Button callbacks play this object's AudioSource, then clear the shared pause flag or load the
 * "MenuRescale" scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class PauseButtonHandler : MonoBehaviour
{
    private AudioSource audioSource;

    void Start()
    {
        audioSource = GetComponent<AudioSource>();
    }

    public void ContinueButton()
    {
        audioSource.Play();
        PausingHandler.instance.theGameIsPaused = false;
    }

    public void QuitButton()
    {
        audioSource.Play();
        SceneManager.LoadScene("MenuRescale");
    }
}
