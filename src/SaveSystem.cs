/*
 * Persists InvTemp's workshop count and world-item flags as indented JSON in one file under the
 * persistent data path. On load, it falls back to first-run defaults when that file does not
 * exist.
 */
using System.IO;
using UnityEngine;

public static class SaveSystem
{
    private static string path =>
        Path.Combine(Application.persistentDataPath, "saveAtelier.json");
    
    public static void Save(InvTemp invTemp)
    {
        string json = JsonUtility.ToJson(invTemp.ToData(), true);
        File.WriteAllText(path, json);
    }

    public static void Load(InvTemp invTemp)
    {
        if (!File.Exists(path))
        {
            // Première fois
            invTemp.InitializeFirstTime();
            return;
        }

        string json = File.ReadAllText(path);
        InterData data = JsonUtility.FromJson<InterData>(json);

        invTemp.FromData(data);
    }
}
