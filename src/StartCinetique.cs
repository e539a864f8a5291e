using UnityEngine;

/// <summary>
/// Lance la cinématique quand le joueur interagit : active son objet (la timeline joue à
/// l'activation) et lève switchLightColor pour SwitchColorLight. Avec cantReplay, une seule fois.
/// </summary>
public class StartCinetique : MonoBehaviour, Iinteractable
{
    [SerializeField] private GameObject cinematic;
    public bool switchLightColor;
    public bool cantReplay;

    public void Interact(Inventory inventory)
    {
        if (switchLightColor && cantReplay) return;

        // Désactiver puis réactiver relance la cinématique depuis le début
        cinematic.SetActive(false);
        cinematic.SetActive(true);
        switchLightColor = true;
    }
}
