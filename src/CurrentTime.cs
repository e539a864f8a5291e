using TMPro;
using UnityEngine;

public class CurrentTime : MonoBehaviour
{
    [Header("Réglages UI")]
    public TMP_Text texteHeure;

    [Header("Format de l'heure")]
    [Tooltip("Exemple: HH:mm:ss pour 14:30:05")]
    public string formatHeure = "HH:mm:ss";

    void Start()
    {
        // Falls back to the TMP_Text on this object when the inspector leaves the reference unset.
        if (texteHeure == null)
            texteHeure = GetComponent<TMP_Text>();
    }

    void Update()
    {
        // Local time, formatted every frame.
        texteHeure.text = System.DateTime.Now.ToString(formatHeure);
    }
}
