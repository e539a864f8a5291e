/// <summary>
/// Ce qu'un effet de grenade peut blesser : ExplosionEffect et MolotovEffect le cherchent sur les colliders touchés.
/// </summary>
public interface IDamageable
{
    void TakeDamage(float amount);
}
