/*
 * Keeps one loader alive across scenes and wraps asynchronous scene loads in a fade. LoadScene
 * starts a coroutine that fades the screen image in over one second and shows the logo. It then
 * waits for the load to reach 0.9 and holds for timerLong more seconds before letting the scene
 * activate. Finally it hides the logo and fades the image out over about 2.5 seconds. isLoading
 * ignores new load requests until the whole sequence ends.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LoadingManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance in Awake; any later duplicate destroys its own object.
    /// </summary>
    public static LoadingManager Instance;
    [SerializeField] Image screen;
    [SerializeField] GameObject logo;

    public bool isLoading = false;
    /// <summary>
    /// Seconds the logo stays up after the load first reports 0.9 progress.
    /// </summary>
    public float timerLong = 2;
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Loads a scene by its name, will not work if the scene isn't added in the build.
    /// </summary>
    /// <param name="sceneName"> Name of the scene to load. </param>
    public void LoadScene(string sceneName)
    {
        if (!isLoading)
            StartCoroutine(LoadingCoroutine(sceneName));
    }

    public IEnumerator LoadingCoroutine (string sceneName)
    {
        isLoading = true;
        AsyncOperation operation = SceneManager.LoadSceneAsync(sceneName);
        // With activation held back, the new scene does not replace the current one while the fade
        // covers it, and progress stops at 0.9 until activation is allowed.
        operation.allowSceneActivation = false;
        float timer = 0;

        while(timer < 1)
        {
            timer += Time.deltaTime;

            SetScreenAlpha(timer);
     
            yield return null;
        }
        SetScreenAlpha(1);
        logo.SetActive(true);
        yield return new WaitWhile(() => operation.progress < 0.9f);

        timer = 0f;
        while (timer <= timerLong)
        {
            timer += Time.deltaTime;
            yield return null;
        }

        operation.allowSceneActivation = true;
        logo.SetActive(false);

        timer = 0;
        while(timer < 1)
        {
            // Dividing by 2.5 stretches the fade-out to about 2.5 seconds.
            timer += Time.deltaTime/2.5f;

            SetScreenAlpha(1 - timer);

            yield return null;
        }
        SetScreenAlpha(0);

        isLoading = false;
    }

    private void SetScreenAlpha(float alpha)
    {
        Color screenColor = screen.color;
        screenColor.a = alpha;
        screen.color = screenColor;
    }
}
