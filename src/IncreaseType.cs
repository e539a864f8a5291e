// Bonus de degats que les competences ajoutent a l'inventaire d'armes.
public enum IncreaseType
{
    GunDamage,
    MeleeDamage,
    AllDamage
}
