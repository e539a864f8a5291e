/*
 * Runs a player's hitscan firearm. Each frame, Update recovers accuracy and reads reload and fire
 * input, then sends firing through Attack, which picks single, burst or auto handling and ends in
 * Shoot. Shoot triggers feedback and recoil, ejects a shell and locks fire for one fire-rate
 * interval. It then casts one ray per pellet through DoRaycast, spending magazine ammo and
 * accuracy. DoRaycast resolves the nearest hit against enemies, barrels, breakables and other
 * scene objects and places a pooled impact mark. Reloading is a coroutine guarded by the reloading
 * and canShoot flags, which CancelReload can reset.
 */
using Ennemis;
using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;


[RequireComponent(typeof(GunFeedback))]
public class Gun : Weapon
{
    /// <summary>
    /// Only colliders on these layers are seen by the shot raycast, and trigger colliders are
    /// skipped even on these layers.
    /// </summary>
    [SerializeField] private LayerMask shootableLayers;

    private InputAction reloadAction;
    private Transform firePoint;
    /// <summary>
    /// True from Reload until ReloadCoroutine ends or CancelReload runs; while it is set, Attack
    /// returns before firing and CanReload refuses a second reload.
    /// </summary>
    [SerializeField] public bool reloading = false;
    /// <summary>
    /// Cleared by each Shoot for 1/fireRate seconds and for the length of a reload; ResetCanShoot,
    /// ReloadCoroutine and CancelReload set it back.
    /// </summary>
    [SerializeField] private bool canShoot = true;
    private WeaponMovement weaponMovement;
    private PlayerController playerController;
    /// <summary>
    /// Kept so CancelReload can stop the running reload; it is null before any reload and after a
    /// cancel.
    /// </summary>
    private Coroutine reloadCoroutine;

    [Header("Bullet Impact")]
    [SerializeField] private GameObject bulletImpactPrefab;
    [SerializeField] private int impactPoolSize = 50;
    /// <summary>
    /// Filled with inactive instances in Start, one per slot; SpawnBulletImpact re-creates any slot
    /// whose object has been destroyed.
    /// </summary>
    private GameObject[] impactPool;
    /// <summary>
    /// Number of slots handed out so far, rising to impactPoolSize; once it gets there,
    /// currentImpactIndex cycles through the slots instead.
    /// </summary>
    private int activeImpactCount;
    private int currentImpactIndex;

    [Header("Accuracy Settings")]
    [Tooltip("Maximum spread radius when accuracy is at minimum")]
    [SerializeField, Range(0, 5f)] private float maxAccuracyOffset = 2f;
    [Tooltip("Time to fully recover accuracy after stopping shooting")]
    [SerializeField, Range(0.1f, 5f)] private float accuracyRecoveryTime = 1f;
    [Tooltip("How much accuracy is lost per shot (0 = no loss, 1 = full loss)")]
    [SerializeField, Range(0f, 1f)] private float loseAccuracyPerShot = 0.1f;
    [Tooltip("Delay before accuracy starts recovering after last shot")]
    [SerializeField, Range(0f, 2f)] private float accuracyRecoveryDelay = 0.3f;
    [SerializeField, Tooltip("Current accuracy (1 = perfect, 0 = worst)"), Range(0,1f)]
    public float accuracy = 1f;
    [Tooltip("Max accuracy when not aiming"), Range(0f, 1f)]
    public float maxAccuracy = 0.7f;
    [Tooltip("Accuracy when aiming (overrides max accuracy)"), Range(0f, 1f)]
    [SerializeField] private float aimAccuracy = 0.8f;

    /// <summary>
    /// Time.time of the last Shoot; Update waits accuracyRecoveryDelay past it before recovery
    /// starts.
    /// </summary>
    private float lastShotTime;

    [Header("Aiming Settings")]
    public Vector3 aimPosition = new Vector3(-0.17f, -0.2f, 1f);
    public Vector3 aimRotation = Vector3.zero;

    [Header("Weapon Model Recoil")]
    [SerializeField] private float weaponRecoilForce = 0.1f;
    [SerializeField] private float weaponRecoilRotationForce = 5f;

    [Header("Camera Recoil")]
    [SerializeField] private float cameraRecoilVertical = 2f;
    [SerializeField] private float cameraRecoilHorizontal = 0.5f;
    [SerializeField] private float cameraRecoilRecoverySpeed = 8f;

    [Header("Camera Shake")]
    [SerializeField] private float shootShakeIntensity = 0.5f;
    [SerializeField] private float shootShakeDuration = 0.2f;

    [Header("Recoil Impulse (punch court)")]
    [SerializeField] private float recoilImpulseForce = 1.5f;
    [SerializeField] private float recoilImpulseDuration = 0.06f;

    [Header("FOV Kick")]
    [SerializeField] private float fovKickAmount = 2f;
    [SerializeField] private float fovKickDuration = 0.1f;
    [SerializeField] private float fovKickRecoverySpeed = 15f;

    [Header("Camera Bounce (rebond)")]
    [SerializeField] private float cameraBounceForce = 0.8f;
    [SerializeField] private float cameraBounceFrequency = 25f;
    [SerializeField] private float cameraBounceDamping = 8f;

    [Header("Spring Return (retour rapide)")]
    [SerializeField] private float springReturnSpeed = 15f;
    [SerializeField, Range(0f, 0.5f)] private float springOvershoot = 0.15f;

    [Header("ADS / Hipfire")]
    [SerializeField, Range(0f, 1f)] private float aimRecoilMultiplier = 0.5f;
    [SerializeField, Range(0f, 1f)] private float aimFovKickMultiplier = 0.1f;
    [SerializeField, Range(0f, 1f)] private float aimImpulseMultiplier = 0.3f;
    [SerializeField, Range(0f, 1f)] private float aimBounceMultiplier = 0.2f;

    [Header("Optimized Visual Effects")]
    [SerializeField] private ParticleSystem shellParticles;

    private GunFeedback feedback;
    private SwimmingController swimmingController;
    /// <summary>
    /// Static, so it is shared by every Gun; while it is true, Update skips everything, base.Update
    /// included.
    /// </summary>
    public static bool leGunPasEstActifAttentionLesFilles = false;

    /// <summary>
    /// Needs a PlayerController and a WeaponMovement in the scene and a Camera among the parents,
    /// whose transform serves as both ray origin and ray direction.
    /// </summary>
    protected override void Start()
    {
        reloadAction = InputSystem.actions["Reload"];
        weaponMovement = FindFirstObjectByType<WeaponMovement>();
        playerController = FindFirstObjectByType<PlayerController>();
        swimmingController = playerController.GetComponent<SwimmingController>();
        firePoint = GetComponentInParent<Camera>().transform;
        feedback = GetComponent<GunFeedback>();

        base.Start();

        //sparks pool
        if (bulletImpactPrefab != null)
        {
            // The pool is built only when a prefab is assigned; without one, SpawnBulletImpact
            // returns at once.
            impactPool = new GameObject[impactPoolSize];
            for (int i = 0; i < impactPoolSize; i++)
            {
                var impact = Instantiate(bulletImpactPrefab);
                impact.SetActive(false);
                impactPool[i] = impact;
            }
        }
    }



    protected override void Update()
    {
        // These early returns skip accuracy recovery, input handling and base.Update alike.
        if (playerController.IsInQTE() == true)
        {
            return;
        }
        if(leGunPasEstActifAttentionLesFilles == true)
        {
            return;
        }
        // Recovery waits out the delay: with 0.3 s and a shot at t = 5, accuracy starts climbing
        // again at t = 5.3.
        if (lastShotTime < 0 || Time.time - lastShotTime >= accuracyRecoveryDelay)
        {
            if (weaponMovement.isAiming)
            {
                accuracy = Mathf.Clamp(accuracy + Time.deltaTime / accuracyRecoveryTime, 0f, aimAccuracy);
            }
            else
            {
                accuracy = Mathf.Clamp(accuracy + Time.deltaTime / accuracyRecoveryTime, 0f, maxAccuracy);
            }
        }

        if (reloadAction.WasPressedThisFrame() && !reloading)
        {
            Reload();
        }

        // Single and Burst fire only on the press frame, while Auto fires on every frame the
        // button is held and canShoot inside Attack limits the real rate. IsShoot reflects the
        // input whether or not a shot actually goes out.
        if (attackAction.WasPressedThisFrame() || (attackAction.IsPressed() && itemData.gunData.fireMode == FireMode.Auto))
        {
            playerController.IsShoot = true;
            Attack();
        }
        else
        {
            playerController.IsShoot = false;
        }


        base.Update();
    }

    public override void Attack()
    {
        // With an empty magazine, a fire press becomes a reload when CanReload allows it, and no
        // shot is fired in that same call.
        if (ammoMagazineCurrent == 0)
        {
            if (CanReload())
                Reload();
            else
                Debug.Log("Out of ammo!");
            return;
        }

        // Firing is blocked only when swimming and underwater are both true.
        bool isSwimmingUnderwater = swimmingController != null && swimmingController.IsSwimming && swimmingController.IsUnderwater;      

        if (!canShoot || reloading || isSwimmingUnderwater)
            return;

        switch (itemData.gunData.fireMode)
        {

            case FireMode.Single:
                Shoot();
                break;
            case FireMode.Burst:
                // Each burst runs its own coroutine, and its shots call Shoot directly, so
                // canShoot is not checked between them.
                StartCoroutine(ShootBurstCoroutine());
                break;
            case FireMode.Auto:
                Shoot();
                break;
            default:
                break;
        }

    }

    /// <summary>
    /// Returns with an empty magazine; otherwise it spends one round per ray, or one per call for a
    /// shotgun, and stamps lastShotTime for accuracy recovery.
    /// </summary>
    private void Shoot()
    {
        if(AmmoMagazineCurrent <= 0)
        {
            return;
        }

        feedback.DoFeedbacks();
        ApplyRecoil();

        if (animator)
            animator.SetTrigger("Shoot");

        if (shellParticles != null)
        {
            // The casing is emitted at the emitter's own pose and inherits the player rigidbody's
            // velocity, so it keeps up with a moving player.
            var emitParams = new ParticleSystem.EmitParams();
            emitParams.position = shellParticles.transform.position;
            emitParams.rotation3D = shellParticles.transform.rotation.eulerAngles;

            if (playerController != null && playerController.rb != null)
            {
                emitParams.velocity = playerController.rb.linearVelocity;
            }

            shellParticles.Emit(emitParams, 1);
        }

        canShoot = false;
        // fireRate counts shots per second: at 10, firing is enabled again after 0.1 s.
        Invoke(nameof(ResetCanShoot), 1f / itemData.gunData.fireRate);

        // One ray per ammoShot; with 8 rays and 3 rounds left, a non-shotgun fires three rays and
        // then stops.
        for (int i = 0; i < itemData.gunData.ammoShot; i++)
        {
            if (AmmoMagazineCurrent <= 0)
            {
                break;
            }
            DoRaycast();

            if (weaponMovement != null && !weaponMovement.isAiming)
            {
                // Since accuracy drops after each ray, later rays of the same shot spread wider
                // than the first.
                accuracy = Mathf.Clamp01(accuracy - loseAccuracyPerShot);
            }
            if (itemData.weaponType != WeaponType.ShotGun)
            {
                AmmoMagazineCurrent--;
            }
        }
        // A shotgun pays a single round for all of its rays.
        if (itemData.weaponType == WeaponType.ShotGun)
        {
            AmmoMagazineCurrent--;
        }
        lastShotTime = Time.time;
    }

    private void ApplyRecoil()
    {
        bool isAiming = weaponMovement != null && weaponMovement.isAiming;
        float multiplier = isAiming ? aimRecoilMultiplier : 1f;

        if (weaponMovement != null)
        {
            float recoilForce = weaponRecoilForce * multiplier;
            float recoilRotationForce = weaponRecoilRotationForce * multiplier;
            if(isAiming)
            {
                // While aiming, model recoil is divided by 8 on top of the multiplier: 0.1 × 0.5 /
                // 8 = 0.00625 with the defaults.
                recoilForce /= 8;
                recoilRotationForce /= 8;
            }
            weaponMovement.ApplyWeaponRecoil(recoilForce, recoilRotationForce);
        }

        if (playerController != null)
        {
            float vertRecoil = cameraRecoilVertical * multiplier;
            // The horizontal kick is random per shot, between -0.5 and 0.5 before scaling with the
            // defaults.
            float horizRecoil = Random.Range(-cameraRecoilHorizontal, cameraRecoilHorizontal) * multiplier;
            playerController.AddCameraRecoil(vertRecoil, horizRecoil, cameraRecoilRecoverySpeed, springReturnSpeed, springOvershoot);
            playerController.TriggerCameraShake(shootShakeIntensity * multiplier, shootShakeDuration);
            float impulseMult = isAiming ? aimImpulseMultiplier : 1f;
            playerController.TriggerRecoilImpulse(recoilImpulseForce * impulseMult, recoilImpulseDuration);
            float fovMult = isAiming ? aimFovKickMultiplier : 1f;
            playerController.TriggerFovKick(fovKickAmount * fovMult, fovKickDuration, fovKickRecoverySpeed);
            float bounceMult = isAiming ? aimBounceMultiplier : 1f;
            playerController.TriggerCameraBounce(cameraBounceForce * bounceMult, cameraBounceFrequency, cameraBounceDamping);
        }
    }

    private IEnumerator ShootBurstCoroutine()
    {
        // The burst settings are read once, and the wait between shots runs in scaled time.
        BurstSettings currentBurstInfo = itemData.gunData.burstInfo;
        for (int i = 0; i < currentBurstInfo.shotsPerBurst; i++)
        {
            Shoot();
            yield return new WaitForSeconds(currentBurstInfo.timeBetweenShots);
        }
    }

    private void DoRaycast()
    {
        // Example: accuracy 0.7 with maxAccuracyOffset 2 gives 2 × 0.3 × 0.1 = 0.06.
        float offsetMagnitude = maxAccuracyOffset * (1f - accuracy) *0.1f;

        Vector3 randomDirection = Random.insideUnitSphere;
        // The world z of the random vector is made non-negative, and normalizing makes the offset
        // length exactly offsetMagnitude.
        randomDirection.z = Mathf.Abs(randomDirection.z);
        randomDirection = randomDirection.normalized;

        Vector3 offset = randomDirection * offsetMagnitude;

        // targetPoint is a unit direction, not a point; an offset of 0.06 tilts the ray by up to
        // about 3.4 degrees.
        Vector3 targetPoint =  (firePoint.forward + offset ).normalized;

        RaycastHit[] hits = Physics.RaycastAll(firePoint.position, targetPoint, Mathf.Infinity, shootableLayers.value, QueryTriggerInteraction.Ignore);

        // RaycastAll returns hits in no set order, so they are sorted nearest first and hits[0] is
        // the first surface along the ray.
        System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));

        if (hits.Length > 0)
        {
            RaycastHit hitOut = hits[0];

            // Vérifier collision avec BalleCible_Shoot
            BalleCible balleCible = hitOut.collider.GetComponent<BalleCible>();
            if (balleCible != null)
            {
                // Target ball hits use a fixed 20 damage, whatever the gun's damage is.
                float bulletShotDmg = 20f;
                balleCible.RecevoirTir(targetPoint, hitOut.point, bulletShotDmg);
            }

            SpawnBulletImpact(hitOut.point, Quaternion.LookRotation(hitOut.normal), hitOut.collider.transform);
            float berserkerMultiplier = BerserkerManager.Instance != null ? BerserkerManager.Instance.GetCurrentDamageMultiplier() : 1f;
            // Example: base damage 25, upgrade factor 1.2 and berserker factor 1.5 give 45.
            float damage = itemData.gunData.damage * WeaponInventory.Instance.GetIncreasedDamage(IncreaseType.GunDamage) * berserkerMultiplier;

            EnemyBase hitEnemy = null;
            BodyPartHealth hitBodyPart = null;
            // Walks hits nearest first and stops at the first collider with no EnemyBase on itself
            // or a parent, so a non-enemy surface in front ends the search. It keeps the first
            // enemy found and the first non-dismembered body part met among those hits.
            foreach (var hit in hits)
            {
                EnemyBase enemy = hit.collider.GetComponent<EnemyBase>() ??
                    hit.collider.GetComponentInParent<EnemyBase>();
                if (enemy == null) break;

                if (hitEnemy == null && enemy != null)
                {
                    hitEnemy = enemy;
                }
                if (hitEnemy != null && hitBodyPart == null)
                {
                    BodyPartHealth bodyPart = hit.collider.GetComponent<BodyPartHealth>();
                    if (bodyPart != null && !bodyPart.IsDismembered())
                    {
                        hitBodyPart = bodyPart;
                    }
                }
            }
            if(hitEnemy != null)
            {
                float damageMul = 1f;
                if (hitBodyPart != null)
                {
                    if (!hitEnemy.IsAlive())
                    {
                        hitBodyPart.TakeDamage(damage);
                    }
                    // The body part's multiplier scales the enemy's damage: 45 against a part
                    // returning 2 deals 90.
                    damageMul = hitBodyPart.GetDamageMultiplier();
                }
                hitEnemy.TakeDamage(damage * damageMul);
                if(BloodFXManager.Instance != null)
                {
                    BloodFXManager.Instance.SpawnBlood(hitOut);
                }
            }
            // Barrels, breakables, key buttons and rigidbody pushes all use only the nearest hit.
            BarrelHealth hitBarrel = hitOut.collider.GetComponent<BarrelHealth>() ??
                                     hitOut.collider.GetComponentInParent<BarrelHealth>();
            if (hitBarrel != null)
            {
                hitBarrel.TakeDamage(damage);

            }
            FragmentOnImpact fragment = hitOut.collider.GetComponent<FragmentOnImpact>() ?? hitOut.collider.GetComponentInParent<FragmentOnImpact>();
            if (fragment != null)
            {
                fragment.Break(hitOut.point, targetPoint);
            }
            KeyButton keyButton = hitOut.collider.GetComponent<KeyButton>();
            if (keyButton != null) keyButton.IsPressed();

            var mesh = hitOut.collider as MeshCollider;
            // Only mesh colliders with a Rigidbody above them get pushed; the direction has unit
            // length, so the impulse magnitude equals the damage.
            if (mesh != null && mesh.GetComponentInParent<Rigidbody>() != null)
                mesh.GetComponentInParent<Rigidbody>()?.AddForceAtPosition(targetPoint * damage, hitOut.point, ForceMode.Impulse);
        }
    }

    private void SpawnBulletImpact(Vector3 position, Quaternion rotation, Transform parent)
    {
        if (bulletImpactPrefab == null || impactPool == null)
        {
            return;
        }
        GameObject impact;

        // Unused slots are handed out in order first. After that the oldest mark is recycled in
        // turn: with 50 slots, the 51st impact reuses slot 0. BulletImpact destroys its object after
        // its lifetime (or at once with no surface), and a mark goes with the object it is parented
        // to, so a destroyed mark is made again in its slot.
        if (activeImpactCount < impactPoolSize)
        {
            if (impactPool[activeImpactCount] == null) impactPool[activeImpactCount] = Instantiate(bulletImpactPrefab);
            impact = impactPool[activeImpactCount];
            activeImpactCount++;
        }
        else
        {
            if (impactPool[currentImpactIndex] == null) impactPool[currentImpactIndex] = Instantiate(bulletImpactPrefab);
            impact = impactPool[currentImpactIndex];
            currentImpactIndex = (currentImpactIndex + 1) % impactPoolSize;
        }

        // SetParent keeps the world pose set just above, and from then on the mark moves with the
        // object it hit.
        impact.transform.SetPositionAndRotation(position, rotation);
        impact.transform.SetParent(parent);
        impact.SetActive(true);
    }

    private void ResetCanShoot() => canShoot = true;

    /// <summary>
    /// Stops a running reload without adding any ammo and restores firing and aiming; does nothing
    /// when no reload is running.
    /// </summary>
    public void CancelReload()
    {
        if (reloading)
        {
            if (reloadCoroutine != null)
                StopCoroutine(reloadCoroutine);
            reloadCoroutine = null;
            reloading = false;
            canShoot = true;
            weaponMovement.forceStopAim = false;
        }
    }

    public bool IsReloading()
    {
        return reloading;
    }

    private bool CanReload()
    {
        // A reload needs three things: none already running, reserve ammo for this weapon type in
        // the inventory, and a magazine below its maximum.
        return !reloading && WeaponInventory.Instance.GetCurrentAmmo(itemData.weaponType) > 0 && ammoMagazineCurrent < itemData.gunData.ammoMagazineMax;
    }

    public void Reload()
    {
        if (!CanReload())
        {
            return;
        }

        // Aiming stays forced off for the whole reload until ReloadCoroutine or CancelReload lifts
        // it.
        weaponMovement.forceStopAim = true;
        reloading = true;
        canShoot = false;
        feedback.reloadShootSound();

        if (animator)
            animator.SetTrigger("Reload");

        reloadCoroutine = StartCoroutine(ReloadCoroutine());
    }

    private IEnumerator ReloadCoroutine()
    {
        yield return new WaitForSeconds(itemData.gunData.reloadTime);

        // Example: a 30-round magazine holding 12 asks the inventory for 18, and the magazine
        // grows by whatever GetAmmo returns.
        var requiredAmmo = itemData.gunData.ammoMagazineMax - ammoMagazineCurrent;
        AmmoMagazineCurrent += WeaponInventory.Instance.GetAmmo(itemData.weaponType, requiredAmmo);

        reloading = false;
        canShoot = true;
        weaponMovement.forceStopAim = false;
    }



    /// <summary>
    /// Draws only in play mode: wire spheres at 10, 25 and 50 m whose radius is the spread at that
    /// range (0.06 × 25 = 1.5). They are green above 0.7 accuracy, yellow above 0.3 and red
    /// otherwise, at 30% alpha.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (firePoint == null)
        {
            return;
        }

        Gizmos.color = Color.red;
        if (Application.isPlaying)
        {
            float offsetMagnitude = maxAccuracyOffset * (1f - accuracy) * 0.1f;

            float[] testDistances = { 10f, 25f, 50f };
            foreach (float distance in testDistances)
            {
                Vector3 testPoint = firePoint.position + firePoint.forward * distance;
                float testSpread = offsetMagnitude * distance;

                if (accuracy > 0.7f)
                    Gizmos.color = Color.green;
                else if (accuracy > 0.3f)
                    Gizmos.color = Color.yellow;
                else
                    Gizmos.color = Color.red;

                Color sphereColor = Gizmos.color;
                sphereColor.a = 0.3f;
                Gizmos.color = sphereColor;

                Gizmos.DrawWireSphere(testPoint, testSpread);
            }
        }
    }

    public override void SetData(ItemData data)
    {
        base.SetData(data);
        // Setting new data refills the magazine to its maximum.
        ammoMagazineCurrent = data.gunData.ammoMagazineMax;
    }

    public bool GetCanShoot() 
    { 
        return canShoot; 
    }
}
