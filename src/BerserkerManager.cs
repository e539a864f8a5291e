using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

public class BerserkerManager : MonoBehaviour
{
    public static BerserkerManager Instance;


    [Header("État")]
    public bool isBerserkerActive = true;

    [Header("Paramètres de Vitesse")]
    public float maxSpeedBonus = 4.0f; // Gain de vitesse à 1% de vie

    [Header("Paramètres de Dégâts")]
    public float maxDamageMultiplier = 2.5f; // x2.5 dégâts à 1% de vie

    [Header("Visuels Berserker")]
    [Tooltip("Le volume global (le même que dans PlayerHealth)")]
    public Volume globalVolume; 

    [Tooltip("Couleur maximale du mode Berserker")]
    public Color berserkerColor = Color.red;

    private PlayerHealth health;
    private PlayerController controller;
    private float speedBonus; // bonus déjà ajouté à moveSpeed
    private ColorAdjustments colorAdjustments;
    void Awake()
    {
        Instance = this;
        health = GetComponent<PlayerHealth>();
        controller = GetComponent<PlayerController>();

        // An object with this name overrides the volume assigned in the inspector.
        var global = GameObject.Find("Sky and Fog Volume");
        if(global != null)
        {
            globalVolume = global.GetComponent<Volume>();
        }
        if (globalVolume != null && globalVolume.profile != null)
        {
            // Without a ColorAdjustments override in the profile, only the speed effect applies.
            if (globalVolume.profile.TryGet(out ColorAdjustments ca))
            {
                colorAdjustments = ca;
            }
        }
    }

    /// <summary>
    /// Adds to move speed only the bonus for the missing health, so the skills' gains stay; ResetVisuals
    /// takes it back.
    /// </summary>
    void Update()
    {
        if (!isBerserkerActive || health == null || health.IsDead)
        {
            ResetVisuals();
            return;
        }

        // --- CALCUL DE L'INTENSITÉ (0 à 1) ---
        float berserkerFactor = 1f - (health.currentHealth / health.maxHealth);

        // --- 1. EFFET VITESSE ---
        if (controller != null)
        {
            // With maxSpeedBonus 4 and a factor of 0.75, speed becomes base + 3.
            controller.moveSpeed += maxSpeedBonus * berserkerFactor - speedBonus;
            speedBonus = maxSpeedBonus * berserkerFactor;
        }

        // --- 2. EFFET VISUEL (ROUGE & FLASH) ---
        if (colorAdjustments != null)
        {
            // Filtre : passe de Blanc à Rouge
            colorAdjustments.colorFilter.Override(Color.Lerp(Color.white, berserkerColor, berserkerFactor));

            // Flash : exposition qui augmente à mesure que la vie baisse
            colorAdjustments.postExposure.Override(berserkerFactor * 0.5f);
        }
    }

    /// <summary>
    /// Multiplicateur de dégâts calculé à partir de la vie réelle
    /// </summary>
    public float GetCurrentDamageMultiplier()
    {
        if (!isBerserkerActive || !enabled || health == null) return 1f;

        // On inverse : plus la vie est basse, plus l'agression est forte
        float berserkerFactor = 1f - (health.currentHealth / health.maxHealth);

        // Scales from 1 up to maxDamageMultiplier. With 2.5 and a factor of 0.75, the result is 1
        // + 1.5 × 0.75 = 2.125.
        return 1f + (maxDamageMultiplier - 1f) * berserkerFactor;
    }

    void ResetVisuals()
    {
        if (controller != null) controller.moveSpeed -= speedBonus;
        speedBonus = 0f;
        if (colorAdjustments != null)
        {
            colorAdjustments.colorFilter.Override(Color.white);
            colorAdjustments.postExposure.Override(0f);
        }
    }
}
