using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class IconSkill : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [Header("Configuration")]
    [SerializeField] public SkillData skillData;

    Sprite lockedSprite;
    [SerializeField] Color[] buttonColors;


    Button button;
    Image image;

    LineUI lineUI;

    public bool isUnlocked = false;

    void Start()
    {
        button = GetComponent<Button>();
        image = GetComponent<Image>();

        // lockedSprite is the same icon, so locked and unlocked icons differ only in button
        // colours.
        lockedSprite = skillData.icon;

        // On utilise une expression lambda pour appeler ta fonction
        button.onClick.AddListener(() => EnableSkill());
        
        // Restores a purchase recorded in SkillManager, so reopening the tree keeps earlier
        // unlocks.
        if (SkillManager.Instance != null && SkillManager.Instance.isSkillUnlocked(skillData))
        {
            isUnlocked = true;
            ActivateSkill();
        }
        RefreshVisual();


    }


    /// <summary>
    /// Change le visuel de la skill pour correspondre à son état actuel.
    /// </summary>

    public void RefreshVisual()
    {
        if (image == null || skillData == null) return;

        if (isUnlocked)
        {
            image.sprite = skillData.icon; 
        }
        else
        {
            image.sprite = lockedSprite;
        }
    }
    /// <summary>
    /// Tente de valider l'acquisition de la skill en vérifiant le capital de points disponible.
    /// </summary>
    public void EnableSkill()
    {
        // Si la skill est déjà débloquée, on ne refait pas passer la commande
        if (isUnlocked)
            return;

        // The root node, named CenterSkill, can never be bought.
        if (gameObject.name == "CenterSkill")
            return;

        // Validation par le manager global : vérifie le solde de XP
        if (GameManager.Instance.currentXP < skillData.cost)
        {
            return;
        }

        // The XP check above reads GameManager, while the spending itself is done by
        // SkillManager.UsePoints.
        SkillManager.Instance.UsePoints(skillData);
        ActivateSkill();
        RefreshVisual();

    }
    /// <summary>
    /// Applique les modifications visuelles et fonctionnelles permanentes de la compétence
    /// </summary>
    public void ActivateSkill()
    {

        // On allume l'image officielle avec la couleur de déblocage
        isUnlocked = true;
        image.sprite = skillData.icon; 
        ColorBlock colors = button.colors;

        // buttonColors needs at least two entries. Index 1 is the unlocked colour.
        Color unlockedColor = buttonColors[1];
        colors.normalColor = unlockedColor;
        colors.highlightedColor = unlockedColor;
        colors.selectedColor = unlockedColor;
        colors.disabledColor = unlockedColor;

        button.colors = colors;

        // Setting disabledColor too keeps the unlocked colour after the button is made
        // non-interactable.
        button.interactable = false;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Data-type skills never become the selection.
        if(skillData.type != SkillData.Type.Data)
        {
            SkillManager.Instance.selectedSkill = skillData;
            SkillManager.Instance.selectedSkillTranform = GetComponent<RectTransform>();
        }

    }
    public void OnPointerExit(PointerEventData eventData)
    {
        // Clears the selection only if this icon still owns it. Otherwise leaving one icon after
        // entering another would wipe the new selection.
        if (SkillManager.Instance.selectedSkill == skillData)
        {
            SkillManager.Instance.selectedSkill = null;
            SkillManager.Instance.selectedSkillTranform = null;
        }
    }
}
