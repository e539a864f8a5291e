using UnityEngine;

// La physique de Soufflage s'applique SEULEMENT quand le joueur entre en collision avec le trigger qui est lui-même dans un mur
[RequireComponent(typeof(Collider))]
public class WindTunnel : MonoBehaviour
{
    [Header("Wind Settings")]
    [Tooltip("Force continue appliquée au joueur pour le pousser vers le haut.")]
    public float windAcceleration = 40f;

    [Tooltip("Vitesse verticale maximale. Plus elle est basse, plus le joueur 'flottera' doucement.")]
    public float maxVerticalSpeed = 15f;

    [Tooltip("Si vrai, le joueur arrête de tomber instantanément en entrant dans la zone.")]
    public bool cancelFallOnEnter = true;

    [Header("Visual Feedback")]
    [Tooltip("Particules optionnelles pour représenter le vent (au lieu d'une animation statique).")]
    public ParticleSystem windParticles;

    /// <summary>
    /// Unity calls Reset in the editor when the component is added or reset, not at runtime.
    /// </summary>
    private void Reset()
    {
        // S'assure automatiquement que le trigger est actif lors de l'ajout du script
        Collider col = GetComponent<Collider>();
        if (col != null) col.isTrigger = true;
    }

    private void OnTriggerEnter(Collider other)
    {
        // GetComponentInParent lets colliders on the player's children count as well.
        PlayerController player = other.GetComponentInParent<PlayerController>();
        if (player == null || player.rb == null) return;

        // Quand le joueur entre dans le tunnel, on efface sa gravité d'un coup pour qu'il soit "absorbé"
        if (cancelFallOnEnter && player.rb.linearVelocity.y < 0)
        {
            player.rb.linearVelocity = new Vector3(player.rb.linearVelocity.x, 0f, player.rb.linearVelocity.z);
        }
    }

    private void OnTriggerStay(Collider other)
    {
        PlayerController player = other.GetComponentInParent<PlayerController>();
        if (player == null || player.rb == null) return;

        // On applique une force d'accélération continue. 
        // ForceMode.Acceleration ignorera complètement la masse du joueur (qui restera lourd/réaliste).
        // transform.up fait en sorte que ton emplacement dans le monde n'a absolument aucune importance.
        player.rb.AddForce(transform.up * windAcceleration, ForceMode.Acceleration);

        // Notre garde-fou de vitesse
        if (player.rb.linearVelocity.y > maxVerticalSpeed)
        {
            player.rb.linearVelocity = new Vector3(player.rb.linearVelocity.x, maxVerticalSpeed, player.rb.linearVelocity.z);
        }
    }
}
