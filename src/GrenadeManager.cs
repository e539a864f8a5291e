/*
 * Lets the player hold the throw input to cook a grenade, draws a predicted arc while it is held,
 * and throws it on release with whatever fuse time is left. OnThrowGrenade drives the state: a
 * press picks a stocked grenade type and starts cooking, and a release either throws through
 * ThrowGrenade or, if the fuse has already run out, calls ExplodeInHand. While cooking, Update
 * refreshes the preview each frame and detonates the grenade in hand once the hold time reaches
 * the fuse of that type's Projectile prefab. The fields isCookingGrenade, cookStartTime and
 * cookingGrenadeIndex carry one cook between these calls, and lastGrenadeThrowTime gates new cooks
 * by the cooldown.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Needs a PlayerController on the same GameObject: input handling, aiming and the preview all read
/// its playerCantMove flag and camera transform with no null check.
/// </summary>
public class GrenadeManager : MonoBehaviour
{
    /// <summary>
    /// One inventory slot per grenade type; quantity is the stock that FindAvailableGrenade and
    /// SwitchGrenade look for, and it drops by one per throw or in-hand explosion.
    /// </summary>
    [System.Serializable]
    public class GrenadeType
    {
        public GameObject grenadePrefab;
        public int quantity;
        public bool isSelected;
        public string grenadeTypeName = "Grenade";
    }

    [Header("Grenade System")]
    [SerializeField] private GrenadeType[] grenadeTypes;
    /// <summary>
    /// Preferred slot: FindAvailableGrenade tries it first and moves it to the first stocked slot
    /// when it is empty.
    /// </summary>
    [SerializeField] private int currentGrenadeIndex = 0;
    [SerializeField] public UnityEngine.UI.RawImage playerArms;

    /// <summary>
    /// Used both as the preview's launch speed and as the force passed to Projectile.Initialize,
    /// which makes it the linear velocity, so the drawn arc and the real throw start at the same
    /// speed along camera forward.
    /// </summary>
    [SerializeField] private float grenadeThrowForce = 35f;

    [Header("Grenade — Cooldown & Trajectory")]
    [SerializeField] private float grenadeCooldown = 1f;
    /// <summary>
    /// With 60 points spaced 0.05 s apart, each preview line covers at most 59 × 0.05 = 2.95 s of
    /// flight.
    /// </summary>
    [SerializeField] private int trajectoryResolution = 60;
    [SerializeField] private float trajectoryTimeStep = 0.05f;
    [SerializeField] private Color trajectoryColor = new Color(1f, 0.85f, 0f, 0.8f);
    [SerializeField] private float trajectoryWidth = 0.035f;
    [Tooltip("Bounciness utilisé pour simuler le rebond dans le preview (doit correspondre au Projectile)")]
    [SerializeField, Range(0f, 1f)] private float trajectoryBounceBounciness = 0.15f;
    [SerializeField] private Material trajectoryMaterial;

    // -------------------------------------------------------
    private bool isCookingGrenade;
    private float cookStartTime;
    private LineRenderer trajectoryRenderer;          // trajectoire principale
    private LineRenderer bounceTrajectoryRenderer;    // trajectoire du rebond (optionel)
    private PlayerController controller;

    // -------------------------------------------------------
    private int cookingGrenadeIndex = -1;
    /// <summary>
    /// Starts far in the past so the cooldown check passes on the very first press.
    /// </summary>
    private float lastGrenadeThrowTime = -999f;

    // -------------------------------------------------------
    void Start()
    {
        // Cached once here; every later method dereferences it directly.
        controller = GetComponent<PlayerController>();

        // The main line uses the assigned material or falls back to a new Sprites/Default
        // material; the bounce line below always gets its own new one.
        Material lineMat = trajectoryMaterial != null
            ? trajectoryMaterial
            : new Material(Shader.Find("Sprites/Default"));

        // grad
        Gradient grad = new Gradient();
        // Colour goes from white at the hand to trajectoryColor by 20% of the line, while alpha
        // drops from 1 to 0.2 at the far end.
        grad.SetKeys(
            new GradientColorKey[]
            {
                new GradientColorKey(Color.white, 0f),
                new GradientColorKey(trajectoryColor, 0.2f),
                new GradientColorKey(trajectoryColor, 1f),
            },
            new GradientAlphaKey[]
            {
                new GradientAlphaKey(1f, 0f),
                new GradientAlphaKey(0.8f, 0.5f),
                new GradientAlphaKey(0.2f, 1f),
            }
        );

        // --- Ligne principale
        AnimationCurve widthCurve = new AnimationCurve(
            new Keyframe(0f, 1.0f),
            new Keyframe(0.6f, 0.6f),
            new Keyframe(1f, 0.15f)
        );

        // Child of the player, but positions are set in world space below, so the parent's
        // movement does not shift the drawn points.
        GameObject trajObj = new GameObject("GrenadeTrajectoryPreview");
        trajObj.transform.SetParent(transform);
        trajectoryRenderer = trajObj.AddComponent<LineRenderer>();
        trajectoryRenderer.useWorldSpace = true;
        trajectoryRenderer.widthMultiplier = trajectoryWidth;
        trajectoryRenderer.widthCurve = widthCurve;
        trajectoryRenderer.colorGradient = grad;
        // Starting size only; UpdateTrajectoryPreview resets the count every frame before trimming
        // it at the first hit.
        trajectoryRenderer.positionCount = trajectoryResolution;
        trajectoryRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        trajectoryRenderer.receiveShadows = false;
        trajectoryRenderer.material = lineMat;
        trajectoryRenderer.enabled = false;

        // --- Ligne bounce
        Gradient bounceGrad = new Gradient();
        bounceGrad.SetKeys(
            new GradientColorKey[]
            {
                new GradientColorKey(Color.white, 0f),
                new GradientColorKey(new Color(1f, 0.55f, 0f), 0.25f),
                new GradientColorKey(new Color(trajectoryColor.r, trajectoryColor.g, trajectoryColor.b), 1f),
            },
            new GradientAlphaKey[]
            {
                new GradientAlphaKey(0.85f, 0f),
                new GradientAlphaKey(0.45f, 0.5f),
                new GradientAlphaKey(0f, 1f),
            }
        );

        // Starts slightly wider than the main line and tapers to zero width.
        AnimationCurve bounceWidthCurve = new AnimationCurve(
            new Keyframe(0f, 1.2f),
            new Keyframe(0.3f, 0.7f),
            new Keyframe(1f, 0f)
        );

        GameObject bounceObj = new GameObject("GrenadeBouncePretview");
        bounceObj.transform.SetParent(transform);
        // Its positionCount is only set by UpdateTrajectoryPreview, to zero when the main arc hits
        // nothing.
        bounceTrajectoryRenderer = bounceObj.AddComponent<LineRenderer>();
        bounceTrajectoryRenderer.useWorldSpace = true;
        bounceTrajectoryRenderer.widthMultiplier = trajectoryWidth;
        bounceTrajectoryRenderer.widthCurve = bounceWidthCurve;   
        bounceTrajectoryRenderer.colorGradient = bounceGrad;
        bounceTrajectoryRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        bounceTrajectoryRenderer.receiveShadows = false;
        bounceTrajectoryRenderer.material = new Material(Shader.Find("Sprites/Default"));
        bounceTrajectoryRenderer.enabled = false;
    }

    void Update()
    {
        UpdateGrenadeSystem();
    }

    // -------------------------------------------------------------------------
    public void DisablePlayerArms()
    {
        if (playerArms != null && playerArms.enabled)
        {
            playerArms.enabled = false;
        }
    }

    public void EnablePlayerArms()
    {
        if (playerArms != null && !playerArms.enabled)
        {
            playerArms.enabled = true;
        }
    }

    // -------------------------------------------------------------------------
    public void OnThrowGrenade(InputValue value)
    {
        if (controller.playerCantMove) return;

        if (value.isPressed)
        {
            // Arms are hidden on every press, even when the cooldown, an active cook or empty
            // stock refuses the cook below.
            DisablePlayerArms();

            // Cooldown
            if (Time.time - lastGrenadeThrowTime < grenadeCooldown)
                return;

            // On peut cook une seule grenade à la fois
            if (isCookingGrenade)
                return;

            // Trouve n'importe quelle grenade disponible
            int grenadeIndex = FindAvailableGrenade();
            // -1 means no slot has any stock.
            if (grenadeIndex == -1)
                return;

            // Dégainge la grenade automatiquement
            isCookingGrenade = true;
            // Read both by the release branch and by UpdateGrenadeSystem to measure how long the
            // grenade has been held.
            cookStartTime = Time.time;
            cookingGrenadeIndex = grenadeIndex;

            if (trajectoryRenderer != null) trajectoryRenderer.enabled = true;
            if (bounceTrajectoryRenderer != null) bounceTrajectoryRenderer.enabled = true;
        }
        else
        {
            EnablePlayerArms();

            // A release with no active cook, such as after a refused press, only restores the
            // arms.
            if (!isCookingGrenade)
                return;

            // Example: a prefab fuse of 4 s held for 1.5 s leaves 2.5 s to pass to the thrown
            // Projectile.
            float holdTime = Time.time - cookStartTime;
            isCookingGrenade = false;

            if (trajectoryRenderer != null) trajectoryRenderer.enabled = false;
            if (bounceTrajectoryRenderer != null) bounceTrajectoryRenderer.enabled = false;

            // Cook restant = fuse totale (récupérée du Projectile prefab) − temps tenu
            float remainingFuse = GetPrefabFuseTime(cookingGrenadeIndex) - holdTime;

            // Fuse déjà expirée → KABOOM dans la main
            if (remainingFuse <= 0f)
            {
                // ExplodeInHand sets lastGrenadeThrowTime itself, so returning here still starts
                // the cooldown.
                ExplodeInHand(cookingGrenadeIndex);
                return;
            }

            // ThrowGrenade spawns and launches the grenade and takes one from stock.
            ThrowGrenade(cookingGrenadeIndex, remainingFuse);
            lastGrenadeThrowTime = Time.time;
        }
    }

    // -------------------------------------------------------------------------
    private void UpdateGrenadeSystem()
    {
        // Nothing runs between cooks, so the preview is only computed while a grenade is held.
        if (!isCookingGrenade) return;

        UpdateTrajectoryPreview();

        // Uses the same prefab fuse as the release branch; whichever reaches it first handles the
        // cook, and clearing isCookingGrenade here makes a later release only restore the arms.
        if (Time.time - cookStartTime >= GetPrefabFuseTime(cookingGrenadeIndex))
        {
            // Le detonate dans la main
            isCookingGrenade = false;
            if (trajectoryRenderer != null) trajectoryRenderer.enabled = false;
            if (bounceTrajectoryRenderer != null) bounceTrajectoryRenderer.enabled = false;
            ExplodeInHand(cookingGrenadeIndex);
        }
    }

    // ---------
    private Vector3 GetThrowOrigin()
    {
        // Cam fix pour pas rendre grenade derriere ennemi par erreur
        float armHeight = (controller.cameraTransform.position.y - transform.position.y) * 0.5f;
        // Starts at the camera, drops by half the camera's height above the player's pivot, then
        // moves 0.5 forward and 0.9 right along camera axes. Example: a camera 1.6 above the pivot
        // gives a 0.8 drop.
        return controller.cameraTransform.position
             - Vector3.up * armHeight
             + controller.cameraTransform.forward * 0.5f
             + controller.cameraTransform.right * 0.9f;
    }

    // la trajectoire du lancé
    private void UpdateTrajectoryPreview()
    {
        if (trajectoryRenderer == null) return;

        // Same origin and launch velocity that ThrowGrenade uses, so the preview starts where the
        // real grenade spawns.
        Vector3 origin = GetThrowOrigin();
        Vector3 velocity = controller.cameraTransform.forward * grenadeThrowForce;

        // Prépare jusqu'à trajectoryResolution points (reset le count)
        trajectoryRenderer.positionCount = trajectoryResolution;

        // On track le premier point d'impact (pour afficher le rebond)
        Vector3 bounceOrigin = Vector3.zero;
        Vector3 bounceVelocity = Vector3.zero;
        bool bounceOccurred = false;

        // Samples the arc at fixed time steps and linecasts between consecutive points to find the
        // first surface crossed.
        for (int i = 0; i < trajectoryResolution; i++)
        {
            float t = i * trajectoryTimeStep;
            // Closed-form ballistic position under Physics.gravity with no damping term.
            Vector3 pos = origin + velocity * t + 0.5f * Physics.gravity * t * t;
            trajectoryRenderer.SetPosition(i, pos);

            // Détecte l'impact et BREAK — le tableau sauvegarde seulement
            // les points JUSQU'à l'impact (pas de ligne droite qui traverse le sol)
            if (i > 0 && Physics.Linecast(
                    trajectoryRenderer.GetPosition(i - 1), pos, out RaycastHit hit))
            {
                // Keeps only the points up to the impact and snaps the last one onto the hit.
                // Example: a hit between points 9 and 10 leaves 11 points.
                trajectoryRenderer.positionCount = i + 1;
                trajectoryRenderer.SetPosition(i, hit.point);

                // Velocity at the sampled step time t, not at the exact moment of contact.
                Vector3 velAtImpact = velocity + Physics.gravity * t;
                bounceOrigin = hit.point;
                // Mirrors the impact velocity about the surface normal, then scales it by
                // trajectoryBounceBounciness to start the second arc.
                bounceVelocity = Vector3.Reflect(velAtImpact, hit.normal) * trajectoryBounceBounciness;
                bounceOccurred = true;
                break;
            }
        }

        // Bounce preview
        if (bounceTrajectoryRenderer == null) return;

        // With no impact inside the sampled window, the bounce line is emptied so no stale arc
        // stays visible.
        if (!bounceOccurred)
        {
            bounceTrajectoryRenderer.positionCount = 0;
            return;
        }

        // The second arc is sampled the same way from the hit point and stops at its own first
        // hit.
        bounceTrajectoryRenderer.positionCount = trajectoryResolution;
        for (int i = 0; i < trajectoryResolution; i++)
        {
            float t = i * trajectoryTimeStep;
            Vector3 pos = bounceOrigin + bounceVelocity * t + 0.5f * Physics.gravity * t * t;
            bounceTrajectoryRenderer.SetPosition(i, pos);

            if (i > 0 && Physics.Linecast(
                    bounceTrajectoryRenderer.GetPosition(i - 1), pos, out RaycastHit bHit))
            {
                bounceTrajectoryRenderer.positionCount = i + 1;
                bounceTrajectoryRenderer.SetPosition(i, bHit.point);
                break;
            }
        }
    }

    // -------------------------------------------------------------------------
    private void ExplodeInHand(int grenadeIndex)
    {
        // Out-of-range indices do nothing, including the -1 left before any cook.
        if (grenadeIndex < 0 || grenadeIndex >= grenadeTypes.Length) return;

        GrenadeType g = grenadeTypes[grenadeIndex];
        // The held grenade is consumed even though it never leaves the hand.
        g.quantity--;
        lastGrenadeThrowTime = Time.time;

        // Whatever the prefab holds, the player then takes 9999 damage through PlayerHealth if
        // present.
        if (g.grenadePrefab != null)
        {
            // Instantiate le prefab à la position du joueur pour déclencher son explosion
            GameObject instance = Instantiate(g.grenadePrefab, transform.position, Quaternion.identity);
            // Spawned at the player's pivot so its explosion and effects happen at the player.
            Projectile proj = instance.GetComponent<Projectile>();

            if (proj != null)
            {
                // Runs the Projectile's detonation at once without waiting for a fuse.
                proj.ForceDetonate();   // le fera KABOOM et se detruira lui-même
            }
            else
            {
                // Fallback sécurité
                GrenadeExplosion explosion = instance.GetComponent<GrenadeExplosion>();
                // Without a Projectile, only the GrenadeExplosion runs, and the instance is
                // removed here instead.
                explosion?.Explode();
                Destroy(instance);
            }
        }

        // Dégâts au joueur
        GetComponent<PlayerHealth>()?.TakeDamage(9999f);
    }

    /// <summary>
    /// Lit la fuse de la grenade sans la spawner (pas de new VFX).
    /// </summary>
    private float GetPrefabFuseTime(int idx)
    {
        // Reads the prefab's component without instantiating it; 4 s is returned for a bad index,
        // a missing prefab or a prefab without Projectile.
        if (idx < 0 || idx >= grenadeTypes.Length) return 4f;

        GameObject prefab = grenadeTypes[idx].grenadePrefab;
        if (prefab == null) return 4f;

        Projectile proj = prefab.GetComponent<Projectile>();
        return proj != null ? proj.FuseTime : 4f;
    }

    /// <summary>
    /// Takes first non empty grenade start at the current
    /// </summary>
    private int FindAvailableGrenade()
    {
        // courrant en premer
        if (currentGrenadeIndex >= 0 && currentGrenadeIndex < grenadeTypes.Length &&
            grenadeTypes[currentGrenadeIndex].quantity > 0)
        {
            // The preferred slot wins whenever it has stock.
            return currentGrenadeIndex;
        }

        // on find n'importe quelle grenade si courrant quantity == 0
        for (int i = 0; i < grenadeTypes.Length; i++)
        {
            // Otherwise the lowest-indexed stocked slot is chosen and becomes the preferred one.
            if (grenadeTypes[i].quantity > 0)
            {
                currentGrenadeIndex = i;
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Throws a grenade with initial velocity. Grenade uses the camera to determine
    /// direction and travels in a ballistic arc taking into account gravity.
    /// The remaining fuse timer is set so the detonation occurs at the exact time expected.
    /// </summary>
    private void ThrowGrenade(int grenadeIndex, float remainingFuse)
    {
        if (grenadeIndex < 0 || grenadeIndex >= grenadeTypes.Length) return;

        GrenadeType grenadeType = grenadeTypes[grenadeIndex];
        // Rechecks the prefab and stock, so a slot emptied or cleared during the cook is not
        // thrown.
        if (grenadeType.grenadePrefab == null || grenadeType.quantity <= 0) return;

        // Utilise GetThrowOrigin pour que le point de départ coïncide
        // exactement avec l'origine de la trajectoire affichée
        Vector3 origin = GetThrowOrigin();
        Vector3 throwDir = controller.cameraTransform.forward;
        // Spawned with no rotation; direction and speed come only from Initialize.
        GameObject grenade = Instantiate(grenadeType.grenadePrefab, origin, Quaternion.identity);

        Projectile proj = grenade.GetComponent<Projectile>();
        // The Projectile receives remainingFuse so its countdown continues from where the hand
        // left off.
        if (proj != null)
        {
            // remainingFuse est passé au Projectile
            proj.Initialize(throwDir, grenadeThrowForce, remainingFuse);
        }

        // Stock drops only after the instance is spawned.
        grenadeType.quantity--;
    }

    // -------------------------------------------------------------------------
    public void SwitchGrenade()
    {
        // Steps forward cyclically to the next stocked slot; when none has stock the loop wraps
        // back to the start index. Example: three slots at index 0 with only slot 2 stocked visits
        // 1, then stops at 2.
        int startIndex = currentGrenadeIndex;

        do
        {
            currentGrenadeIndex = (currentGrenadeIndex + 1) % grenadeTypes.Length;
            if (grenadeTypes[currentGrenadeIndex].quantity > 0)
                break;
        }
        while (currentGrenadeIndex != startIndex);
    }

    public int GetGrenadeCount(int typeIndex)
    {
        return typeIndex >= 0 && typeIndex < grenadeTypes.Length ? grenadeTypes[typeIndex].quantity : 0;
    }

    public void AddGrenades(int typeIndex, int count)
    {
        // Out-of-range type indices are ignored.
        if (typeIndex >= 0 && typeIndex < grenadeTypes.Length)
            grenadeTypes[typeIndex].quantity += count;
    }

    public int GetCurrentGrenadeIndex() => currentGrenadeIndex;

    public void SetCurrentGrenade(int index)
    {
        if (index >= 0 && index < grenadeTypes.Length)
            currentGrenadeIndex = index;
    }
}
