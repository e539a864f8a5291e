using UnityEngine;

/// <summary>
/// Starts the basket mini-game when the player enters, and on exit only calls ActiverUI(false).
/// </summary>
public class ZoneTriggerMiniJeu : MonoBehaviour
{
    [Header("Références")]
    public MiniJeuBasket managerBasket;                     // Ton script du panier
    public SpawnerEnnemis spawnerEnnemis;                   // Ton script pour faire spawn les ennemis

    [Header("Options")]
    [SerializeField] private bool activeEnnemisUneSeuleFois = true;  // Si true, les ennemis spawn qu'une seule fois
    private bool ennemisDejaSpawn = false;                  // Variable pour savoir si on a déjà spawn

    // Fonction quand quelqu'un entre dans la zone
    void OnTriggerEnter(Collider other)
    {
        // On vérifie que c'est bien le joueur
        if (other.CompareTag("Player"))
        {
            // Afficher et démarrer le mini-jeu
            if (managerBasket != null)
            {
                managerBasket.ActiverUI(true);
                // Runs on every entry, so re-entering starts the mini-game again.
                managerBasket.DemarrerMiniJeu();
            }
            // Faire spawn les ennemis
            if (spawnerEnnemis != null && !ennemisDejaSpawn)
            {
                // When activeEnnemisUneSeuleFois is false the flag is never set, so every entry
                // spawns a full new wave.
                spawnerEnnemis.SpawnTousLesEnnemis();

                if (activeEnnemisUneSeuleFois)
                {
                    ennemisDejaSpawn = true; // On marque qu'on a déjà spawn
                }
            }
        }
    }

    // Fonction quand quelqu'un sort de la zone
    void OnTriggerExit(Collider other)
    {
        // On vérifie que c'est bien le joueur
        if (other.CompareTag("Player"))
        {
            // Cacher le mini-jeu
            if (managerBasket != null)
            {
                managerBasket.ActiverUI(false);
            }

        }
    }
}
