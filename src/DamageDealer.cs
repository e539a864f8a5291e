using UnityEngine;

/// <summary>
/// Attaché à un objet piège (couteau, etc.) pour infliger des dégâts au joueur
/// lors d'une collision physique avec le personnage "Player".
/// </summary>
public class DamageDealer : MonoBehaviour
{
    /// <summary>
    /// Defaults to 10. This component only stores the value and applies nothing itself.
    /// </summary>
    [Tooltip("Nombre de dégâts infligés au joueur")]
    public int damageAmount = 10;
}
