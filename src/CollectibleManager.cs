using UnityEngine;

/// <summary>
/// Persistent singleton that counts pickups and sends counter and wave texts to the HUD banner.
/// </summary>
public class CollectibleManager : MonoBehaviour
{
    public static CollectibleManager instance;

    [Header("Configuration des Objets")]
    public string nomAffichage = "COMPOSANT COLLECTÉ";
    public int nombreTotalDObjets = 3; // Nombre total d'objets dans la scène
    private int objetsRecuperes = 0;

    [Header("Référence")]
    [Tooltip("Glisse ton HudManager ici")]
    public LevelStartHUD_HDRP hudManager;

    private void Awake()
    {
        // A copy from a newly loaded scene hands its HUD to the surviving instance, then destroys
        // itself, so the count carries over.
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject); // Le Manager persiste entre les scènes !
        }
        else
        {
            if (instance != this && hudManager != null)
            {
                instance.hudManager = hudManager;
            }

            Destroy(gameObject);
        }
    }

    // Cette méthode sera appelée par les objets ramassés
    public void OnItemCollected()
    {
        // Clamped to the total, so a fourth pickup out of 3 still shows "3/3 found".
        objetsRecuperes++;

        // Sécurité pour ne pas dépasser le max visuellement
        if (objetsRecuperes > nombreTotalDObjets) objetsRecuperes = nombreTotalDObjets;
        
        // Création du texte dynamique (ex: "1/3 found")
        string statutCompteur = $"{objetsRecuperes}/{nombreTotalDObjets} found";

        if (hudManager != null)
        {

            hudManager.ShowPickup(nomAffichage, statutCompteur);
        }
    }

    public void OnNextWave(int waveNumber)
    {
        string statutCompteur = $"Wave {waveNumber}";

        if (hudManager != null)
        {
            hudManager.ShowNextWave(statutCompteur);
        }
    }

    // Fonction optionnelle si tu as besoin de sauvegarder la progression
    public int GetTotalCollected()
    {
        return objetsRecuperes;
    }
}
