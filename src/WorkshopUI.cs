/*
 * Workshop panel that greys out the circle and line for each requirement slot the linked zone
 * lacks, and the craft button when the recipe can't be made. Enabling finds the zone among the
 * parents if none is set and hooks the exit button; disabling unhooks it. Escape, the exit button
 * and a successful craft all close the panel through the zone, then hide this object.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using TMPro;

public class WorkshopUI : MonoBehaviour
{
    [SerializeField] private WorkshopZone workshopZone;
    
    [SerializeField] private Transform recipeButtonsContainer;
    [SerializeField] private Button craftButtonPrefab;
    [SerializeField] private Button exitButton;
    
    [SerializeField] private TextMeshProUGUI statusText;
    [SerializeField] private TextMeshProUGUI requiredItemsText;
    
    [SerializeField] private Button[] recipeButtons;
    
    public Image[] requirementCircles;
    
    public Image[] lines;
    
    public Color normalColor = Color.white;
    public Color greyedColor = new Color(0.4f, 0.4f, 0.4f, 1f);
    
    void OnEnable()
    {
        if (workshopZone == null)
        {
            // Looked up only when unset, and again on each enable until one is found.
            workshopZone = GetComponentInParent<WorkshopZone>();
        }
        
        if (exitButton != null)
        {
            // Paired with the removal in OnDisable so repeated enables don't stack listeners.
            exitButton.onClick.AddListener(ExitWorkshop);
        }
        
    }

    void OnDisable()
    {
        if (exitButton != null)
        {
            exitButton.onClick.RemoveListener(ExitWorkshop);
        }
    }

    void Update()
    {
        if (Keyboard.current.escapeKey.wasPressedThisFrame)
        {
            if (workshopZone != null)
            {
                workshopZone.ExitWorkshopUI();
            }
            gameObject.SetActive(false);
        }
    }
    
    public void DisplayRequiredItems()
    {
        for (int i = 0; i < requirementCircles.Length; i++)
        {
            bool hasComponent = workshopZone.HaveComponent(i);
            
            Image circle = requirementCircles[i];
            // lines is indexed by the circle count, so it needs at least as many entries as
            // requirementCircles.
            Image line = lines[i];

            // HaveComponent has already run for this index even when a null entry skips the
            // recoloring.
            if (line == null || circle == null) continue;
            
            circle.color = hasComponent ? normalColor : greyedColor;
            line.color = hasComponent ? normalColor : greyedColor;
        }
        
        // craftButtonPrefab is the button whose image gets tinted here.
        craftButtonPrefab.GetComponent<Image>().color = workshopZone.CanCraftRecipe() ? normalColor : greyedColor;
    }
    
    public void OnCraftClicked()
    {
        if (workshopZone.CanCraftRecipe())
        {
            workshopZone.CraftRecipe();
            
            // Refreshes the tints before the panel closes; when the craft ran, the zone's slots
            // are cleared and every requirement shows grey.
            DisplayRequiredItems();

            ExitWorkshop();
            // Sets the game-wide flag that WorkshopZone.Start checks to hide its parent on later
            // loads.
            GameManager.Instance.hasSuit = true;
        }
    }
    
    void ExitWorkshop()
    {
        if (workshopZone != null)
            workshopZone.ExitWorkshopUI();
        
        gameObject.SetActive(false);
    }
}
