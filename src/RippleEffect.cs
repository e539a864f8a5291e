using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Système de remous (FluidRipple) OPTIMISÉ POUR LE CPU.
///
/// Problème initial : camera.Render() sur chaque frame = énorme soumission
/// de draw calls, de lumières, de shadow maps, de post-processing.
///
/// Solutions appliquées :
///   1. GPU Instancing via Graphics.DrawMeshInstanced() au lieu de Camera.Render()
///      — on dessine le cercle qui suit chaque particule SANS générer de draw calls CPU.
///      — Pour 250 particules : 1 DrawMeshInstanced (au lieu de un Camera.Render()).
///
///   2. Résolution d'input basse : inputTextureSize = 64 suffit amplement.
///      Le fluid sim ressemble à une onde d'eau lisse, pas besoin de HD.
///
///   3. Simulation rate baissée : simulationRate = 15 fps est fluide à l'oeil
///      sur un remous sobre, mais division du CPU par 2 à 3.
///
///   4. Flags de caméra minimaux : pas de HDR, pas de MSAA, pas d'occlusion culling.
///
/// Pour revenir au mode Camera.Render() classique : mettre forceCameraRendering = true
/// (utile pour debug ou si les shaders custom ne supportent pas DrawMeshInstanced).
/// </summary>
public class RippleEffect : MonoBehaviour
{
    [Header("References")]
    [Tooltip("Shader de simulation (RippleSim.shader).")]
    public Shader simShader;

    [Tooltip("Camera ortho utilisee pour la matrice de projection en mode instancing, ou pour le rendu classique.")]
    public Camera renderCam;

    [Tooltip("Source de particules. Si assigne, on utilise le GPU Instancing (BEAUCOUP plus rapide CPU).")]
    public ParticleSystem rippleSource;

    [Tooltip("Force l'ancien rendu Camera.Render() meme si un ParticleSystem est assigne (plus lent).")]
    public bool forceCameraRendering = false;


    [Header("Resolution Simulation")]
    [Tooltip("Resolution des buffers de simulation. 128 = bon compromis, 64 = tres leger.")]
    public int textureSize = 128;

    [Header("Resolution Input (Camera/Instancing)")]
    [Tooltip("Resolution de la texture d'input (particules). Baisse si le CPU pique encore.")]
    public int inputTextureSize = 64;

    [Header("Performance")]
    [Tooltip("Framerate de la simulation. 15 = fluide et ultra-leger.")]
    public float simulationRate = 15f;

    [Tooltip("Render l'input seulement 1 fois sur N simulations.")]
    public int cameraRenderInterval = 2;

    static readonly int InputColorId   = Shader.PropertyToID("_Color");
      static readonly int RippleTexId   = Shader.PropertyToID("_RippleTex");
    static readonly int ObjectsRTId    = Shader.PropertyToID("_ObjectsRT");
    static readonly int PrevRTId       = Shader.PropertyToID("_PrevRT");
    static readonly int CurrentRTId    = Shader.PropertyToID("_CurrentRT");

    private RenderTexture _objectsRT;
    private RenderTexture _currRT;
    private RenderTexture _prevRT;
    private RenderTexture _tempRT;
    private Material _simMat;
    private Renderer _renderer;
    private MaterialPropertyBlock _mpb;
    private bool _initialized;
    private float _simTimer;
    private int _simFrame;

    // Instancing
    private bool _isVisible = true;
    private CommandBuffer _cmd;
    private Material _inputMat;
    private Mesh _quadMesh;
    private ParticleSystem.Particle[] _particles;
    private Matrix4x4[] _matrices;

    void OnEnable()  { Initialize(); }
    void OnDisable() { Cleanup(); }

    /// <summary>
    /// Runs once per enable, since Cleanup resets _initialized. A missing renderCam or sim shader
    /// disables the component before anything is marked ready.
    /// </summary>
    void Initialize()
    {
        if (_initialized) return;

        if (renderCam == null) {
            Debug.LogError("[RippleEffect] Pas de renderCam assignee.", this);
            enabled = false;
            return;
        }

        // The three simulation buffers rotate each step as previous, current and write target, so
        // all must share one descriptor.
        RenderTextureDescriptor desc = new RenderTextureDescriptor(
            textureSize, textureSize, RenderTextureFormat.RGHalf, 0);
        desc.sRGB                = false;
        desc.autoGenerateMips    = false;
        desc.useDynamicScale     = false;

        _currRT = CreateRT(desc, "Ripple_Curr");
        _prevRT = CreateRT(desc, "Ripple_Prev");
        _tempRT = CreateRT(desc, "Ripple_Temp");

        RenderTextureDescriptor objDesc = new RenderTextureDescriptor(
            inputTextureSize, inputTextureSize, RenderTextureFormat.RGHalf, 0);
        objDesc.sRGB          = false;
        objDesc.autoGenerateMips = false;
        objDesc.useDynamicScale  = false;
        _objectsRT = CreateRT(objDesc, "Ripple_Objects");
        // The input texture is Bilinear, unlike the Point-filtered sim buffers, so a smaller input
        // is interpolated when read at simulation resolution.
        _objectsRT.filterMode = FilterMode.Bilinear;

        if (simShader == null) simShader = Shader.Find("Unlit/RippleSim");
        if (simShader == null) {
            Debug.LogError("[RippleEffect] Shader 'Unlit/RippleSim' introuvable.", this);
            enabled = false;
            return;
        }

        _simMat = new Material(simShader);
        _simMat.SetTexture(ObjectsRTId, _objectsRT);

        // Setup camera ortho bas-haut.
        Bounds b = GetComponent<Renderer>().bounds;
        // Looks straight down. The ortho size is half the view height, so using the larger
        // horizontal extent covers the whole surface. Extents 5 x 3 give size 5, a 10-unit square.
        renderCam.transform.rotation = Quaternion.Euler(90f, 0f, 180f);
        renderCam.orthographic = true;
        renderCam.orthographicSize = Mathf.Max(b.extents.x, b.extents.z);
        renderCam.targetTexture  = _objectsRT;
        // Kept disabled so it only draws when Render() is called explicitly.
        renderCam.enabled        = false;
        renderCam.clearFlags     = CameraClearFlags.SolidColor;
        renderCam.backgroundColor = Color.black;
        renderCam.allowHDR       = false;
        renderCam.allowMSAA      = false;
        renderCam.useOcclusionCulling = false;
        renderCam.depthTextureMode = DepthTextureMode.None;

        if (rippleSource != null && !forceCameraRendering)
        {
            // GPU Instancing setup.
            int maxParticles = rippleSource.main.maxParticles;
            _particles = new ParticleSystem.Particle[maxParticles];
            // _particles holds every particle. Matrices are capped at 1023, the per-call instance
            // limit of DrawMeshInstanced, and reused across batches.
            _matrices  = new Matrix4x4[Mathf.Min(maxParticles, 1023)];

            _cmd = new CommandBuffer { name = "RippleInput" };
            _quadMesh = Resources.GetBuiltinResource<Mesh>("Quad.fbx");

            // Material unlit blanc avec instancing.
            _inputMat = new Material(Shader.Find("Unlit/Color"));
            _inputMat.SetColor(InputColorId, Color.white);
            _inputMat.enableInstancing = true;
        }
        else if (rippleSource != null && forceCameraRendering)
        {
            Debug.LogWarning("[RippleEffect] Force Camera Rendering active — le CPU sera plus sollicite.", this);
        }

        _renderer = GetComponent<Renderer>();
        if (_renderer != null) _mpb = new MaterialPropertyBlock();
        _initialized = true;
        _isVisible = true; // le renderer est visible au demarrage du GameObject
    }

    static RenderTexture CreateRT(RenderTextureDescriptor desc, string name)
    {
        RenderTexture rt = new RenderTexture(desc);
        rt.name       = name;
        rt.wrapMode   = TextureWrapMode.Clamp;
        rt.filterMode = FilterMode.Point;
        rt.anisoLevel = 0;
        rt.Create();
        return rt;
    }

    void Cleanup()
    {
        SafeRelease(ref _objectsRT);
        SafeRelease(ref _currRT);
        SafeRelease(ref _prevRT);
        SafeRelease(ref _tempRT);
        // Safe to run twice (OnDisable then OnDestroy) because every field is null-checked and
        // nulled.
        if (_simMat != null) { Destroy(_simMat); _simMat = null; }
        if (_inputMat != null) { Destroy(_inputMat); _inputMat = null; }
        if (_cmd != null) { _cmd.Dispose(); _cmd = null; }
        _initialized = false;
    }

    void OnBecameVisible()   { _isVisible = true; }
    void OnBecameInvisible() { _isVisible = false; }

    // ---------------------------------------------------------------
    void Update()
    {
        // Pas visible a l'ecran -> on skip (gros gain quand le sol est hors-champ
        // ou cache derriere la scene du jeu).
        if (!_initialized || !_isVisible || _simMat == null || _renderer == null) return;

        // The fixed-step accumulator keeps the remainder, so the average rate holds. At most one
        // step runs per frame. Rate 15 gives 0.0667 s, about every 4th frame at 60 fps. Rates
        // below 1 clamp to 1.
        _simTimer += Time.deltaTime;
        float interval = 1f / Mathf.Max(simulationRate, 1f);
        if (_simTimer < interval) return;
        _simTimer -= interval;
        _simFrame++;

        // With no rippleSource the camera path always counts as active.
        bool particlesActive = true;
        if (rippleSource != null)
            particlesActive = rippleSource.particleCount > 0;

        // With interval 2 the input is redrawn on even steps only; odd steps reuse the last input.
        // The Max guards against modulo zero.
        if (particlesActive && (_simFrame % Mathf.Max(cameraRenderInterval, 1)) == 0)
        {
            if (rippleSource != null && !forceCameraRendering)
            {
                // GPU Instancing path.
                RenderInputViaInstancing();
            }
            else
            {
                // Mode Camera.Render() classique (fallback).
                renderCam.Render();
            }
        }
        else if (!particlesActive)
        {
            Graphics.SetRenderTarget(_objectsRT);
            GL.Clear(false, true, Color.black);
            Graphics.SetRenderTarget(null);
        }

        // The order matters: bind previous and current before the Blit, rotate only after.
        // Afterwards temp is the new current, the old current becomes previous, and the old
        // previous is the next write target.
        _simMat.SetTexture(PrevRTId,    _prevRT);
        _simMat.SetTexture(CurrentRTId, _currRT);
        Graphics.Blit(null, _tempRT, _simMat);

        RenderTexture tmp = _prevRT;
        _prevRT = _currRT;
        _currRT = _tempRT;
        _tempRT = tmp;

        // A property block passes the result without instancing the renderer's material.
        _mpb.SetTexture(RippleTexId, _currRT);
        _renderer.SetPropertyBlock(_mpb);
    }

    // Dessine chaque particule via un MeshInstanced — zero camera.Render().
    void RenderInputViaInstancing()
    {
        int count = rippleSource.GetParticles(_particles);
        // Still clears with zero particles so nothing stale remains in the input.
        if (count == 0)
        {
            // Clear et output noir.
            _cmd.Clear();
            _cmd.SetRenderTarget(_objectsRT);
            _cmd.ClearRenderTarget(false, true, Color.black);
            Graphics.ExecuteCommandBuffer(_cmd);
            return;
        }

        _cmd.Clear();
        _cmd.SetRenderTarget(_objectsRT);
        _cmd.ClearRenderTarget(false, true, Color.black);
        // The disabled camera's matrices make instanced quads land where Camera.Render() would put
        // them.
        _cmd.SetViewProjectionMatrices(
            renderCam.worldToCameraMatrix,
            renderCam.projectionMatrix);

        int batch = 0;
        // Every quad takes the camera rotation so it faces the top-down view, scaled uniformly by
        // the particle's current size.
        Quaternion rot = renderCam.transform.rotation;
        for (int i = 0; i < count; i++)
        {
            Vector3 pos = _particles[i].position;
            float sz   = _particles[i].GetCurrentSize(rippleSource);
            _matrices[batch++] = Matrix4x4.TRS(pos, rot, new Vector3(sz, sz, sz));

            // Flushes on a full batch or the last particle. 2500 particles draw as 1023, 1023 and
            // 454.
            if (batch == 1023 || i == count - 1)
            {
                _cmd.DrawMeshInstanced(_quadMesh, 0, _inputMat, 0, _matrices, batch);
                batch = 0;
            }
        }

        Graphics.ExecuteCommandBuffer(_cmd);
    }

    void OnDestroy() { Cleanup(); }

    /// <summary>
    /// In edit mode Destroy is not allowed, hence DestroyImmediate. The ref nulls the caller's
    /// field.
    /// </summary>
    static void SafeRelease(ref RenderTexture rt)
    {
        if (rt == null) return;
        rt.Release();
        if (Application.isPlaying) Destroy(rt);
        else                       DestroyImmediate(rt);
        rt = null;
    }
}
