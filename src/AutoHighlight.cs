/*
 * Gives this renderer its own copy of the highlight material, carries over the base color, normal
 * and mask textures from its shared material, and feeds the shader unscaled time every frame. Glow
 * strength is set only through SetGlowingStrenght. It starts at 0 unless highlight is already true
 * at Start.
 */
using UnityEngine;

public class AutoHighlight : MonoBehaviour
{
    public Material highlightMaterial; // Assigné dans l'inspecteur
    private Renderer ren;
    private Material instanceMaterial;
    public bool highlight=false;

    void Start()
    {
        ren = GetComponent<Renderer>();
        // Without a renderer or highlight material, instanceMaterial stays null, so Update and
        // SetGlowingStrenght do nothing.
        if (ren == null || highlightMaterial == null)
        {
            return;
        }
        // Créer une instance du matériau pour éviter les conflits
        instanceMaterial = new Material(highlightMaterial);

        // Transférer les textures du matériau original vers l'instance
        if (ren.sharedMaterial != null)
        {
            // The textures are read from sharedMaterial before ren.material is replaced below, so
            // they still come from the object's own material.
            instanceMaterial.SetTexture("_BaseColorMap", ren.sharedMaterial.GetTexture("_BaseColorMap"));
            instanceMaterial.SetTexture("_NormalMap", ren.sharedMaterial.GetTexture("_NormalMap"));
            instanceMaterial.SetTexture("_MaskMap", ren.sharedMaterial.GetTexture("_MaskMap"));

        }
        ren.material = instanceMaterial;
        if(!highlight)SetGlowingStrenght(0);
    }

    void Update()
    {
        if (instanceMaterial != null)
        {
            // Time.unscaledTime ignores Time.timeScale, so the shader's time value keeps moving
            // even while the game is paused at timeScale 0.
            instanceMaterial.SetFloat(UnscaledTimeID, Time.unscaledTime);
        }
    }

    /// <summary>
    /// The property IDs are computed once and shared by every instance, which saves a string lookup
    /// on each SetFloat.
    /// </summary>
    static readonly int UnscaledTimeID = Shader.PropertyToID("_UnscaledTime");
    static readonly int GlowStrengthID = Shader.PropertyToID("_GlowStrenght");

    public void SetGlowingStrenght(float intensity)
    {
        if (instanceMaterial != null)
        {
            instanceMaterial.SetFloat(GlowStrengthID, intensity);
        }
    }
  
}
