using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// Shows a sequence of logos one at a time, each fading in, holding, then fading out on unscaled
/// time. After the last logo finishes it loads the menu scene.
/// </summary>
public class SplashScreenAnimationHandler : MonoBehaviour
{
    [Header("Animation Settings")]
    [SerializeField] private RawImage[] logos;
    public float fadeInDuration; 
    public float animDuration; 
    public float fadeOutDuration;

    private float animTimer = 0f; 
    private float logoAlpha = 0f;
    private int index = 0;

    void Start()
    {
        animTimer = 0f;
        logoAlpha = 0f;
        index = 0;


        // Every logo starts fully transparent, so only the current one becomes visible.
        for (int i = 0; i < logos.Length; i++)
        {
            logos[i].color = new Color(logos[i].color.r,logos[i].color.g,logos[i].color.b,0);   
        }
    }

    private void Update()
    {
        HandleAnimation();
    }

    private void HandleAnimation()
    {
        // Unscaled time keeps the sequence running even if time scale is 0.
        animTimer += Time.unscaledDeltaTime;
        // Example with fadeIn 1, anim 2 and fadeOut 1: at t=0.5 alpha is 0.5, at t=2 it is 1, at
        // t=3.5 it is 0.5, and from t=4 the next logo starts.
        if (animTimer <= fadeInDuration)
        {
            logoAlpha = Mathf.Lerp(0, 1, animTimer / fadeInDuration);
        }
        else if (animTimer > fadeInDuration && animTimer <= fadeInDuration + animDuration)
        {
            logoAlpha = 1f;
        }
        else if (animTimer > fadeInDuration + animDuration && animTimer <= fadeInDuration + animDuration + fadeOutDuration)
        {
            logoAlpha = Mathf.Lerp(1, 0, (animTimer - fadeInDuration - animDuration) / fadeOutDuration);
        }
        else
        {
            logoAlpha = 0f;
        }

        logos[index].color = new Color(logos[index].color.r, logos[index].color.g, logos[index].color.b, logoAlpha);

        // The switch to the next logo, or the scene load after the last one, happens only once the
        // full fade-in, hold and fade-out time has passed.
        if (animTimer >= fadeInDuration + animDuration + fadeOutDuration)
        {
            if (index < logos.Length - 1)
            {
                index++;
                animTimer = 0f;
                logoAlpha = 0f;
            }
            else
            {
                SceneManager.LoadScene("MenuRescale");
            }
        }
    }
}
