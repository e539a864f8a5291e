/*
 * Makes a ball react to shots and send itself back to spawn after it lands. RecevoirTir marks the
 * ball as shot and applies an impulse at the hit point. The first collision with a reset layer
 * after that clears the mark and schedules DeclencherReset, which hands off to the BallReset on
 * the same object.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class BalleCible : MonoBehaviour
{
    [Header("Paramètres de Tir")]
    [Tooltip("Multiplier pour ajuster la lourdeur du ballon sans toucher au Gun")]
    [SerializeField] private float multiplicateurForce = 1f;
    
    [Tooltip("Plus cette valeur est haute, plus le ballon a tendance à monter même si on tire droit")]
    [SerializeField] private float assistanceElevation = 0.5f;
    
    [Tooltip("Temps (en secondes) avant le reset quand la balle touche le sol")]
    [SerializeField] private float tempsAvantReset = 1.2f;

    [Header("Reset Automatique")]
    [Tooltip("Le Layer des surfaces qui déclenchent le reset (Ground, Sol, etc.)")]
    [SerializeField] private LayerMask layerReset;

    private Rigidbody rb;
    
    [HideInInspector] public bool aEteTiree = false;

    private void Start()
    {
        rb = GetComponent<Rigidbody>();
    }

    public void RecevoirTir(Vector3 directionTir, Vector3 pointImpact, float forceBase)
    {
        aEteTiree = true;
        
        // Adding an upward bias before normalizing tilts every shot up. For example, a level
        // direction (1,0,0) with assistanceElevation 0.5 becomes (1,0.5,0), normalized to about
        // (0.894,0.447,0).
        Vector3 directionFinale = (directionTir + (Vector3.up * assistanceElevation)).normalized;
        float forceFinale = forceBase * multiplicateurForce;
        
        rb.AddForceAtPosition(directionFinale * forceFinale, pointImpact, ForceMode.Impulse);
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (!aEteTiree) return;

        // Vérifie si l'objet touché appartient aux layers autorisés
        if ((layerReset.value & (1 << collision.gameObject.layer)) != 0)
        {
            // The flag is cleared before scheduling, so further bounces on the ground do not queue
            // extra resets while the first one is pending.
            aEteTiree = false;
            Invoke("DeclencherReset", tempsAvantReset);
        }
    }

    public void DeclencherReset()
    {
        BallReset ballReset = GetComponent<BallReset>();
        if (ballReset != null)
        {
            ballReset.ResetBall();
        }
    }
}
