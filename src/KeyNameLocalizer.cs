using System.Collections.Generic;

/// <summary>
/// Turns key names given in French into English when the launcher language is "en".
/// </summary>
public class KeyNameLocalizer
{
    /// <summary>
    /// Keys must match the display string exactly, including case and accents.
    /// </summary>
    static Dictionary<string, string> frToEn = new Dictionary<string, string>
    {
        { "Espace", "Space" },
        { "Entrée", "Enter" },
        { "Retour arrière", "Backspace" },
        { "Maj gauche", "Left Shift" },
        { "Maj droite", "Right Shift" },
        { "Ctrl gauche", "Left Ctrl" },
        { "Ctrl droite", "Right Ctrl" },
        { "Alt gauche", "Left Alt" },
        { "Alt droite", "Right Alt" },
        { "Flèche haut", "Up Arrow" },
        { "Flèche bas", "Down Arrow" },
        { "Flèche gauche", "Left Arrow" },
        { "Flèche droite", "Right Arrow" },
        { "Haut", "Up" },
        { "Bas", "Down" },
        { "Gauche", "Left" },
        { "Droite", "Right" }
    };

    /// <summary>
    /// Returns the input unchanged unless the language is exactly "en" and the name is listed. For
    /// example, "Espace" becomes "Space" only in "en".
    /// </summary>
    public static string Localize(string rawKey)
    {
        // Si on est en anglais et qu'on a une traduction
        if (LauncherData.language == "en" && frToEn.TryGetValue(rawKey, out string englishName))
        {
            return englishName;
        }

        // Sinon on retourne le texte original (Windows français ou en anglais sans traduction)
        return rawKey;
    }
}
