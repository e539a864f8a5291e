/*
 * Flies a homing projectile that carries its own Cinemachine camera, moving along its up axis
 * toward target in unscaled time. Within 0.5 units it damages the enemy once, hides its mesh and
 * sets time scale back to 1. After endTimer unscaled seconds it ends the zoom and turns the seeker
 * camera off. Once the blend back reaches 90%, it reactivates the listed player objects and
 * destroys itself. The static _waitingForBlend is shared by every seeker.
 */
using Ennemis;
using Unity.Cinemachine;
using UnityEngine;

public class SeekerBullet : MonoBehaviour
{
    [SerializeField] private float speed = 20f;
    [SerializeField] private Vector3 posOffset = Vector3.zero;
    [SerializeField] private float endTimer = 0.7f;
    [SerializeField] private float slowDuration = 3f;

    [SerializeField] public Transform target;
    public GameObject[] objects;
    public GameObject torchlight;

    [SerializeField] private Transform seekerMesh;

    float timer;
    TargetingSystem targetingSystem;
    bool isDamaged;

    CinemachineCamera seekerCam;
    public CinemachineBrain brain;

    public GameObject torchCopy;

    public static bool _waitingForBlend = false;

    PlayerController playerController;

    [SerializeField] private AudioClip bloodSound;
    AudioSource audioSource;

    void Start()
    {
        targetingSystem = FindFirstObjectByType<TargetingSystem>();
        seekerCam = GetComponentInChildren<CinemachineCamera>();
        // The timer counts down only after the hit.
        timer = endTimer;
        playerController = FindFirstObjectByType<PlayerController>();
        audioSource = GetComponent<AudioSource>();
    }

    void Update()
    {
        HandleSpeed();
        HandleTouchWithTarget();
    }

    void ReturnCameraToPlayer()
    {
        // Enlever la cam du seeker
        seekerCam.transform.gameObject.SetActive(false);
        targetingSystem.isActive = false;

        Destroy(torchCopy);

        // The first call only sets the flag and returns, giving the blend one frame to begin.
        // Later calls arrive every frame because the timer stays at or below zero.
        if (!_waitingForBlend)
        {
            _waitingForBlend = true;
            return;
        }

        // Check blend
        var blend = brain.ActiveBlend;
        if (blend != null)
        {
            // Finishes once the active blend is 90% done, or at once when no blend is running.
            var blendComplete = blend.TimeInBlend / blend.Duration;
            if (blendComplete < 0.9f) return;
        }
        FinishAndDestroy();
    }
    private void FinishAndDestroy()
    {
        // The next seeker waits its frame again.
        _waitingForBlend = false;
        // Enlever la camera du seeker

        targetingSystem.newCam.gameObject.SetActive(false);

        // Rendre le joueur
        foreach (var go in objects)
        {
            go.SetActive(true);
        }

        Destroy(gameObject);
    }

    public void SetTarget(Transform newTarget)
    {
        target = newTarget;
        if (target != null)
        {
            // LookAt aims the forward axis at the target; the extra 90 degrees about local x turns
            // the up axis, which is the flight direction, onto it instead.
            transform.LookAt(target.position);
            transform.rotation *= Quaternion.Euler(90, 0, 0);
        }
    }

    void HandleTouchWithTarget()
    {
        if (target != null)
        {
            if (Vector3.Distance(transform.position, target.position) <= 0.5f)
            {
                EnemyBase enemy = target.GetComponentInParent<EnemyBase>();
                if (enemy != null && !isDamaged)
                {
                    // A head hit deals 1000 and any other part 40; isDamaged limits this to a
                    // single hit.
                    float dmg = enemy.GetHead() == target ? 1000f : 40f;
                    enemy.TakeDamage(dmg);
                    BodyPartHealth bodyPart = target.GetComponent<BodyPartHealth>();
                    if(bodyPart != null && !bodyPart.IsDismembered())
                    {
                        bodyPart.TakeDamage(dmg);
                    }
                    isDamaged = true;
                    seekerCam.Target.LookAtTarget = enemy.GetHead();
                    audioSource.PlayOneShot(bloodSound);
                }
            }
        }

        if (isDamaged)
        {
            seekerMesh.gameObject.SetActive(false);
            Time.timeScale = 1f;
            // The countdown runs on unscaled time, so its length does not depend on the time
            // scale.
            timer -= Time.unscaledDeltaTime;
            if (timer <= 0)
            {
                targetingSystem.SetZooming(false, true);
                ReturnCameraToPlayer();
                return;
            }
        }
    }

    void HandleSpeed()
    {
        if (!isDamaged)
        {
            float currentSpeed = speed;

            if (target != null)
            {
                float distance = Vector3.Distance(transform.position, target.position);
                float slowZone = 6f;

                if (distance < slowZone)
                {
                    float normalizedDistance = distance / slowZone;
                    // Inside 6 units, speed eases from 2.5× at the edge to 0.5× at the target: at
                    // 3 units it is 1.5×, so 30 with the default 20.
                    currentSpeed = Mathf.Lerp(speed * 0.5f, speed * 2.5f, normalizedDistance);
                }
                else
                {
                    currentSpeed = speed * 2.5f;
                }
            }

            // Unscaled delta keeps flight speed independent of Time.timeScale; with no target, it
            // flies straight at base speed.
            transform.position += transform.up * currentSpeed * Time.unscaledDeltaTime;
        }
    }

    void CheckCollisionWithWall()
    {
    }
}
