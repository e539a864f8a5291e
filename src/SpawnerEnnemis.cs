using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Spawns one enemy per listed point, at its position and rotation; each call spawns a full new
/// set.
/// </summary>
public class SpawnerEnnemis : MonoBehaviour
{
    [Header("Paramètres")]
    public GameObject prefabEnnemi;                         // Le prefab de l'ennemi à spawn
    public List<Transform> pointsDeSpawn;                    // Liste des points où les ennemis vont spawn

    // Fonction pour tout spawn
    public void SpawnTousLesEnnemis()
    {
        // Sécurité : vérifier qu'on a bien mis le prefab
        if (prefabEnnemi == null)
        {
            // With no prefab assigned, nothing spawns and nothing is logged.
            return;
        }

        // Parcourir tous les points de spawn
        foreach (Transform point in pointsDeSpawn)
        {
            // Créer l'ennemi au bon endroit
            Instantiate(prefabEnnemi, point.position, point.rotation);
        }

        // Debug pour vérifier
        Debug.Log(pointsDeSpawn.Count + " ennemis ont spawn !");
    }
}
