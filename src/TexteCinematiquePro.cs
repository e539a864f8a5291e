/*
 * Shows an intro caption: after delaiInitial it types texteRusse with audioSource playing, pauses
 * for pauseApresRusse, then scrambles the text for dureeGlitch and settles on texteAnglais. With
 * isText false, nothing is typed and the image is moved to the text's position instead. OnEnable
 * runs this unless notActive is set, also choosing the keyboard or gamepad sprite by whether a
 * gamepad is connected. PlayGlitchText runs the same sequence on demand, without the sprite
 * choice.
 */
using UnityEngine;
using TMPro;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using System.Collections;

public class TexteCinematiquePro : MonoBehaviour
{
    [Header("Composant Texte & Audio")]
    public TextMeshProUGUI texteUI;
    public AudioSource audioSource;
    public AudioClip glitchSound;
    public bool notActive;
    public Image image;
    public Sprite buttonKeySprite;
    public Sprite buttonGamepadSprite;

    [Header("Les Textes")]
    [TextArea] public string texteRusse = "200 лет спустя, где-то под Москвой";
    [TextArea] public string texteAnglais = "200 years later, somewhere under Moscow";

    [Header("Timings")]
    public float delaiInitial = 1f;
    public float vitesseTypewriter = 0.06f;
    public float pauseApresRusse = 2f;
    public float dureeGlitch = 1f;
    public bool isText = true;
    private void OnEnable()
    {
        if (texteUI != null && !notActive)
        {
            texteUI.text = ""; // On vide au départ
            if (isText)
            {
                StartCoroutine(SequenceCinematique());
            }
            if (!isText)
            {
                image.transform.position = texteUI.transform.position;
            }
            if (image != null && buttonKeySprite != null && buttonGamepadSprite != null)
            {
                // The sprite is chosen once, when the object is enabled, and does not follow later
                // device changes.
                if (Gamepad.current == null)
                {
                    image.sprite = buttonKeySprite;
                }
                if (Gamepad.current != null)
                {
                    image.sprite = buttonGamepadSprite;
                }
            }
        }
    }

    /// <summary>
    /// Unlike OnEnable, this checks neither notActive nor texteUI.
    /// </summary>
    public void PlayGlitchText()
    {
        texteUI.text = ""; // On vide au départ
        if (isText)
        {
            StartCoroutine(SequenceCinematique());
        }
        if (!isText)
        {
            image.transform.position = texteUI.transform.position;
        }
    }

    IEnumerator SequenceCinematique()
    {
        yield return new WaitForSeconds(delaiInitial);

        audioSource.Play();
        char[] lettres = texteRusse.ToCharArray();
        for (int i = 0; i < lettres.Length; i++)
        {
            texteUI.text += lettres[i];
            yield return new WaitForSeconds(vitesseTypewriter);
        }
        audioSource.Stop();
        yield return new WaitForSeconds(pauseApresRusse);
        // Waits for the scramble to finish, so the sequence ends only when texteAnglais is set.
        yield return StartCoroutine(EffectGlitch(texteAnglais));
    }
    

    IEnumerator EffectGlitch(string target)
    {
        audioSource.PlayOneShot(glitchSound);
        float t = 0;
        // t advances by the fixed wait, not elapsed time: dureeGlitch 1 gives 20 scrambles 0.05 s
        // apart, and the int Random.Range excludes 126, giving codes 33 to 125.
        while (t < dureeGlitch)
        {
            char[] glitch = new char[target.Length];
            for (int i = 0; i < target.Length; i++)
                glitch[i] = target[i] != ' ' ? (char)Random.Range(33, 126) : ' ';

            texteUI.text = new string(glitch);
            t += 0.05f;
            yield return new WaitForSeconds(0.05f);
        }
        texteUI.text = target; // Résultat final net
    }
}
