using UnityEngine;

/// <summary>
/// Effet d'une grenade (explosion, fumée, feu...) : Projectile l'appelle sur son propre objet quand il détone.
/// </summary>
public interface IGrenadeEffect
{
    void OnDetonate(Vector3 position);
}
