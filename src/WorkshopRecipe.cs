/*
 * Recipe asset naming a result item and a set of requirements. Crafting succeeds when the workshop
 * reports a held component for every requirement index, and then adds the result to the shared
 * inventory.
 */
using UnityEngine;

[System.Serializable]
public class RecipeRequirement
{
    public ItemData requiredItem;
    public int quantity = 1;
}

[CreateAssetMenu(fileName = "WorkshopRecipe", menuName = "Atelier/WorkshopRecipe")]
public class WorkshopRecipe : ScriptableObject
{
    public string recipeName;
    public Sprite recipeIcon;
    
    public RecipeRequirement[] requirements = new RecipeRequirement[3];
    
    public ItemData resultItem;
    
    public bool CanCraft(WorkshopZone workshop)
    {
        for (int i = 0; i < requirements.Length; i++)
        {
            // Checks only slot presence by index, not which item is held or its quantity, so the
            // workshop needs at least as many slots as there are requirements.
            if (!workshop.HaveComponent(i))
            {
                return false;
            }
        }
        
        return true;
    }
    
    public bool Craft(WorkshopZone workshop)
    {
        if (!CanCraft(workshop))
            return false;
        
        Inventory.Instance.AddItem(resultItem, -1);
        return true;
    }
}
