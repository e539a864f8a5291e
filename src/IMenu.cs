/// <summary>
/// Un menu que la montre ou le zoom ouvre et ferme : true le verrouille (temps arrete, curseur libre), false le referme.
/// </summary>
public interface IMenu
{
    void ToggleMenu(bool isLocked);
}
