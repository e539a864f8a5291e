using System;
using TMPro;
using UnityEngine;

/// <summary>
/// Skill-tree menu and unlock point. It keeps a single instance, spends GameManager's XP to unlock
/// a SkillData, records it in GameManager's unlocked list, and raises the static OnSkillUnlocked
/// event. Each frame it refreshes the XP label and shows the description box while a skill is
/// selected. Its menu toggle pauses the game and frees the cursor.
/// </summary>
public class SkillManager : MonoBehaviour, IMenu
{
    #region Singleton
    public static SkillManager Instance;
    #endregion

    [SerializeField] private GameObject skillTreeCanva;

    public TMP_Text pointText;
    /// <summary>
    /// Static event, so listeners can subscribe without a SkillManager instance existing.
    /// </summary>
    public static Action<SkillType, float> OnSkillUnlocked;

    #region SkillUI
    public SkillData selectedSkill;
    [HideInInspector] public RectTransform selectedSkillTranform;

    [SerializeField] private GameObject descriptionBox;
    #endregion

   private GameObject player;

    private void Awake()
    {
        if(Instance == null)
        {
            Instance = this;
        }

        else
        {
            // A second SkillManager destroys its own GameObject, leaving the first one as
            // Instance.
            Destroy(this.gameObject);
        }

        if(!player)
        {
            player = FindFirstObjectByType<PlayerController>().gameObject;
        }
    }

    // Start is called before the first frame update
    void Start()
    {
    }

    /// <summary>
    /// Unlock state is membership of the asset in GameManager's list, so it is compared by asset,
    /// not by name.
    /// </summary>
    public bool isSkillUnlocked(SkillData data)
    {
        return GameManager.Instance.unlockedSkillNames.Contains(data);
    }

    private void SaveSkill(SkillData data)
    {
        GameManager.Instance.unlockedSkillNames.Add(data);
    }

    public void UsePoints(SkillData data)
    {
        // Unlocking requires XP at least equal to the cost. Example: 10 XP and cost 4 leaves 6,
        // while cost 12 is refused with no change.
        if(GameManager.Instance.currentXP < data.cost )
        {
             return;
        }

        GameManager.Instance.currentXP -= data.cost;

        pointText.text = GameManager.Instance.currentXP.ToString();

        // The skill is saved before the event fires, so listeners already see it as unlocked.
        SaveSkill(data);

        OnSkillUnlocked?.Invoke(data.type, data.modifierValue);
    }
    

    // Update is called once per frame
    void Update()
    {
        if (selectedSkill)
        {
            descriptionBox.SetActive(true);
        }
        else
        {
            descriptionBox.SetActive(false);
        }

        pointText.text = GameManager.Instance.currentXP.ToString();
    }

    public void ToggleMenu(bool isLocked)
    {
        // Opening the menu (isLocked true) freezes time, shows and frees the cursor and disables
        // player movement, and closing reverses each step.
        Time.timeScale = isLocked ? 0 : 1;
        Cursor.visible = isLocked;
        Cursor.lockState = isLocked ? CursorLockMode.None : CursorLockMode.Locked;
        player.GetComponent<PlayerController>().enabled = !isLocked;
    }

    public void OnEnable()
    {
        // The player is looked up again on each enable, in case the object found in Awake has been
        // replaced.
        player = FindFirstObjectByType<PlayerController>().gameObject;
    }
}
