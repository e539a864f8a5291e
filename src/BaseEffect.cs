using UnityEngine;

/// <summary>
/// Interface commune pour tous les types d'effets de grenade (explosion, fumée, soin, etc.)
/// Permet un système modulaire où on peut facilement changer le type d'effet sans changer le code
/// </summary>
public abstract class BaseEffect : MonoBehaviour
{
    /// <summary>
    /// Optionnel : appelez Trigger() pour déclencher l'effet manuellement
    /// </summary>
    public abstract void Trigger(Vector3 position);
}
