/*
 * Button callbacks for the menu's 2D panels: load the game scene, swap the title panel for the
 * settings or credits panel, return through MainMenuManager, or quit the application.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class MainMenuButtonHandler : MonoBehaviour
{
    [Header("Panel GameObjects")] [SerializeField]
    private GameObject titlePanel;

    [SerializeField] private GameObject settingsPanel;
    [SerializeField] private GameObject creditsPanel;

    void Start()
    {
    }

    void Update()
    {
    }

    public void PlayButton()
    {
        // Loads a fixed scene name and does not use MainMenuManager's configurable
        // m_GameSceneName.
        SceneManager.LoadScene("Merge");
    }

    public void SettingsButton()
    {
        titlePanel.SetActive(false);
        settingsPanel.SetActive(true);
    }

    public void CreditsButton()
    {
        titlePanel.SetActive(false);
        creditsPanel.SetActive(true);
    }

    /// <summary>
    /// Does nothing when no MainMenuManager instance exists, and it never reactivates titlePanel
    /// itself.
    /// </summary>
    public void BackToTitle()
    {
        if (MainMenuManager.Instance != null)
        {
            MainMenuManager.Instance.CloseOpenedPanel();
        }
    }

    public void QuitGame()
    {
        Application.Quit();
    }
}
