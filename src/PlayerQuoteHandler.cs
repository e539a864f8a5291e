/*
 * Shows a player quote as a subtitle on this object's text. PlayQuote cancels any current quote,
 * types the English or French text at 0.05 s per character with a typing sound, and plays the
 * voice clip. When typing ends, the full text stays for subtitleDuration, 3 s, before Update
 * clears it.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class PlayerQuoteHandler : MonoBehaviour
{
    public static PlayerQuoteHandler instance;
    
    private TextMeshProUGUI subtitle;
    private float subtitleDuration = 3f;
    private float subtitleTime;
    private bool isSubtitleDisplayed;

    [SerializeField] private AudioSource playerSource;
    
    [SerializeField] private AudioSource textSource;
    [SerializeField] private AudioClip textClip;

    private void Start()
    {
        instance = this;
        subtitle = gameObject.GetComponent<TextMeshProUGUI>();
        subtitle.text = "";
    }

    private void Update()
    {
        if (isSubtitleDisplayed)
        {
            HandleSubtitleDisplay();
        }
    }

    private void HandleSubtitleDisplay()
    {
        subtitleTime += Time.deltaTime;
        if (subtitleTime >= subtitleDuration)
        {
            isSubtitleDisplayed = false;
            subtitle.text = "";
            subtitleTime  = 0f;
        }
    }
    
    public void PlayQuote(AudioClip quote, string quoteStrEn, string quoteStrFr)
    {
        // A new quote replaces the one still typing or shown, and its display timer.
        StopAllCoroutines();
        isSubtitleDisplayed = false;
        subtitleTime = 0f;
        subtitle.text = "";

        // Only "en" and "fr" show text; any other language still plays the voice and typing sound.
        switch (LauncherData.language)
        {
            case "en":
                StartCoroutine(TypeLine(quoteStrEn, subtitle));
                break;
            
            case "fr":
                StartCoroutine(TypeLine(quoteStrFr, subtitle));
                break;
        }
        
        if (playerSource)
            playerSource.PlayOneShot(quote);
        
        // Plays the clip already set on textSource; TypeLine stops it when typing ends.
        if (textClip != null)
            textSource.Play();
    }
    
    IEnumerator TypeLine(string targetText, TextMeshProUGUI textMesh)
    {
        foreach (char letter in targetText)
        {
            textMesh.text += letter;
            yield return new WaitForSeconds(0.05f);
        }

        // The 3 s timer starts only now, so a 40-character quote shows about 2 s of typing plus 3
        // s of full text.
        isSubtitleDisplayed = true;
        textMesh.text       = targetText;
        textSource.Stop();
    }
}
