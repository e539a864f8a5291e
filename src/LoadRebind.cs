/*
 * In Awake, applies binding overrides saved as JSON under the PlayerPrefs key "rebinds" to the
 * input action asset; without that key the defaults stay.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class LoadRebind : MonoBehaviour
{
    public InputActionAsset inputActions;

    void Awake()
    {
        // Si une sauvegarde existe, on la charge
        if (PlayerPrefs.HasKey("rebinds"))
        {
            string rebinds = PlayerPrefs.GetString("rebinds");
            inputActions.LoadBindingOverridesFromJson(rebinds);
        }
    }
}
