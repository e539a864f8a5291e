/*
 * Plays the player's movement sounds. Each frame it looks down for the ground, picks a
 * SurfaceAudio entry by collider tag, and plays walk or sprint steps while the WallRun component
 * is not wall running. footstepSource is shared by steps, the slide clip and the looping wall-run
 * clip, so each of these replaces the clip the others left. otherSource carries the one-shot clips
 * for jumps, landings, crouching, dashes and wall jumps. Those are played by public methods that
 * other components call at the matching moment.
 */
using UnityEngine;
using UnityEngine.Audio;

[RequireComponent(typeof(PlayerController))]
public class PlayerAudio : MonoBehaviour
{
    // ==================== TYPE DE SOL ====================

    public enum GroundType
    {
        Default,
        Concrete,
        Metal,
        Wood,
        Dirt,
        Water
    }

    /// <summary>
    /// DetectSurface matches the tag string against the hit collider's tag, and the first entry in
    /// surfaces that matches wins.
    /// </summary>
    [System.Serializable]
    public class SurfaceAudio
    {
        public GroundType groundType;
        [Tooltip("Pas normaux (marche)")]
        public AudioClip[] walkClips;
        [Tooltip("Pas rapides (sprint)")]
        public AudioClip[] sprintClips;
        [Tooltip("Son à l'atterrissage sur cette surface")]
        public AudioClip[] landClips;
        /// <summary>
        /// An entry whose tag is left at this default matches colliders that have no tag.
        /// </summary>
        public string tag = "Untagged";
    }

    // ==================== CLIPS ====================

    [Header("JumpAudio")]
    [SerializeField] AudioClip[] jumpClothesClips;
    [SerializeField] AudioClip[] jumpVocalClips;

    [Header("Crouch/Slide/WallRun")]
    public AudioClip onCrouchClip;
    public AudioClip onUncrouchClip;
    public AudioClip onSlideClip;
    public AudioClip onWallRunClip;
    public AudioClip onWallJumpClip;
    public AudioClip onDashClip;

    // ==================== AUDIO SOURCES ====================

    [Header("Audio Sources")]
    [SerializeField] AudioSource footstepSource;
    [SerializeField] AudioSource otherSource;

    [Header("Volume")]
    [SerializeField, Range(0f, 1f)] float walkVolume    = 0.6f;
    [SerializeField, Range(0f, 1f)] float sprintVolume  = 0.85f;
    [SerializeField, Range(0f, 1f)] float crouchVolume  = 0.3f;
    [SerializeField, Range(0f, 1f)] float slideVolume   = 0.7f;
    [SerializeField, Range(0f, 1f)] float landVolume    = 0.9f;

    [Header("Surface Detection")]
    [SerializeField] LayerMask groundLayer;
    [SerializeField] float groundRayDistance = 1.6f;
    [SerializeField] SurfaceAudio[] surfaces;
    /// <summary>
    /// Used when the ray misses, when no entry's tag matches, or when a water point is transparent.
    /// </summary>
    [SerializeField] SurfaceAudio defaultSurface;

    [Header("Pitch Variation")]
    [SerializeField] float minPitch = 0.9f;
    [SerializeField] float maxPitch = 1.1f;

    // ==================== PRIVATE ====================

    private PlayerController controller;
    private Rigidbody rb;
    /// <summary>
    /// Set only when the ground ray hits, so it can differ from currentSurface.
    /// </summary>
    private GroundType currentGroundType = GroundType.Default;

    public SurfaceAudio currentSurface;

    // ==================== UNITY ====================
    
    public AudioMixerGroup mixerGroup;
    
    void Awake()
    {
        controller = GetComponent<PlayerController>();
        rb = GetComponent<Rigidbody>();

        // Créer les AudioSources si non assignées
        if (footstepSource == null)
        {
            footstepSource = gameObject.AddComponent<AudioSource>();
            footstepSource.playOnAwake = false;
            footstepSource.spatialBlend = 0f; // 2D
        }

        if (otherSource == null)
        {
            otherSource = gameObject.AddComponent<AudioSource>();
            otherSource.playOnAwake = false;
            otherSource.spatialBlend = 0f; // 2D
        }
        
        footstepSource.outputAudioMixerGroup = mixerGroup;
        otherSource.outputAudioMixerGroup = mixerGroup;

        // Set here so footsteps have clips before the first ground ray hits.
        currentSurface = defaultSurface;
    }

    void Update()
    {
        if (controller == null) return;

        DetectSurface();

        // WallRun is looked up every frame. Steps are skipped during a wall run so they don't
        // replace the wall-run loop on the shared source.
        if (!GetComponent<WallRun>().isWallRunning)
        {
            HandleFootsteps(); 
        }
            
    }

    // ==================== DETECTION SOL ====================

    private void DetectSurface()
    {
        if (Physics.Raycast(
            transform.position,
            Vector3.down,
            out RaycastHit hit,
            groundRayDistance,
            groundLayer))
        {
            string tag = hit.collider.tag;

            // Entries are checked in array order, so for a duplicated tag only the first entry is
            // ever used.
            foreach (SurfaceAudio surface in surfaces)
            {
                if (tag == surface.tag)
                {
                    currentSurface = surface;
                    currentGroundType = surface.groundType;
                    
                    // Check transparence pour l'eau
                    if (currentGroundType == GroundType.Water && IsSurfaceTransparentAtPoint(hit))
                    {        
                        // The clips fall back to the default entry, but the ground type stays
                        // Water.
                        currentSurface = defaultSurface;
                    }
                    return;
                }
            }
            
            currentSurface = defaultSurface;
            currentGroundType = GroundType.Default;
            return;
        }

        // On a miss, currentGroundType keeps the last surface that was hit, so it still reports
        // that surface while airborne.
        currentSurface = defaultSurface;
    }

    // ==================== PAS ====================

    private void HandleFootsteps()
    {
        // Input against a wall with almost no horizontal speed gives no steps, since both speed
        // and input must exceed 0.1.
        bool isMoving = new Vector3(rb.linearVelocity.x, 0, rb.linearVelocity.z).magnitude > 0.1f
                        && controller.moveInput.magnitude > 0.1f
                        && controller.IsGrounded()
                        && !controller.isSliding;

        if (isMoving)
        {
            AudioClip[] clips = controller.IsSprint ? currentSurface.sprintClips : currentSurface.walkClips;
            // The integer Random.Range excludes its upper bound, so any index from 0 to Length - 1
            // can be picked.
            AudioClip clip = clips[Random.Range(0, clips.Length)];

            footstepSource.volume = controller.IsSprint ? sprintVolume : walkVolume;
            // The clip picked here starts once the current step has finished, or at once when the
            // current clip is not of this set (another surface, walk or sprint, the slide).
            if (System.Array.IndexOf(clips, footstepSource.clip) < 0 || !footstepSource.isPlaying)
            {
                footstepSource.clip = clip;
                footstepSource.Play();
            }
            
            if (!footstepSource.isPlaying)
                footstepSource.Play();
        }
        else
        {
            // The slide clip is left playing, because isSliding makes isMoving false for the whole
            // slide.
            if (footstepSource.isPlaying && footstepSource.clip != onSlideClip)
                footstepSource.Stop();
        }
    }

    // ==WALLRUN==
    public void StartWallRunAudio()
    {
        if (onWallRunClip == null) return;

        footstepSource.volume = sprintVolume;
        footstepSource.clip = onWallRunClip;
        // StopWallRunAudio turns looping off again, so later footstep clips on this source don't
        // loop.
        footstepSource.loop = true;
        footstepSource.Play();
    }

    public void StopWallRunAudio()
    {
        // This stops whatever footstepSource is playing, not only the wall-run clip.
        footstepSource.Stop();
        footstepSource.loop = false;
    }

    public void PlayWallJumpClip()
    {
        // The one-shot is layered over otherSource's current sound and uses the volume and pitch
        // last set on that source, for example by a landing.
        otherSource.PlayOneShot(onWallJumpClip);
    }

    public void PlayDashClip()
    {
        otherSource.PlayOneShot(onDashClip);
    }

    // ==ATERRISSAGE==

    public void OnLandedOnGround(float fallVelocity)
    {
        if (currentSurface == null) return;

        AudioClip[] clips = currentSurface.landClips;
        if (clips == null || clips.Length == 0) return;

        AudioClip clip = clips[Random.Range(0, clips.Length)];
        if (clip == null) return;

        // Volume basé sur la force d'impact
        float impact = Mathf.Clamp01(Mathf.Abs(fallVelocity) / 15f);
        float volume = Mathf.Lerp(landVolume * 0.5f, landVolume, impact);

        // This pitch stays on otherSource and also applies to later one-shots such as jumps and
        // dashes.
        otherSource.pitch = Random.Range(minPitch, maxPitch);
        otherSource.volume = volume;
        otherSource.PlayOneShot(clip);
    }

    // ==JUMP==
    public void PlayJumpAudio()
    {
        // The vocal and clothing clips are chosen independently, and both can play at once.
        if (otherSource == null) return;

        // Vocal
        if (jumpVocalClips != null && jumpVocalClips.Length > 0)
        {
            int vocalIndex = Random.Range(0, jumpVocalClips.Length);
            if (jumpVocalClips[vocalIndex] != null)
                otherSource.PlayOneShot(jumpVocalClips[vocalIndex]);
        }

        // Vêtement
        if (jumpClothesClips != null && jumpClothesClips.Length > 0)
        {
            int clothIndex = Random.Range(0, jumpClothesClips.Length);
            if (jumpClothesClips[clothIndex] != null)
                otherSource.PlayOneShot(jumpClothesClips[clothIndex]);
        }
    }

    // ==ACCROUPISSEMENT==
    public void PlayOnCrouchAudio()
    {
        // The clip is skipped only when the player is sprinting, grounded and has nonzero input.
        if (!controller.IsSprint || !controller.IsGrounded() || controller.moveInput.magnitude <= 0f)
        {
            if (otherSource != null && onCrouchClip != null)
            {
                // Stopping first cuts any one-shot still playing on otherSource, such as a jump.
                otherSource.Stop();
                otherSource.volume = crouchVolume;
                otherSource.PlayOneShot(onCrouchClip);
            }
        }
    }

    // ==SE RELEVER==
    public void PlayUnCrouchAudio()
    {
        if (otherSource != null && onUncrouchClip != null)
        {
            // No volume is set here, so the uncrouch clip plays at the last volume set on
            // otherSource.
            otherSource.Stop();
            otherSource.PlayOneShot(onUncrouchClip);
        }
    }

    // ==SLIDE==
    public void PlaySlideAudio()
    {
        if (footstepSource != null && onSlideClip != null)
        {
            footstepSource.volume = slideVolume;
            footstepSource.clip = onSlideClip;
            // Replacing footstepSource's clip makes HandleFootsteps restart steps at once when
            // movement resumes, because the slide clip is not in the step set.
            footstepSource.Play();
        }
    }

    public void StopSlideAudio()
    {
        // Nothing is stopped if steps or the wall-run loop have already replaced the slide clip.
        if (footstepSource != null && footstepSource.clip == onSlideClip)
        {
            footstepSource.Stop();
            footstepSource.loop = false;
        }
    }

    // ==ARRET TOTAL==
    public void StopAllSounds()
    {
        if (footstepSource != null && footstepSource.isPlaying)
            footstepSource.Stop();
        if (otherSource != null && otherSource.isPlaying)
            otherSource.Stop();
    }

    /// <summary>
    /// Returns the value DetectSurface last stored. It reads Water even at a transparent water
    /// point.
    /// </summary>
    public GroundType GetCurrentGroundType()
    {
        return currentGroundType;
    }

    private bool IsSurfaceTransparentAtPoint(RaycastHit hit)
    {
        // hit.textureCoord is only filled in for a MeshCollider, so other collider types are never
        // treated as transparent.
        Renderer renderer = hit.collider.GetComponent<Renderer>();
        MeshCollider meshCollider = hit.collider as MeshCollider;
        
        if (renderer == null || renderer.material == null || meshCollider == null) 
            return false;

        Texture2D opacityMask = renderer.material.GetTexture("_OpacityMask") as Texture2D;
        if (opacityMask == null) return false;

        // The mesh UV at the hit point indexes the opacity mask, which is sampled with bilinear
        // filtering.
        Vector2 uv = hit.textureCoord;
        
        // Lit l'alpha (transparence) au point exact touché
        Color pixelColor = opacityMask.GetPixelBilinear(uv.x, uv.y);
    
        // alpha < 0.1 → transparent → pas de sol
        return pixelColor.a < 0.1f;
    }

    

}
