/*
 * Each frame, sets the TextMeshProUGUI text on this object from LauncherData.language, picking the
 * English or French string. Any other value leaves the current text unchanged.
 */
using TMPro;
using UnityEngine;

public class TextMeshMultilanguage: MonoBehaviour
{
    [Header("Text to display in different languages")]
    public string englishText;
    public string frenchText;
    
    private TextMeshProUGUI currentTextMesh;
    
    
    void Start()
    {
        currentTextMesh = GetComponent<TextMeshProUGUI>();
    }
    
    void Update()
    {
        HandleLanguageSwitch();
    }
    
    private void HandleLanguageSwitch()
    {
        if (LauncherData.language == "en")
        {
            currentTextMesh.text = englishText;
        }
        else if (LauncherData.language == "fr")
        {
            currentTextMesh.text = frenchText;
        }
    }
}
