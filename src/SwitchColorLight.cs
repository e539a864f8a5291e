using UnityEngine;

/// <summary>
/// Turns lightToSwitch green once, 0.5 s after StartCinetique on the same object sets
/// switchLightColor.
/// </summary>
public class SwitchColorLight : MonoBehaviour
{
 private StartCinetique startCinetique;
    private bool hasSwitched = false; // Pour ne faire le changement qu'une seule fois
    public Light lightToSwitch; // La lumière à changer
    private float delayBeforeSwitch = 0.5f; // Délai en secondes avant le changement

    void Start()
    {
        startCinetique = GetComponent<StartCinetique>();
    }

    void Update() 
    {
        if (!hasSwitched && startCinetique != null && startCinetique.switchLightColor)
        {
            if (delayBeforeSwitch > 0) 
            {
                // The countdown runs only while the flag is set, and hasSwitched keeps it from
                // running again.
                delayBeforeSwitch -= Time.deltaTime;
                return;
            }
            
            lightToSwitch.color = Color.green; // Change la couleur en vert
            hasSwitched = true;
        }
    }
}
