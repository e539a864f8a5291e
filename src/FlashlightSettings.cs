using UnityEngine;

/// <summary>
/// Shared battery tuning asset. The reserve values shape the blinking that follows once the battery
/// reaches zero.
/// </summary>
[CreateAssetMenu(fileName = "NewFlashlightSettings", menuName = "Flashlight/Settings")]
public class FlashlightSettings : ScriptableObject
{
    [Header("Battery Stats")]
    public float maxBattery = 100f;
    public float drainSpeed = 10f;
    public float gainSpeed = 10f;

    [Header("Réserve (Batterie vide)")]
    [Tooltip("Temps en secondes avant extinction totale une fois la batterie à 0")]
    public float reserveDuration = 3f; // Temps de clignotement pur
    public float maxFlashDelay = 0.2f; // Clignotement lent au début
    public float minFlashDelay = 0.05f; // Clignotement très rapide avant de mourir
}
