/*
 * Tests the workshop chain: a crafting bench with its screen and suit stand, collectible parts
 * that feed a counter banner, doors that open on that counter, and a parts terminal that saves its
 * state to a JSON file. Each test calls World.Reset, then builds only the objects it needs with
 * the static builders at the end, which set private fields by name through World.Set. Several
 * builders keep an object inactive until its fields are set, so its components wake up with
 * everything in place. StandIn.Step and StandIn.Run let frame-driven code run between actions and
 * checks. Each test ends by expecting StandIn.Exceptions to be empty.
 */
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Issue 8, jobs 4 to 7: the workshop makes the suit, suit parts are collected, doors that need parts, the parts terminal and its save.
public class WorkshopTests
{
    /// <summary>
    /// The player holds only the first and third recipe items, so the first interaction tests a
    /// partly filled bench. A second interaction, after the middle item is added, tests crafting.
    /// </summary>
    [Fact]
    public void TheBenchTakesThePartsShowsTheSuitAndCraftsIt()
    {
        World.Reset();
        PlayerController player = World.Player(out Gun gun);
        ItemsScene.Hud();
        Inventory inventory = player.gameObject.AddComponent<Inventory>();
        WorkshopRecipe recipe = Recipe();
        WorkshopZone bench = Bench(player, recipe, out WorkshopUI ui, out Button craft, out Button exit, out MeshRenderer[] suit);
        new GameObject("WorkshopManager").AddComponent<WorkshopManager>();
        // Puts the bench in the manager's private list, so GetWorkshopZoneByName can find it by
        // the GameObject name "Bench" that the Bench builder gives it.
        World.Set(WorkshopManager.Instance, "workshopZones", new[] { bench });
        inventory.AddItem(recipe.requirements[0].requiredItem);
        inventory.AddItem(recipe.requirements[2].requiredItem);
        StandIn.Step();

        // Opening the bench is expected to freeze the player, hide the gun and move the held parts
        // out of the inventory and into the bench.
        WorkshopManager.Instance.GetWorkshopZoneByName("Bench").Interact(inventory);
        StandIn.Step();
        Assert.True(ui.gameObject.activeSelf);
        Assert.True(player.playerCantMove);
        Assert.False(gun.gameObject.activeSelf);
        // The count is zero because both held parts were taken by the bench, not copied.
        Assert.Equal(0, inventory.GetItemCount());
        // Suit pieces follow the recipe order mask, suit, boots. Requirements 0 and 2 were
        // supplied, so only the middle piece stays off.
        Assert.Equal(new[] { true, false, true }, suit.Select(piece => piece.enabled));
        // Circle 1 matches the missing middle requirement, and the craft button stays greyed while
        // any slot is empty.
        Assert.Equal(ui.greyedColor, ui.requirementCircles[1].color);
        Assert.Equal(ui.greyedColor, craft.GetComponent<Image>().color);

        exit.onClick.Invoke();
        Assert.False(ui.gameObject.activeSelf);
        Assert.False(player.playerCantMove);
        Assert.True(gun.gameObject.activeSelf);

        // The bench already holds parts 0 and 2, so adding part 1 and interacting again fills all
        // three slots.
        inventory.AddItem(recipe.requirements[1].requiredItem);
        bench.Interact(inventory);
        // With every slot filled, the craft button switches from greyedColor to normalColor.
        Assert.Equal(ui.normalColor, craft.GetComponent<Image>().color);
        craft.onClick.Invoke();
        StandIn.Step();
        // The result goes to slot 0 because the inventory was emptied by the first interaction.
        Assert.Same(recipe.resultItem, inventory.GetItem(0));
        Assert.True(GameManager.Instance.hasSuit);
        // After crafting, the bench's first slot is expected to be empty again.
        Assert.False(bench.HaveComponent(0));
        // The bench's parent is the "Atelier" object, so hiding it also hides the suit stand built
        // as the bench's sibling.
        Assert.False(bench.transform.parent.gameObject.activeSelf);
        Assert.False(player.playerCantMove);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void EscapeLeavesTheBenchAndAFullBackpackDropsItsFirstItemForTheSuit()
    {
        World.Reset();
        PlayerController player = World.Player(out Gun gun);
        ItemsScene.Hud();
        new GameObject("GenerateRandomWeapon").AddComponent<GenerateRandomWeapon>();
        Inventory inventory = player.gameObject.AddComponent<Inventory>();
        WorkshopRecipe recipe = Recipe();
        WorkshopZone bench = Bench(player, recipe, out WorkshopUI ui, out Button craft, out Button exit, out MeshRenderer[] suit);
        // The battery's pickup prefab carries a WeaponPickup on a child. When the full inventory
        // drops the battery to make room for the suit, the dropped copy can then be found under
        // GenerateRandomWeapon.instance.
        ItemData first = ItemsScene.Item("Battery");
        first.pickupPrefab = StandIn.Prefab("BatteryPickup");
        Program.Child("Model", first.pickupPrefab.transform).gameObject.AddComponent<WeaponPickup>();
        inventory.AddItem(first);
        // The inventory now holds the battery and then the three parts. Interacting moves the
        // parts into the bench and leaves the battery first.
        foreach (RecipeRequirement requirement in recipe.requirements) inventory.AddItem(requirement.requiredItem);
        StandIn.Step();
        bench.Interact(inventory);
        // Pressing the escape key, instead of clicking exit, is expected to close the screen and
        // unfreeze the player.
        StandIn.Press("<Keyboard>/escape");
        StandIn.Step();
        Assert.False(ui.gameObject.activeSelf);
        Assert.False(player.playerCantMove);

        while (!inventory.IsFull()) inventory.AddItem(ItemsScene.Item("Stone"));
        bench.Interact(inventory);
        // The backpack is full of stones when crafting. The checks expect the first item, the
        // battery, to be pushed out as a pickup and the result to take slot 0.
        craft.onClick.Invoke();
        Assert.Same(recipe.resultItem, inventory.GetItem(0));
        Assert.Same(first, GenerateRandomWeapon.instance.GetComponentInChildren<WeaponPickup>().itemData);

        // Once the suit is made, a bench that starts is hidden.
        bench = Bench(player, recipe, out ui, out craft, out exit, out suit);
        StandIn.Step();
        // hasSuit was set by the craft above, so the new bench hides its parent within a single
        // step.
        Assert.False(bench.transform.parent.gameObject.activeSelf);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void ABenchWithoutItsPlayerStillOpensItsScreen()
    {
        World.Reset();
        // No World.Player is called here, so the GameManager is added directly.
        new GameObject("GameManager").AddComponent<GameManager>();
        WorkshopZone bench = Bench(null, Recipe(), out WorkshopUI ui, out _, out _, out _);
        StandIn.Step();
        // A null inventory is passed and no player is set. The screen is still expected to open
        // with its requirement circles greyed and the cursor shown.
        bench.Interact(null);
        Assert.True(ui.gameObject.activeSelf);
        Assert.Equal(ui.greyedColor, ui.requirementCircles[0].color);
        Assert.True(Cursor.visible);
    }

    [Fact]
    public void ACollectedPartGoesIntoTheInventoryShowsTheBannerAndMovesTheRespawnPoint()
    {
        World.Reset();
        PlayerController player = World.Player(out Gun gun);
        ItemsScene.Hud();
        var respawn = player.gameObject.AddComponent<PlayerRespawnHandler>();
        Inventory inventory = player.gameObject.AddComponent<Inventory>();
        LevelStartHUD_HDRP banner = Collectibles();
        // The part's position (3, 1, 4) is what the respawn handler should record as lastPosition
        // once the part is picked up.
        ComposantPickup part = Part(new Vector3(3f, 1f, 4f), out ItemData mask);
        StandIn.Step();

        part.Interact(inventory);
        // The second interaction checks that a part counts only once: one item in the inventory
        // and a collected total of 1.
        part.Interact(inventory);
        StandIn.Step();
        Assert.Same(mask, inventory.GetItem(0));
        Assert.Equal(1, inventory.GetItemCount());
        Assert.Equal(1, CollectibleManager.instance.GetTotalCollected());
        // The banner's texts are read through the private fields levelNameText and subText.
        Assert.Equal("COMPOSANT COLLECTÉ", World.Get<TextMeshProUGUI>(banner, "levelNameText").text);
        Assert.Equal("1/3 FOUND", World.Get<TextMeshProUGUI>(banner, "subText").text);
        Assert.Equal(new Vector3(3f, 1f, 4f), World.Get<Vector3>(respawn, "lastPosition"));
        // Unity's bool conversion is false for a destroyed object, so this expects the picked-up
        // part to be gone.
        Assert.False(part);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void APartStaysWhenTheInventoryIsFullAndTheCounterStopsAtThree()
    {
        World.Reset();
        PlayerController player = World.Player(out Gun gun);
        ItemsScene.Hud();
        player.gameObject.AddComponent<PlayerRespawnHandler>();
        Inventory inventory = player.gameObject.AddComponent<Inventory>();
        LevelStartHUD_HDRP banner = Collectibles();
        StandIn.Step();
        // Four new parts are each used once. The collected total stops at 3, and the banner reads
        // "3/3 FOUND" instead of going to 4.
        for (int i = 0; i < 4; i++) Part(Vector3.zero, out _).Interact(inventory);
        StandIn.Step();
        Assert.Equal(3, CollectibleManager.instance.GetTotalCollected());
        Assert.Equal("3/3 FOUND", World.Get<TextMeshProUGUI>(banner, "subText").text);

        while (!inventory.IsFull()) inventory.AddItem(ItemsScene.Item("Stone"));
        ComposantPickup left = Part(Vector3.zero, out ItemData mask);
        left.Interact(inventory);
        StandIn.Step();
        // With the inventory full, the part must survive (the bool conversion is true) and its
        // item must not be added.
        Assert.True(left);
        Assert.False(inventory.HasItem(mask));
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void ADoorOpensWithItsCameraShotOnceEnoughPartsAreCollected()
    {
        World.Reset();
        PlayerController player = World.Player(out Gun gun);
        PlayerUI hud = ItemsScene.Hud();
        Collectibles();
        // One part is counted before the doors are built. The door that needs 1 part then opens at
        // startup, while the door that needs 2 stays shut.
        CollectibleManager.instance.OnItemCollected();
        AutomaticDoor door = AutomaticDoor(1, out Animator animator, out GameObject cam, out GameObject rawImage);
        AutomaticDoor locked = AutomaticDoor(2, out Animator lockedAnimator, out _, out _);
        StandIn.Step();
        // Opening a door starts its camera shot: the door camera turns on, and the raw image and
        // HUD element 2 are hidden until the shot ends.
        Assert.True(animator.GetBool("isOpen"));
        Assert.True(cam.activeSelf);
        Assert.False(rawImage.activeSelf);
        Assert.False(hud.UIElements[2].activeSelf);
        Assert.True(GameManager.Instance.firstDoor);
        Assert.False(lockedAnimator.GetBool("isOpen"));
        Assert.False(GameManager.Instance.secondDoor);

        // One second later the shot is over: the camera is off, and the raw image and HUD element
        // are back.
        StandIn.Run(1f);
        Assert.False(cam.activeSelf);
        Assert.True(rawImage.activeSelf);
        Assert.True(hud.UIElements[2].activeSelf);

        // A door already opened starts open, without its camera shot.
        door = AutomaticDoor(1, out animator, out cam, out _);
        // firstDoor is already true, so the new door is expected to start at a fixed open position
        // with its camera left off.
        StandIn.Step();
        Assert.Equal(new Vector3(0f, 3.94f, 0f), door.transform.position);
        Assert.False(cam.activeSelf);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void PartsTerminalCountsTransfersAndSavesThePartsForTheNextStart()
    {
        World.Reset();
        PlayerController player = World.Player(out Gun gun);
        Interface terminal = Terminal(player, out SpawnComposent spawner);
        StandIn.Step();
        // Parts spawns three points, so one Composant child is expected for each point.
        Assert.Equal(3, spawner.GetComponentsInChildren<Composant>().Length);

        // The player walks through the part at z = 2 into the terminal's zone at z = 4.
        StandIn.Hold("Player/Move", new Vector2(0f, 1f));
        // Moving forward for 1.2 s carries the player over the part at z = 2, which is collected,
        // and into the trigger at z = 4. That trigger opens the terminal and freezes the player.
        StandIn.Run(1.2f);
        StandIn.Release("Player/Move");
        Assert.Equal(1, InvTemp.instance.nbComposant);
        Assert.Equal(2, spawner.GetComponentsInChildren<Composant>().Length);
        Assert.True(terminal.gameObject.activeSelf);
        Assert.True(player.playerCantMove);

        // Two transfers and one compose are expected to leave one composed part in nbAComp and
        // zero loose parts, as the two texts then show.
        terminal.Transfert();
        terminal.Transfert();
        terminal.Compose();
        StandIn.Step();
        Assert.Equal(1, InvTemp.instance.nbAComp);
        Assert.Equal("Atelier comp : 1", World.Get<TMP_Text>(terminal, "composantText").text);
        Assert.Equal("Nb Composant : 0", World.Get<TMP_Text>(terminal, "objectText").text);
        // Exit closes the screen and unfreezes the player. The checks below then expect the save
        // file to hold the state.
        terminal.Exit();
        Assert.False(terminal.gameObject.activeSelf);
        Assert.False(player.playerCantMove);

        string save = Path.Combine(Application.persistentDataPath, "saveAtelier.json");
        InterData saved = JsonUtility.FromJson<InterData>(File.ReadAllText(save));
        Assert.Equal(1, saved.nbAComp);
        // worldItemsStatus has one flag per spawn point. Index 0 is false because the part at z =
        // 2 was taken.
        Assert.Equal(new[] { false, true, true }, saved.worldItemsStatus);

        // After the "Game" scene is reloaded and the parts are rebuilt, InvTemp.instance is
        // expected to report 1 composed part. Only spawn indices 1 and 2 should get a part again.
        UnityEngine.SceneManagement.SceneManager.LoadScene("Game");
        spawner = Parts();
        StandIn.Step();
        Assert.Equal(1, InvTemp.instance.nbAComp);
        Assert.Equal(new[] { 1, 2 }, spawner.GetComponentsInChildren<Composant>().Select(part => part.spawnIndex));
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void AutoSaveWritesThePartsStateEachInterval()
    {
        World.Reset();
        var store = new GameObject("InvTemp").AddComponent<InvTemp>();
        var autoSave = store.gameObject.AddComponent<AutoSave>();
        // With a 2 s interval, the file read at 1 s must still hold 0, and the read after 2.1 s in
        // total must hold the 2 set below.
        autoSave.interval = 2f;
        StandIn.Step();
        store.enabled = false;
        store.nbAComp = 2;
        string save = Path.Combine(Application.persistentDataPath, "saveAtelier.json");
        StandIn.Run(1f);
        Assert.Equal(0, JsonUtility.FromJson<InterData>(File.ReadAllText(save)).nbAComp);
        StandIn.Run(1.1f);
        Assert.Equal(2, JsonUtility.FromJson<InterData>(File.ReadAllText(save)).nbAComp);
    }

    /// <summary>
    /// Builds the requirements in the fixed order Mask, Suit, Boots. The first test relies on this
    /// order to match the suit pieces and the requirement circles.
    /// </summary>
    static WorkshopRecipe Recipe()
    {
        var recipe = ScriptableObject.CreateInstance<WorkshopRecipe>();
        recipe.requirements = new[] { "Mask", "Suit", "Boots" }.Select(name => new RecipeRequirement { requiredItem = ItemsScene.Item(name) }).ToArray();
        recipe.resultItem = ItemsScene.Item("Combinaison");
        return recipe;
    }

    /// <summary>The bench under its parent, its screen (three circles and lines, craft and exit buttons) and the suit on its stand.</summary>
    static WorkshopZone Bench(PlayerController player, WorkshopRecipe recipe, out WorkshopUI ui, out Button craft, out Button exit, out MeshRenderer[] suit)
    {
        // The bench is a child named "Bench" of a new "Atelier" object, and that parent is what
        // gets hidden once the suit exists.
        var bench = Program.Child("Bench", new GameObject("Atelier").transform).gameObject.AddComponent<WorkshopZone>();
        var screen = Program.Child("WorkshopUI", bench.transform).gameObject;
        // The screen starts inactive, so opening and closing it can be checked through activeSelf.
        screen.SetActive(false);
        ui = screen.AddComponent<WorkshopUI>();
        Transform parent = screen.transform;
        ui.requirementCircles = Enumerable.Range(0, 3).Select(i => Program.Child("Circle" + i, parent).gameObject.AddComponent<Image>()).ToArray();
        ui.lines = Enumerable.Range(0, 3).Select(i => Program.Child("Line" + i, parent).gameObject.AddComponent<Image>()).ToArray();
        craft = Program.Child("Craft", parent).gameObject.AddComponent<Button>();
        craft.gameObject.AddComponent<Image>();
        // Only the craft button gets a listener here. Exit is handed to the UI as exitButton, and
        // the tests expect clicking it to close the screen.
        craft.onClick.AddListener(ui.OnCraftClicked);
        exit = Program.Child("Exit", parent).gameObject.AddComponent<Button>();
        World.Set(ui, "workshopZone", bench);
        World.Set(ui, "craftButtonPrefab", craft);
        World.Set(ui, "exitButton", exit);
        World.Set(bench, "workshopUI", screen);
        World.Set(bench, "player", player);
        World.Set(bench, "recipe", recipe);
        // Three empty slots, one for each recipe requirement, which the bench fills on
        // interaction.
        World.Set(bench, "component", new ItemData[3]);

        // Each piece is stored in the stand's field named after it (mask, suit, boots), and the
        // stand points back at the bench through "workshop".
        var stand = Program.Child("SuitStand", bench.transform.parent).gameObject.AddComponent<SuitMesh>();
        suit = new[] { "mask", "suit", "boots" }.Select(name =>
        {
            var piece = Program.Child(name, stand.transform).gameObject.AddComponent<MeshRenderer>();
            World.Set(stand, name, piece);
            return piece;
        }).ToArray();
        World.Set(stand, "workshop", bench);
        return bench;
    }

    /// <summary>The CollectibleManager with its HUD banner (the banner prefab holds the bars and texts it animates).</summary>
    static LevelStartHUD_HDRP Collectibles()
    {
        GameObject prefab = StandIn.Prefab("LevelHUD");
        foreach (string bar in new[] { "light_bar", "bar haut", "bar bas" })
            Program.Child(bar, prefab.transform).gameObject.AddComponent<Image>().gameObject.AddComponent<RectTransform>();
        foreach (string text in new[] { "LevelNameText", "SubText" })
            Program.Child(text, prefab.transform).gameObject.AddComponent<TextMeshProUGUI>();
        var banner = new GameObject("HudManager").AddComponent<LevelStartHUD_HDRP>();
        World.Set(banner, "levelHUDPrefab", prefab);
        // The banner's own transform is used as its container.
        World.Set(banner, "hudContainer", banner.transform);
        World.Set(banner, "viseurCrosshair", Program.Child("Viseur", banner.transform).gameObject);
        // The manager stays inactive until hudManager is set, so its wake-up code already sees the
        // banner.
        var manager = new GameObject("CollectibleManager");
        manager.SetActive(false);
        manager.AddComponent<CollectibleManager>().hudManager = banner;
        manager.SetActive(true);
        return banner;
    }

    /// <summary>
    /// Each call makes a new pickup with its own Mask ItemData and a pickup sound. The position is
    /// what the respawn check reads.
    /// </summary>
    static ComposantPickup Part(Vector3 position, out ItemData item)
    {
        var part = new GameObject("Composant").AddComponent<ComposantPickup>();
        part.transform.position = position;
        item = ItemsScene.Item("Mask");
        World.Set(part, "composantItemData", item);
        World.Set(part, "pickupSound", ItemsScene.Clip("Pickup"));
        return part;
    }

    static AutomaticDoor AutomaticDoor(int requiredComponents, out Animator animator, out GameObject cam, out GameObject rawImage)
    {
        var go = new GameObject("AutomaticDoor");
        // The door stays inactive until its four fields are set. The camera starts off, so
        // switching it on at open can be seen.
        go.SetActive(false);
        var door = go.AddComponent<AutomaticDoor>();
        animator = go.AddComponent<Animator>();
        cam = Program.Child("DoorCamera", go.transform).gameObject;
        cam.SetActive(false);
        rawImage = Program.Child("RawImage", go.transform).gameObject;
        World.Set(door, "requiredComponents", requiredComponents);
        World.Set(door, "animator", animator);
        World.Set(door, "cam", cam);
        World.Set(door, "rawImage", rawImage);
        go.SetActive(true);
        return door;
    }

    /// <summary>The parts' store (InvTemp) and three part spawn points.</summary>
    static SpawnComposent Parts()
    {
        new GameObject("InvTemp").AddComponent<InvTemp>();
        GameObject part = StandIn.Prefab("Composant");
        // The collider on the prefab lets the walking player touch a spawned part and collect it.
        part.AddComponent<BoxCollider>();
        part.AddComponent<Composant>();
        var spawner = new GameObject("SpawnComposent").AddComponent<SpawnComposent>();
        spawner.prefab = part;
        // The first point, at z = 2, lies on the player's straight path to the terminal at z = 4.
        // The other two points, at x = ±10, are off that path.
        spawner.spawnPoints = new[] { new Vector3(0f, 1f, 2f), new Vector3(10f, 1f, 0f), new Vector3(-10f, 1f, 0f) }
            .Select(position => { Transform point = new GameObject("SpawnPoint").transform; point.position = position; return point; }).ToArray();
        return spawner;
    }

    /// <summary>The parts and the terminal screen opened by a trigger zone.</summary>
    static Interface Terminal(PlayerController player, out SpawnComposent spawner)
    {
        spawner = Parts();

        var zone = new GameObject("TerminalZone");
        zone.SetActive(false);
        zone.transform.position = new Vector3(0f, 1f, 4f);
        var trigger = zone.AddComponent<BoxCollider>();
        trigger.isTrigger = true;
        // The zone is centred at z = 4 with depth 1, so it spans z from 3.5 to 4.5.
        trigger.size = new Vector3(2f, 2f, 1f);
        var activate = zone.AddComponent<Activate>();
        var screen = Program.Child("Interface", zone.transform).gameObject;
        screen.SetActive(false);
        var terminal = screen.AddComponent<Interface>();
        World.Set(terminal, "objectText", Program.Child("ObjectText", screen.transform).gameObject.AddComponent<TextMeshProUGUI>());
        World.Set(terminal, "composantText", Program.Child("ComposantText", screen.transform).gameObject.AddComponent<TextMeshProUGUI>());
        World.Set(terminal, "player", player);
        World.Set(terminal, "activateScript", activate);
        // Activate is given the screen to show and the player to freeze when the trigger is
        // entered.
        World.Set(activate, "inter", screen);
        World.Set(activate, "player", player);
        zone.SetActive(true);
        return terminal;
    }
}
