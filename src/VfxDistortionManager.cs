using UnityEngine;

/// <summary>
/// Positionne un plan de distorsion (ou particules) tout autour du baril.
/// Le plan est TOUJOURS face a la camera (billboard).
/// Place ce script sur ton objet VFX.
/// </summary>
public class VfxDistortionManager : MonoBehaviour
{
    [Header("Références")]
    [Tooltip("La caméra du joueur (laisser vide pour utiliser Camera.main par défaut)")]
    public Transform playerCamera;
    
    [Tooltip("L'objet qui sert de centre au baril (ex: le parent du feu)")]
    public Transform barrelCenter;

    [Header("Paramètres de Positionnement")]
    [Tooltip("La distance de base entre le centre du baril et ton plan de distorsion")]
    public float distanceFromBarrel = 0.4f;
    [Tooltip("Si la caméra s'approche à une distance inférieure à celle-ci, le VFX va reculer")]
    public float minDistanceToCamera = 1.5f;
    
    private float initialYPosition;

    void Start()
    {
        // The Camera.main fallback is resolved once here and not re-checked later.
        if (playerCamera == null && Camera.main != null)
        {
            playerCamera = Camera.main.transform;
        }
        initialYPosition = transform.position.y;
    }

    void Update()
    {
        if (playerCamera == null || barrelCenter == null) return;
        
        // --- 1. Calcul de la direction ---
        // Direction du baril visé vers la caméra (on ignore la hauteur Y pour ne pas s'enfoncer dans le sol)
        Vector3 directionToCamera = (playerCamera.position - barrelCenter.position);
        // Height is dropped before normalizing. With the camera directly above, the vector is
        // zero, so the VFX sits on the barrel centre.
        directionToCamera.y = 0; 
        directionToCamera.Normalize();

        // --- 2. Positionnement de la particule ---
        // On place la particule à 'distanceFromBarrel' de distance, dans cette direction
        Vector3 particlePosition = barrelCenter.position + (directionToCamera * distanceFromBarrel);

        // --- 3. Logique de s'éloigner si la caméra s'approche trop ---
        // Distance planaire (X, Z) entre la caméra et le baril
        float distToBarrel = Vector3.Distance(
            new Vector3(playerCamera.position.x, 0, playerCamera.position.z), 
            new Vector3(particlePosition.x, 0, particlePosition.z)
        );
        
        // Pushes the particle away from the camera by the shortfall. With minimum 1.5 and distance
        // 1.0 it moves 0.5, giving 1.5 when the camera lies beyond the particle.
        if (distToBarrel < minDistanceToCamera)
        {
            // On ajoute du recul pour compenser la distance manquante
            float compensation = minDistanceToCamera - distToBarrel;
            particlePosition -= directionToCamera * compensation;
        }

        // On garde exactement la Y de base, global, pour rester aligné avec le sol et pas foncer dans les dalles
        particlePosition.y = initialYPosition;

        // Applique la position à notre VFX
        transform.position = particlePosition;

        // --- 4. LookAt obligatoire ---
        // Oriente TOUJOURS la particule vers la caméra du joueur pour éviter qu'elle soit invisible en angle pur
        transform.LookAt(playerCamera.position);
    }
}
