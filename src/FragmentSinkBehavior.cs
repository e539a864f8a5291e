using UnityEngine;

/// <summary>
/// Gère la stabilisation et l'enfoncement individuel de chaque fragment
/// </summary>
public class FragmentSinkBehavior : MonoBehaviour
{
    private float settleTime = 2f;
    private float sinkSpeed = 0.5f;
    private float sinkDistance = 3f;
    
    private ParticleSystem attachedParticles;
    private Rigidbody rb;
    private float settleTimer = 0f;
    private bool isSettled = false;
    private bool isSinking = false;
    private float sinkProgress = 0f;
    private Vector3 initialPosition;
    private Collider fragmentCollider;

    /// <summary>
    /// The field defaults apply if Initialize is never called.
    /// </summary>
    public void Initialize(float newSettleTime, float newSinkSpeed, float newSinkDistance, ParticleSystem newParticles = null)
    {
        settleTime = newSettleTime;
        sinkSpeed = newSinkSpeed;
        sinkDistance = newSinkDistance;
        attachedParticles = newParticles;
    }

    void Start()
    {
        rb = GetComponent<Rigidbody>();
        fragmentCollider = GetComponent<Collider>();
        settleTimer = 0f;
    }

    void Update()
    {
        // Phase 1: Attendre que le fragment se stabilise
        if (!isSettled && !isSinking)
        {
            // Settling ends on timeout or when speed drops below 0.1, whichever comes first. Once
            // sinking starts it never goes back.
            settleTimer += Time.deltaTime;

            // Vérifier si le fragment est stabilisé (vitesse très basse)
            if (settleTimer >= settleTime || IsFragmentStable())
            {
                isSettled = true;
                isSinking = true;
                BeginSinking();
            }
        }
        // Phase 2: Enfoncement progressif
        else if (isSinking)
        {
            SinkIntoGround();
        }
    }

    private bool IsFragmentStable()
    {
        if (rb == null) return false;
        return rb.linearVelocity.magnitude < 0.1f;
    }

    private void BeginSinking()
    {
        // Arrêter le Rigidbody pour permettre l'enfoncement
        if (rb != null)
        {
            rb.linearVelocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
            // Kinematic so gravity and collisions stop fighting the manual position changes.
            rb.isKinematic = true; // Désactiver la physique pour contrôler manuellement
        }

        // Spawn les particules au point d'impact
        if (attachedParticles != null)
        {
            attachedParticles.transform.position = transform.position;
            
            // Activer les particules si elles ne l'étaient pas encore
            if (!attachedParticles.gameObject.activeSelf)
            {
                attachedParticles.gameObject.SetActive(true);
                attachedParticles.Play(true);
            }
            
            // Unparented so destroying the fragment does not take the particles with it.
            attachedParticles.transform.SetParent(null);
            // Emission stops, and the object is destroyed after duration plus the longest start
            // lifetime, so the last particles can fade first.
            attachedParticles.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            
            // Le détruire une fois que toutes les particules sont mortes
            Destroy(attachedParticles.gameObject, attachedParticles.main.duration + attachedParticles.main.startLifetime.constantMax);
        }

        initialPosition = transform.position;
        
        // Désactiver la collision pour que le personnage ne s'y cogne plus
        if (fragmentCollider != null)
        {
            fragmentCollider.enabled = false;
        }

        sinkProgress = 0f;
    }

    private void SinkIntoGround()
    {
        // Progress is the fraction of sinkDistance covered. Speed 0.5 and distance 3 take 6
        // seconds.
        sinkProgress += (sinkSpeed * Time.deltaTime) / sinkDistance;

        if (sinkProgress >= 1f)
        {
            // Enfoncement complet: détruire le fragment
            Destroy(gameObject);
            return;
        }

        // Effet d'enfoncement progressif
        Vector3 sinkTarget = initialPosition - Vector3.up * sinkDistance;
        // Lerps from the position where sinking began, so any other movement of the fragment is
        // overwritten every frame.
        transform.position = Vector3.Lerp(initialPosition, sinkTarget, sinkProgress);
    }
}
