/*
 * Pulses the HDR emission colour of this object's renderer while the component is enabled, and
 * restores the material's original emission when it is disabled. The colour is set through a
 * property block, so other renderers sharing the material are not affected.
 */
using UnityEngine;

public class SimpleOutline : MonoBehaviour
{
    [ColorUsage(true, true)]
    [SerializeField] private Color m_HighlightColor = new Color(1.5f, 1.5f, 1.5f);
    [SerializeField] private float m_PulseSpeed = 2f;

    private Renderer m_Renderer;
    private MaterialPropertyBlock m_PropBlock;
    /// <summary>
    /// Stays at zero when the material has no _EmissiveColor property.
    /// </summary>
    private Color m_DefaultEmissive;

    private bool m_IsActive;

    private void Awake()
    {
        m_Renderer = GetComponent<Renderer>();
        m_PropBlock = new MaterialPropertyBlock();

        // récupère la couleur d'origine
        if (m_Renderer.sharedMaterial.HasProperty("_EmissiveColor"))
        {
            m_DefaultEmissive = m_Renderer.sharedMaterial.GetColor("_EmissiveColor");
        }
    }

    private void Update()
    {
        if (!m_IsActive)
            return;

        // t swings between 0.3 and 0.7, so the default colour peaks at about 1.05 per channel.
        float t = 0.5f + Mathf.Sin(Time.time * m_PulseSpeed) * 0.2f;

        ApplyEmission(m_HighlightColor * t);
    }

    private void OnEnable()
    {
        m_IsActive = true;
    }

    private void OnDisable()
    {
        m_IsActive = false;
        ApplyEmission(m_DefaultEmissive); // reset
    }

    private void ApplyEmission(Color color)
    {
        if (m_Renderer == null)
            return;

        m_Renderer.GetPropertyBlock(m_PropBlock);

        m_PropBlock.SetColor("_EmissiveColor", color);

        m_Renderer.SetPropertyBlock(m_PropBlock);
    }
}
