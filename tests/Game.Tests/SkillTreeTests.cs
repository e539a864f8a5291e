/*
 * Checks the skill tree from hover to purchase. IconSkill buttons spend GameManager XP through
 * SkillManager, record the skill, apply its modifier to the player and show locked or unlocked
 * colours. Player builds the player with the parts skills act on, then the tree with its manager,
 * points text and description box. Icon must be called after Player, because it finds the tree by
 * name. A second Player call acts as a new scene, where GameManager and its recorded skills
 * persist and are reapplied.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// Issue: player state; the skill tree: opening it, hovering and buying skills, and skills kept in a new scene.
public class SkillTreeTests
{
    /// <summary>
    /// Each icon gets these as its locked and unlocked button colours, so the normal colour shows
    /// which state the icon is in.
    /// </summary>
    static readonly Color Locked = Color.grey, Unlocked = Color.cyan;

    [Fact]
    public void BuyingASkillPaysItsCostSavesItAndAppliesIt()
    {
        World.Reset();
        PlayerController player = Player();
        float speed = player.moveSpeed;
        SkillData sprint = Skill("Sprint", SkillData.Type.MoveSpeed, 2f, cost: 3);
        IconSkill icon = Icon(sprint);
        // 5 XP against a cost of 3 leaves 2 after the purchase.
        GameManager.Instance.currentXP = 5;
        StandIn.Step();

        // Opening the tree through IMenu pauses the game: time stops, the cursor shows and the
        // player is disabled.
        SkillManager.Instance.GetComponent<IMenu>().ToggleMenu(true);
        Assert.Equal(0f, Time.timeScale);
        Assert.True(Cursor.visible);
        Assert.False(player.enabled);

        icon.OnPointerEnter(new PointerEventData(EventSystem.current));
        // After 0.05 s of hover, the description box shows the skill's name, description and cost.
        StandIn.Run(0.05f);
        DescriptionBox box = Object.FindFirstObjectByType<DescriptionBox>();
        Assert.Equal("Sprint", World.Get<TMP_Text>(box, "title").text);
        Assert.Equal("Runs faster", World.Get<TMP_Text>(box, "description").text);
        Assert.Equal("3", World.Get<TMP_Text>(box, "cost").text);

        // One click spends the cost, updates the points text, records the skill, adds its 2 to
        // moveSpeed, and locks the button in its unlocked colour.
        icon.GetComponent<Button>().onClick.Invoke();
        StandIn.Step();
        Assert.Equal(2, GameManager.Instance.currentXP);
        Assert.Equal("2", SkillManager.Instance.pointText.text);
        Assert.Contains(sprint, GameManager.Instance.unlockedSkillNames);
        Assert.Equal(speed + 2f, player.moveSpeed);
        Assert.True(icon.isUnlocked);
        Assert.Equal(Unlocked, icon.GetComponent<Button>().colors.normalColor);
        Assert.False(icon.GetComponent<Button>().interactable);

        icon.OnPointerExit(new PointerEventData(EventSystem.current));
        StandIn.Step();
        Assert.False(box.gameObject.activeSelf);
        // Closing the menu undoes the pause and relocks the cursor.
        SkillManager.Instance.GetComponent<IMenu>().ToggleMenu(false);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.True(player.enabled);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void SkillsAreBoughtOnlyWithEnoughXPOnceAndNeverAtTheCentre()
    {
        World.Reset();
        Player();
        IconSkill dear = Icon(Skill("Jump", SkillData.Type.Jump, 1f, cost: 4));
        IconSkill cheap = Icon(Skill("Slide", SkillData.Type.SlideDuration, 1f, cost: 1));
        IconSkill centre = Icon(Skill("Centre", SkillData.Type.Default, 0f, cost: 0));
        // The CenterSkill name marks the tree's centre icon, which must never be bought, even at
        // zero cost.
        centre.gameObject.name = "CenterSkill";
        GameManager.Instance.currentXP = 3;
        StandIn.Step();

        // With 3 XP the cost-4 skill and the centre are refused, and the cost-1 skill is bought.
        // Calling EnableSkill on it again must not charge or record it twice, leaving 2 XP and one
        // unlocked entry.
        dear.GetComponent<Button>().onClick.Invoke();
        centre.GetComponent<Button>().onClick.Invoke();
        cheap.GetComponent<Button>().onClick.Invoke();
        cheap.EnableSkill();
        Assert.Equal(2, GameManager.Instance.currentXP);
        Assert.Equal(new[] { cheap.skillData }, GameManager.Instance.unlockedSkillNames);
        Assert.False(dear.isUnlocked);
        Assert.False(centre.isUnlocked);
        Assert.Equal(Locked, dear.GetComponent<Button>().colors.normalColor);
    }

    [Fact]
    public void TheSkillManagerSpendsNoXPOnASkillItCannotAfford()
    {
        World.Reset();
        Player();
        SkillData dear = Skill("Jump", SkillData.Type.Jump, 1f, cost: 4);
        GameManager.Instance.currentXP = 3;
        StandIn.Step();

        // Calling UsePoints directly with too little XP must leave both the XP and the unlocked
        // list untouched.
        SkillManager.Instance.UsePoints(dear);
        Assert.Equal(3, GameManager.Instance.currentXP);
        Assert.DoesNotContain(dear, GameManager.Instance.unlockedSkillNames);
    }

    [Fact]
    public void EachSkillTypeImprovesOrEnablesItsPart()
    {
        World.Reset();
        PlayerController player = Player();
        GameObject body = player.gameObject;
        var eagle = body.GetComponent<EagleVisionActivator>();
        var berserker = body.GetComponent<BerserkerManager>();
        var wallRun = body.GetComponent<WallRun>();
        var aim = body.GetComponent<TargetingSystem>();
        // WallRun and TargetingSystem are switched off first, so their skills can be seen
        // switching them on.
        wallRun.enabled = aim.enabled = false;
        float jump = player.jumpForce, slide = player.slideSetting.slideDuration;
        float breath = body.GetComponent<SwimmingController>().maxBreath;
        var types = new[] { SkillData.Type.Jump, SkillData.Type.SlideDuration, SkillData.Type.Swim, SkillData.Type.Gun, SkillData.Type.Melee,
            SkillData.Type.EagleVision, SkillData.Type.Wallrun, SkillData.Type.AimAssist, SkillData.Type.Berserk };
        // Nine skills costing 1 each, with a modifier of 0.5, against 9 XP: each is affordable in
        // turn, and the XP ends at 0. The numeric skills each add 0.5, and the gun and melee
        // damage factors become 1 + 0.5 = 1.5.
        IconSkill[] icons = types.Select(t => Icon(Skill(t.ToString(), t, 0.5f, cost: 1))).ToArray();
        GameManager.Instance.currentXP = types.Length;
        StandIn.Step();

        foreach (IconSkill icon in icons) icon.GetComponent<Button>().onClick.Invoke();
        Assert.Equal(jump + 0.5f, player.jumpForce);
        Assert.Equal(slide + 0.5f, player.slideSetting.slideDuration);
        Assert.Equal(breath + 0.5f, body.GetComponent<SwimmingController>().maxBreath);
        Assert.Equal(1.5f, WeaponInventory.Instance.GetIncreasedDamage(IncreaseType.GunDamage));
        Assert.Equal(1.5f, WeaponInventory.Instance.GetIncreasedDamage(IncreaseType.MeleeDamage));
        Assert.True(eagle.enabled && wallRun.enabled && aim.enabled && berserker.enabled);
        Assert.Equal(0, GameManager.Instance.currentXP);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void UnlockedSkillsAreAppliedAgainInANewScene()
    {
        World.Reset();
        PlayerController player = Player();
        float speed = player.moveSpeed;
        SkillData sprint = Skill("Sprint", SkillData.Type.MoveSpeed, 2f, cost: 1);
        GameManager.Instance.currentXP = 1;
        Icon(sprint);
        StandIn.Step();
        // EnableSkill buys the skill as a click would, recording it in GameManager.
        Object.FindFirstObjectByType<IconSkill>().EnableSkill();

        WeaponInventory.Instance = null; // the next scene's player without the weapons carried over (not this test's part)
        // Player is called again to rebuild the player and tree as a new scene would. GameManager
        // must stay single, and the recorded skill must be reapplied to the new player and shown
        // as unlocked on its icon.
        player = Player();
        IconSkill icon = Icon(sprint);
        StandIn.Step();
        Assert.Single(Object.FindObjectsByType<GameManager>(FindObjectsSortMode.None));
        Assert.Equal(speed + 2f, player.moveSpeed);
        Assert.True(icon.isUnlocked);
        Assert.False(icon.GetComponent<Button>().interactable);
        Assert.Empty(StandIn.Exceptions);
    }

    // Before the Berserk skill the berserker adds nothing to the damage; once it is bought, the low-health bonus applies.
    [Fact]
    public void BerserkerDamageBonusWaitsForItsSkill()
    {
        World.Reset();
        PlayerController player = Player();
        // At 40 health the missing fraction is 0.6. Before Berserk is bought the multiplier stays
        // 1; after it is bought it is 1 + 1.5 × 0.6 = 1.9.
        player.GetComponent<PlayerHealth>().currentHealth = 40f;
        IconSkill berserk = Icon(Skill("Berserk", SkillData.Type.Berserk, 0f, cost: 1));
        GameManager.Instance.currentXP = 1;
        StandIn.Step();
        Assert.Equal(1f, BerserkerManager.Instance.GetCurrentDamageMultiplier());

        berserk.GetComponent<Button>().onClick.Invoke();
        StandIn.Step();
        Assert.Equal(1f + 1.5f * 0.6f, BerserkerManager.Instance.GetCurrentDamageMultiplier(), 3);
    }

    // MoveSpeed and Berserk bought, then replayed in a new scene: the berserker's bonus adds to the skill-raised speed.
    [Fact]
    public void BerserkerSpeedAddsToTheMoveSpeedSkillAfterASceneLoad()
    {
        World.Reset();
        PlayerController player = Player();
        float speed = player.moveSpeed;
        IconSkill[] icons = { Icon(Skill("Sprint", SkillData.Type.MoveSpeed, 1.5f, cost: 1)), Icon(Skill("Berserk", SkillData.Type.Berserk, 0f, cost: 1)) };
        GameManager.Instance.currentXP = 2;
        StandIn.Step();
        foreach (IconSkill icon in icons) icon.GetComponent<Button>().onClick.Invoke();

        WeaponInventory.Instance = null; // the next scene's player without the weapons carried over (not this test's part)
        // In the rebuilt scene MoveSpeed is reapplied first (+1.5). At 40 health the berserker
        // adds 4 × 0.6 = 2.4 on top, and at death only the skill's 1.5 remains.
        player = Player();
        PlayerHealth health = player.GetComponent<PlayerHealth>();
        Assert.Equal(speed + 1.5f, player.moveSpeed, 3);
        health.currentHealth = 40f;
        StandIn.Step();
        Assert.Equal(speed + 1.5f + 4f * 0.6f, player.moveSpeed, 3);
        health.currentHealth = 0f;
        StandIn.Step();
        Assert.Equal(speed + 1.5f, player.moveSpeed, 3);
    }

    [Fact]
    public void HoverSelectsOnlyRealSkillsAndLeavingClearsOnlyItsOwn()
    {
        World.Reset();
        Player();
        IconSkill first = Icon(Skill("Jump", SkillData.Type.Jump, 1f, cost: 1));
        IconSkill second = Icon(Skill("Slide", SkillData.Type.SlideDuration, 1f, cost: 1));
        IconSkill data = Icon(Skill("Data", SkillData.Type.Data, 0f, cost: 0));
        StandIn.Step();

        // Entering second after first moves the selection to second. First's exit must not clear
        // it, and the Data icon must not take it; only second's own exit clears both fields.
        first.OnPointerEnter(null);
        second.OnPointerEnter(null);
        first.OnPointerExit(null);
        data.OnPointerEnter(null);
        Assert.Same(second.skillData, SkillManager.Instance.selectedSkill);
        second.OnPointerExit(null);
        Assert.Null(SkillManager.Instance.selectedSkill);
        Assert.Null(SkillManager.Instance.selectedSkillTranform);
    }

    static SkillData Skill(string name, SkillData.Type type, float value, int cost)
    {
        SkillData skill = ScriptableObject.CreateInstance<SkillData>();
        skill.name = name;
        skill.type = type;
        skill.modifierValue = value;
        skill.cost = cost;
        // Only Sprint gets a distinct description, which the hover check reads; the others reuse
        // their name.
        skill.description = name == "Sprint" ? "Runs faster" : name;
        return skill;
    }

    /// <summary>A skill icon of the tree: a button with its image, locked and unlocked colours.</summary>
    static IconSkill Icon(SkillData skill)
    {
        // GameObject.Find only finds active objects, so the Skill Tree must already be active. The
        // icon stays inactive while IconSkill gets its data and colours, so these are set before
        // its Awake and OnEnable.
        var tree = GameObject.Find("Skill Tree").transform;
        var go = Program.Child(skill.name, tree).gameObject;
        go.SetActive(false);
        go.AddComponent<Image>();
        go.AddComponent<Button>();
        IconSkill icon = go.AddComponent<IconSkill>();
        icon.skillData = skill;
        World.Set(icon, "buttonColors", new[] { Locked, Unlocked });
        go.GetComponent<Button>().colors = new ColorBlock { normalColor = Locked };
        go.SetActive(true);
        return icon;
    }

    /// <summary>The core player with the parts skills act on (eagle vision, berserker and swimming off as in the
    /// scene) and PlayerSkills, then the skill tree: its manager, points text and description box.</summary>
    static PlayerController Player()
    {
        PlayerController player = World.Player(out _);
        GameObject body = player.gameObject;
        // The body is inactive while components are added, so EagleVisionActivator gets its volume
        // before its own setup runs. Eagle vision and berserker stay disabled until their skills
        // enable them.
        body.SetActive(false);
        World.Set(body.AddComponent<EagleVisionActivator>(), "eagleVisionVolume", body.AddComponent<UnityEngine.Rendering.Volume>());
        body.GetComponent<EagleVisionActivator>().enabled = false;
        body.AddComponent<BerserkerManager>().enabled = false;
        body.AddComponent<SwimmingController>().enabled = false;
        body.AddComponent<PlayerSkills>();
        body.SetActive(true);

        var canvas = new GameObject("Canvas").AddComponent<Canvas>();
        var tree = Program.Child("Skill Tree", canvas.transform).gameObject;
        // The tree is likewise inactive while the manager's private fields and the description
        // texts are wired, then it is activated and given one step.
        tree.SetActive(false);
        var manager = tree.AddComponent<SkillManager>();
        World.Set(manager, "skillTreeCanva", tree);
        manager.pointText = Program.Child("Points", tree.transform).gameObject.AddComponent<TextMeshProUGUI>();
        var box = Program.Child("Description", tree.transform).gameObject;
        box.AddComponent<Image>();
        DescriptionBox description = box.AddComponent<DescriptionBox>();
        foreach (string text in new[] { "title", "description", "cost" })
            World.Set(description, text, Program.Child(text, box.transform).gameObject.AddComponent<TextMeshProUGUI>());
        World.Set(manager, "descriptionBox", box);
        tree.SetActive(true);
        StandIn.Step();
        return player;
    }
}
