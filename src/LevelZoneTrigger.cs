using UnityEngine;

/// <summary>
/// Trigger volume that asks the level HUD to show this zone's name the first time an object tagged
/// Player enters it.
/// </summary>
public class LevelZoneTrigger : MonoBehaviour
{
    [Header("Paramètres de la Zone")]
    [Tooltip("Le nom de la zone qui va s'afficher à l'écran")]
    [SerializeField] private string nomDeLaZone = "NOUVELLE ZONE";

    [Tooltip("Glisse ici ton GameManager / HudManager de la scène")]
    [SerializeField] private LevelStartHUD_HDRP hudManager;

    private bool dejaAffiche = false;

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player") && !dejaAffiche)
        {
            // The flag is set before the HUD check, so even with no hudManager the warning is
            // logged only once for this trigger.
            dejaAffiche = true;

            if (hudManager != null)
            {
                hudManager.ShowLevelStart(nomDeLaZone);
            }
            else
            {
                Debug.LogWarning("Attention: HUD Manager manquant sur le trigger " + gameObject.name);
            }
        }
    }
}
