using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Rebuilds the rebinding rows for the "Player" map each time the object is enabled.
/// </summary>
public class ControlsListGenerator : MonoBehaviour
{
    public InputActionAsset inputActions;

    public GameObject actionEntryPrefab;

    public Transform contentParent;

    public GameObject rebindPopup;

    void OnEnable()
    {
        RefreshList();
    }

    void RefreshList()
    {
        // Destroy is deferred to the end of the frame, so the old rows still exist while the new
        // ones are built.
        foreach (Transform child in contentParent)
            Destroy(child.gameObject);

        // Passing true makes FindActionMap throw if the asset has no "Player" map.
        var map = inputActions.FindActionMap("Player", true);

        // Indices are taken before filtering, so each index stays a valid position in
        // action.bindings for rebinding. Composite headers are dropped, but their parts stay
        // because the part paths contain the device name.
        foreach (var action in map.actions)
        {
            // On regroupe les bindings PAR CATÉGORIE (Keyboard vs Gamepad)
            var kbBindings = action.bindings
                .Select((b, i) => new { b, i })
                .Where(x => !x.b.isComposite && (x.b.path.Contains("Keyboard") || x.b.path.Contains("Mouse")))
                .ToList();

            var gpBindings = action.bindings
                .Select((b, i) => new { b, i })
                .Where(x => !x.b.isComposite && x.b.path.Contains("Gamepad"))
                .ToList();

            // Cas particulier : Action 100% Gamepad (ex: LookL)
            if (kbBindings.Count == 0 && gpBindings.Count > 0)
            {
                // Each gamepad binding gets its own row, with the keyboard button hidden. An
                // action with neither kind of binding gets no row.
                foreach (var gp in gpBindings)
                {
                    CreateEntry(action, null, gp.i); // null = clavier invisible
                }
                continue;
            }

            // Cas général (Movement, Interact, etc.) : Un pavé par Clavier trouvé
            foreach (var kb in kbBindings)
            {
                // On associe le clavier avec le premier Gamepad dispo (pour la synchro visuelle)
                int? gpIndex = (gpBindings.Count > 0) ? gpBindings[0].i : null;
                // Several keyboard rows can share one gamepad binding, and any gamepad bindings
                // after the first get no row.
                CreateEntry(action, kb.i, gpIndex);
            }
        }
    }

    /// <summary>
    /// A null index hides that device's button. The prefab must have ActionNameText,
    /// KeyboardButton, KeyboardButton/Text, GamepadButton and GamepadButton/Text children, and
    /// rebindPopup must have Background/CurrentBindingText.
    /// </summary>
    void CreateEntry(InputAction action, int? keyboardIndex, int? gamepadIndex)
    {
        GameObject entry = Instantiate(actionEntryPrefab, contentParent);

        string displayName = action.name;

        // Petit raffinement : Ajout du sous-nom pour les composites (Right, Down, etc.)
        if (keyboardIndex.HasValue)
        {
            var b = action.bindings[keyboardIndex.Value];
            // For example, a composite part named "Right" gives "Movement (Right)".
            if (b.isPartOfComposite) displayName += $" ({b.name})";
        }
        else if (gamepadIndex.HasValue)
        {
            var b = action.bindings[gamepadIndex.Value];
            if (b.isPartOfComposite) displayName += $" ({b.name})";
        }

        entry.transform.Find("ActionNameText").GetComponent<TMP_Text>().text = displayName;

        // --- GESTION KEYBOARD BUTTON ---
        var kbButton = entry.transform.Find("KeyboardButton").gameObject;
        if (keyboardIndex.HasValue)
        {
            var rebindUI = kbButton.GetComponent<RebindUI>();
            rebindUI.actionReference = InputActionReference.Create(action);
            rebindUI.bindingIndex = keyboardIndex.Value; // Index spécifique AU CLAVIER
            rebindUI.rebindPopup = rebindPopup;

            rebindUI.displayText = entry.transform.Find("KeyboardButton/Text").GetComponent<TMP_Text>();

            // Only the keyboard label is filled from the current binding here, after passing
            // through the key-name translation.
            string rawName = action.GetBindingDisplayString(keyboardIndex.Value);
            rebindUI.displayText.text = KeyNameLocalizer.Localize(rawName);
            rebindUI.currentBindingText = rebindPopup.transform.Find("Background/CurrentBindingText").GetComponent<TMP_Text>();
        }
        else
        {
            kbButton.SetActive(false); // Cache le bouton s'il n'y a pas de clavier
        }

        // --- GESTION GAMEPAD BUTTON ---
        var gpButton = entry.transform.Find("GamepadButton").gameObject;
        if (gamepadIndex.HasValue)
        {
            var rebindUI = gpButton.GetComponent<RebindUI>();
            rebindUI.actionReference = InputActionReference.Create(action);
            rebindUI.bindingIndex = gamepadIndex.Value; // Index spécifique AU GAMEPAD
            rebindUI.rebindPopup = rebindPopup;

            rebindUI.displayText = entry.transform.Find("GamepadButton/Text").GetComponent<TMP_Text>();
            rebindUI.currentBindingText = rebindPopup.transform.Find("Background/CurrentBindingText").GetComponent<TMP_Text>();
        }
        else
        {
            gpButton.SetActive(false);
        }
    }
    /// <summary>
    /// The in-memory overrides and the saved copy are both cleared before the rows are rebuilt, so
    /// the labels show the default bindings.
    /// </summary>
    public void ResetAllBindings()
    {
        // 1. On supprime tous les overrides en mémoire
        inputActions.RemoveAllBindingOverrides();

        // 2. On efface la sauvegarde du disque
        PlayerPrefs.DeleteKey("rebinds");

        // 3. On rafraichit l'UI
        RefreshList();
    }
}
