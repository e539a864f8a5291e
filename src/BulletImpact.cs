using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// Snaps to the nearest valid surface behind the bullet, then spawns a decal, particles and a 3D
/// sound chosen by surface type.
/// </summary>
public class BulletImpact : MonoBehaviour
{
    [Header("Surface Effects - Particles")]
    [SerializeField] private ParticleSystem defaultDustParticles;
    [SerializeField] private ParticleSystem concreteParticles;
    [SerializeField] private ParticleSystem metalParticles;
    [SerializeField] private ParticleSystem woodParticles;
    [SerializeField] private ParticleSystem dirtParticles;
    [SerializeField] private ParticleSystem waterParticles;

    [Header("Surface Effects - Decals (Images d'impact)")]
    [SerializeField] private GameObject defaultDecalPrefab;
    [SerializeField] private GameObject concreteDecalPrefab;
    [SerializeField] private GameObject metalDecalPrefab;
    [SerializeField] private GameObject woodDecalPrefab;
    [SerializeField] private GameObject dirtDecalPrefab;
    [SerializeField] private GameObject waterDecalPrefab;

    [Header("Surface Sound Settings")]
    [SerializeField] private AudioClip defaultImpactSound;
    [SerializeField] private AudioClip concreteImpactSound;
    [SerializeField] private AudioClip metalImpactSound;
    [SerializeField] private AudioClip woodImpactSound;
    [SerializeField] private AudioClip dirtImpactSound;
    [SerializeField] private AudioClip waterImpactSound;
    [SerializeField] private AudioMixerGroup audioMixerGroup;
    
    [Header("3D Audio Settings")]
    [SerializeField] private float spatialBlend = 1.0f; // 1 = 3D, 0 = 2D
    [SerializeField] private float audioVolume = 1.0f;
    [SerializeField] private float audioMinDistance = 1.0f;
    [SerializeField] private float audioMaxDistance = 500.0f;
    [SerializeField] private AudioRolloffMode rolloffMode = AudioRolloffMode.Linear;
    [SerializeField] private AnimationCurve volumeRolloff = AnimationCurve.EaseInOut(0, 1, 1, 0);
    
    [SerializeField] private float lifetime = 5.0f;
    [SerializeField] private float offsetFromSurface = 0.001f;
    
    [Header("Surface Detection")]
    [SerializeField] private bool useTagsForDetection = true;
    [SerializeField] private bool useMaterialsForDetection = true;
    
    private RaycastHit lastHit;
    private bool hasHitSurface = false;

    /// <summary>
    /// AdaptToSurface must run first because it sets lastHit and hasHitSurface for the other steps.
    /// Its Destroy only takes effect after this frame, so the later calls still run and return
    /// early.
    /// </summary>
    private void Start()
    {
        // Détecter la surface et ajuster la position
        AdaptToSurface();
        
        // Faire apparaître la décal
        SpawnDecal();
        
        // Faire apparaître les effets du bullet impact
        SpawnSurfaceEffects();
        
        // Jouer le son d'impact
        PlayImpactSound();
        
        // Détruire l'objet après un certain temps
        Destroy(gameObject, lifetime);
    }
    
    /// <summary>
    /// The ray starts 0.05 in front of the impact and casts backward for 10 units on all layers.
    /// RaycastAll gives no order, so hits are sorted nearest first.
    /// </summary>
    private void AdaptToSurface()
    {
        // Positions de départ légèrement devant l'impact actuel pour éviter les collisions avec le point actuel
        Vector3 rayStart = transform.position + transform.forward * 0.05f;
        
        // Direction vers l'arrière du projectile (là où il devrait toucher la surface)
        Vector3 rayDirection = -transform.forward;
        
        // Distance maximale pour le raycast
        float rayDistance = 10.0f;
        
        // Utiliser RaycastAll pour obtenir tous les objets touchés sur la trajectoire
        RaycastHit[] hits = Physics.RaycastAll(rayStart, rayDirection, rayDistance, -1, QueryTriggerInteraction.Ignore);
        
        // Trier les résultats par distance (du plus proche au plus lointain)
        System.Array.Sort(hits, (x, y) => x.distance.CompareTo(y.distance));
        
        // Parcourir tous les impacts détectés
        foreach (RaycastHit hit in hits)
        {
            // Ignorer les impacts sur le joueur et les ennemis
            if (hit.collider.transform.root.CompareTag("Player") || hit.collider.CompareTag("Enemy"))
            {
                // The player check uses the root's tag, which skips every child collider of the
                // player. The enemy check only looks at the hit collider's own tag.
                continue;
            }
            
            // Obtenir le type de surface basé sur le tag
            SurfaceType hitSurfaceType = GetSurfaceTypeFromTag(hit.collider.tag);
            
            // Si le tag ne donne pas d'information, utiliser les matériaux
            if (hitSurfaceType == SurfaceType.Default && useMaterialsForDetection)
            {
                // The tag wins. The material name is only consulted when the tag maps to Default.
                hitSurfaceType = GetSurfaceTypeFromMaterial(hit.collider);
            }
            
            // Vérifier si c'est de l'eau et si elle est transparente
            if (hitSurfaceType == SurfaceType.Water && IsSurfaceTransparentAtPoint(hit))
            {
                // Transparent water is passed through, so the impact lands on whatever lies behind
                // it.
                continue; // Traverser la surface transparente
            }
            
            // Ignorer les collisions avec des collider trigger sauf les surfaces
            if (hit.collider.isTrigger && hitSurfaceType == SurfaceType.Default)
            {
                continue;
            }
            
            // Si on arrive ici, on a trouvé une surface valide
            lastHit = hit;
            hasHitSurface = true;
            
            // Placer l'impact à la position valide, légèrement au-dessus de la surface
            transform.position = hit.point + hit.normal * offsetFromSurface;
            // Faces into the surface, the same orientation the decal uses.
            transform.rotation = Quaternion.LookRotation(-hit.normal);
            return;
        }
        
        // Si aucune surface valide n'est trouvée
        if (!hasHitSurface)
        {
            // No usable surface within 10 units: the impact is removed and hasHitSurface stays
            // false.
            Destroy(gameObject); // Détruire l'impact si aucune surface n'est trouvée
        }
    }
    
    /// <summary>
    /// Resolution order is the refreshed ray's tag, then the stored hit's tag, then the material
    /// name, then Default. Start calls this three times, and each call casts its own ray.
    /// </summary>
    private SurfaceType GetSurfaceType()
    {
        // Toujours effectuer une vérification de la surface en utilisant les tags en priorité
        if (hasHitSurface)
        {
            // 1. Vérifier d'abord le collider associé au hit
            if (lastHit.collider != null)
            {
                // Vérifier avec un raycast actualisé pour être sûr q'on a la bonne surface
                RaycastHit refreshedHit;
                // The refreshed tag is used only if this 0.5-unit ray hits the same collider as
                // the stored hit and the tag is recognised.
                if (Physics.Raycast(transform.position, -transform.forward, out refreshedHit, 0.5f) && refreshedHit.collider == lastHit.collider)
                {
                    SurfaceType refreshedType = GetSurfaceTypeFromTag(refreshedHit.collider.tag);
                    if (refreshedType != SurfaceType.Default)
                        return refreshedType;
                }
                
                // Utiliser le tag du collider direct comme méthode principale
                SurfaceType tagType = GetSurfaceTypeFromTag(lastHit.collider.tag);
                if (tagType != SurfaceType.Default)
                    return tagType;
            }
        }
        
        // En dernier recours, utiliser les matériaux
        if (useMaterialsForDetection && lastHit.collider != null)
        {
            return GetSurfaceTypeFromMaterial(lastHit.collider);
        }
        
        return SurfaceType.Default;
    }
    
    /// <summary>
    /// The comparison ignores case, and several tags share a type, e.g. "Steel" and "iron" both
    /// give Metal. Any other tag, including Untagged, gives Default.
    /// </summary>
    private SurfaceType GetSurfaceTypeFromTag(string tag)
    {
        // Convertir en minuscules pour une comparaison insensible à la casse
        switch (tag.ToLower())
        {
            case "concrete":
            case "stone":
            case "cement":
                return SurfaceType.Concrete;
                
            case "metal":
            case "steel":
            case "iron":
                return SurfaceType.Metal;
                
            case "wood":
            case "wooden":
                return SurfaceType.Wood;
                
            case "dirt":
            case "sand":
            case "earth":
            case "ground":
                return SurfaceType.Dirt;
                
            case "water":
                return SurfaceType.Water;
                
            default:
                return SurfaceType.Default;
        }
    }
    
    /// <summary>
    /// The Renderer must be on the collider's own GameObject. The first matching group wins, e.g.
    /// "stone_metal" gives Concrete.
    /// </summary>
    private SurfaceType GetSurfaceTypeFromMaterial(Collider collider)
    {
        Renderer renderer = collider.GetComponent<Renderer>();
        if (renderer != null && renderer.sharedMaterial != null)
        {
            // Matching by substring still works after Unity appends " (Instance)" to the name.
            string materialName = renderer.sharedMaterial.name.ToLower();
            
            // Concrete ou pierre
            if (materialName.Contains("concrete") || materialName.Contains("stone") || materialName.Contains("cement"))
                return SurfaceType.Concrete;
                
            // Métal
            if (materialName.Contains("metal") || materialName.Contains("steel") || materialName.Contains("iron"))
                return SurfaceType.Metal;
                
            // Bois
            if (materialName.Contains("wood"))
                return SurfaceType.Wood;
                
            // Terre ou sable
            if (materialName.Contains("dirt") || materialName.Contains("sand") || materialName.Contains("earth") || materialName.Contains("ground"))
                return SurfaceType.Dirt;
                
            // Eau
            if (materialName.Contains("water"))
                return SurfaceType.Water;
        }
        
        return SurfaceType.Default;
    }
    
    private void SpawnDecal()
    {
        if (!hasHitSurface || lastHit.collider == null)
            return;
        
        SurfaceType surfaceType = GetSurfaceType();
        GameObject decalPrefab = GetDecalPrefabForSurface(surfaceType);
        
        // A missing prefab for the type means no decal; there is no fallback to the default
        // prefab.
        if (decalPrefab != null)
        {
            // Créer la décal avec une légère élévation par rapport à la surface
            GameObject decal = Instantiate(decalPrefab, 
                                          lastHit.point + lastHit.normal * offsetFromSurface, 
                                          Quaternion.LookRotation(-lastHit.normal));
            
            // Attacher la décal à la surface pour qu'elle suive la surface si elle bouge
            decal.transform.SetParent(lastHit.collider.transform);
            
            // Détruire la décal après un certain temps
            Destroy(decal, lifetime);
        }
    }
    
    private GameObject GetDecalPrefabForSurface(SurfaceType surfaceType)
    {
        switch (surfaceType)
        {
            case SurfaceType.Concrete: return concreteDecalPrefab;
            case SurfaceType.Metal: return metalDecalPrefab;
            case SurfaceType.Wood: return woodDecalPrefab;
            case SurfaceType.Dirt: return dirtDecalPrefab;
            case SurfaceType.Water: return waterDecalPrefab;
            default: return defaultDecalPrefab;
        }
    }
    
    /// <summary>
    /// The sound uses a separate object so that it outlives the impact when the clip is longer than
    /// lifetime. That object is destroyed after clip.length.
    /// </summary>
    private void PlayImpactSound()
    {
        if (!hasHitSurface)
            return;
        
        SurfaceType surfaceType = GetSurfaceType();
        AudioClip clipToPlay;
        switch (surfaceType)
        {
            case SurfaceType.Concrete: clipToPlay = concreteImpactSound; break;
            case SurfaceType.Metal: clipToPlay = metalImpactSound; break;
            case SurfaceType.Wood: clipToPlay = woodImpactSound; break;
            case SurfaceType.Dirt: clipToPlay = dirtImpactSound; break;
            case SurfaceType.Water: clipToPlay = waterImpactSound; break;
            default: clipToPlay = defaultImpactSound; break;
        }
        
        // A null clip for the surface type plays nothing.
        if (clipToPlay != null)
        {
            // Créer un objet temporaire pour jouer le son en 3D
            GameObject tempAudioObject = new GameObject("ImpactAudio");
            // Placed at the raw hit point, not at the offset position.
            tempAudioObject.transform.position = lastHit.point; // Position du point d'impact
            
            // Ajouter un AudioSource à l'objet temporaire
            AudioSource tempAudioSource = tempAudioObject.AddComponent<AudioSource>();
            tempAudioSource.outputAudioMixerGroup = audioMixerGroup;
            tempAudioSource.clip = clipToPlay;
            tempAudioSource.volume = audioVolume;
            tempAudioSource.spatialBlend = spatialBlend; // 3D spatial blend
            tempAudioSource.minDistance = audioMinDistance;
            tempAudioSource.maxDistance = audioMaxDistance;
            tempAudioSource.rolloffMode = rolloffMode;
            
            // Si en mode personnalisé, appliquer la courbe
            if (rolloffMode == AudioRolloffMode.Custom)
            {
                // volumeRolloff only applies in Custom mode. Other modes ignore it.
                tempAudioSource.SetCustomCurve(AudioSourceCurveType.CustomRolloff, volumeRolloff);
            }
            
            // Jouer le son
            tempAudioSource.Play();
            
            // Détruire l'objet temporaire après la fin du son
            Destroy(tempAudioObject, clipToPlay.length);
        }
    }
    
    /// <summary>
    /// The particles face out along the normal, unlike the decal.
    /// </summary>
    private void SpawnSurfaceEffects()
    {
        if (!hasHitSurface)
            return;
        
        SurfaceType surfaceType = GetSurfaceType();
        ParticleSystem particleToSpawn = GetParticleSystemForSurface(surfaceType);
        
        if (particleToSpawn != null)
        {
            // Instanciation des particules
            ParticleSystem spawnedParticles = Instantiate(
                particleToSpawn, 
                lastHit.point, 
                Quaternion.LookRotation(lastHit.normal)
            );
            
            // Parented to the impact, so they also go when the impact is destroyed after lifetime.
            // With a duration of 1.5 s, their own timer fires at 3.5 s, before the default 5 s
            // lifetime.
            spawnedParticles.transform.SetParent(transform);

            if (surfaceType == SurfaceType.Water)
            {
                // A ripple is made only if the hit object or one of its children has
                // EmitWaterParticle.
                lastHit.transform.GetComponentInChildren<EmitWaterParticle>()?.MakeRipple(lastHit.point);
            }
            
            // Détruire de la particule après son animation
            Destroy(spawnedParticles.gameObject, particleToSpawn.main.duration + 2.0f);
        }
    }
    
    /// <summary>
    /// Returns true only when the hit object has a Renderer and a MeshCollider, the material has a
    /// Texture2D under "_OpacityMask", and the alpha at the hit UV is below 0.1.
    /// </summary>
    private bool IsSurfaceTransparentAtPoint(RaycastHit hit)
    {
        // RaycastHit.textureCoord only holds UVs for MeshCollider hits, and GetPixelBilinear needs
        // a read/write-enabled texture.
        Renderer renderer = hit.collider.GetComponent<Renderer>();
        MeshCollider meshCollider = hit.collider as MeshCollider;
        
        if (renderer == null || renderer.sharedMaterial == null || meshCollider == null)
            return false;
        
        // Vérifier si le matériau a une texture de masque d'opacité
        Texture2D opacityMap = renderer.sharedMaterial.GetTexture("_OpacityMask") as Texture2D;
        if (opacityMap == null)
            return false;
        
        // Convertir le point d'impact en coordonnées UV
        Vector2 uv = hit.textureCoord;
        
        // Lire la couleur de la texture à ces coordonnées
        Color pixel = opacityMap.GetPixelBilinear(uv.x, uv.y);
        
        // Si le pixel est très transparent, le point est transparent
        return pixel.a < 0.1f;
    }
    
    private ParticleSystem GetParticleSystemForSurface(SurfaceType surfaceType)
    {
        switch (surfaceType)
        {
            case SurfaceType.Concrete: return concreteParticles;
            case SurfaceType.Metal: return metalParticles;
            case SurfaceType.Wood: return woodParticles;
            case SurfaceType.Dirt: return dirtParticles;
            case SurfaceType.Water: return waterParticles;
            default: return defaultDustParticles;
        }
    }
    
    private enum SurfaceType
    {
        /// <summary>
        /// Fallback for when neither the tag nor the material name is recognised.
        /// </summary>
        Default,
        Concrete,
        Metal,
        Wood,
        Dirt,
        Water
    }
}
