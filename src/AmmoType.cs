// Compte de munitions qu'un UiAmmo affiche : le chargeur de l'arme tenue ou la reserve de son type.
public enum AmmoType
{
    Magazine,
    Total
}
