/*
 * Exercises the backpack Inventory, the InventoryVisual slot screen and the BankInventory chest by
 * building their objects in code, wiring private fields by name with World.Set and invoking slot
 * buttons directly. A click on a filled slot marks it in savedSlotIndex, which is -1 when nothing
 * is marked; a click on another slot in either grid then moves or swaps the items, and a click on
 * the marked slot cancels. DropItem acts on the marked slot. The helpers at the end build the
 * screen, a pistol in weapon slot 1, pickup and weapon model prefabs, and the chest with its own
 * Inventory and canvas.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// Issue 8, jobs 2 and 3: the backpack (Inventory, InventoryVisual) and the chest (BankInventory).
public class InventoryTests
{
    [Fact]
    public void ItemsFillTheFirstEmptySlotsAClickMarksASecondSwapsAndDropItemSpawnsThePickup()
    {
        World.Reset();
        // World.Player builds the player with its held gun, which starts in weapon slot 0.
        PlayerController player = World.Player(out Gun gun);
        Inventory inventory = player.gameObject.AddComponent<Inventory>();
        InventoryVisual screen = Screen(inventory, out Button[] slots, out Button[] weaponSlots);
        GameObject pickupPrefab = PickupPrefab();
        ItemData mask = ItemsScene.Item("Mask"), boots = ItemsScene.Item("Boots");
        // Only the mask has a pickup prefab, so dropping it has something to spawn.
        mask.pickupPrefab = pickupPrefab;
        inventory.AddItem(mask);
        inventory.AddItem(boots);
        // AddItem fills the first empty slots in order, so the mask lands in 0 and the boots in 1.
        Assert.Same(mask.itemIcon, ItemsScene.Icon(slots[0]).sprite);
        Assert.Same(boots.itemIcon, ItemsScene.Icon(slots[1]).sprite);

        // The first click on filled slot 0 only marks it.
        slots[0].onClick.Invoke();
        Assert.Equal(0, screen.savedSlotIndex);
        // Slot 3 is empty, so the second click moves the mask there and clears the mark.
        slots[3].onClick.Invoke();
        Assert.Null(inventory.GetItem(0));
        Assert.Same(mask, inventory.GetItem(3));
        Assert.False(ItemsScene.Icon(slots[0]).enabled);
        Assert.Same(mask.itemIcon, ItemsScene.Icon(slots[3]).sprite);
        Assert.Equal(-1, screen.savedSlotIndex);

        // Slot 3 is marked first, and the DropItem action then drops it on the next step.
        slots[3].onClick.Invoke();
        StandIn.Press("Player/DropItem");
        StandIn.Step();
        Assert.Null(inventory.GetItem(3));
        Assert.Equal(1, inventory.GetItemCount());
        // The spawned pickup sits under the GenerateRandomWeapon instance that Screen created, and
        // carries the dropped item data.
        WeaponPickup dropped = GenerateRandomWeapon.instance.GetComponentInChildren<WeaponPickup>();
        Assert.Same(mask, dropped.itemData);
        // It spawns 1.5 units from the player, checked to three decimals.
        Assert.Equal(1.5f, Vector3.Distance(player.transform.position, dropped.transform.position), 3);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void ClickingThePendingSlotAgainCancelsAndAnEmptySlotCannotBeMarked()
    {
        World.Reset();
        PlayerController player = World.Player(out Gun gun);
        Inventory inventory = player.gameObject.AddComponent<Inventory>();
        InventoryVisual screen = Screen(inventory, out Button[] slots, out Button[] weaponSlots);
        inventory.AddItem(ItemsScene.Item("Mask"));

        // Slot 2 is empty, so the click marks nothing.
        slots[2].onClick.Invoke();
        Assert.Equal(-1, screen.savedSlotIndex);
        slots[0].onClick.Invoke();
        // The second click on the marked slot cancels instead of swapping the slot with itself.
        slots[0].onClick.Invoke();
        Assert.Equal(-1, screen.savedSlotIndex);
        Assert.NotNull(inventory.GetItem(0));
        // With nothing marked, DropItem drops nothing.
        StandIn.Press("Player/DropItem");
        StandIn.Step();
        Assert.Equal(1, inventory.GetItemCount());
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void WeaponsMoveBetweenTheWeaponGridAndTheItemGrid()
    {
        World.Reset();
        PlayerController player = World.Player(out Gun gun);
        Inventory inventory = player.gameObject.AddComponent<Inventory>();
        InventoryVisual screen = Screen(inventory, out Button[] slots, out Button[] weaponSlots);
        ItemData pistol = PistolInWeaponSlot1(out WeaponInventory weapons);
        StandIn.Step();

        // Weapon slot 1 marked, then item slot 2: the pistol leaves the weapon grid for the backpack.
        weaponSlots[1].onClick.Invoke();
        slots[2].onClick.Invoke();
        Assert.Null(weapons.weapons[1]);
        Assert.Same(pistol, inventory.GetItem(2));
        Assert.Same(pistol.itemIcon, ItemsScene.Icon(slots[2]).sprite);
        Assert.False(ItemsScene.Icon(weaponSlots[1]).enabled);

        // Item slot 2 marked, then weapon slot 1: it goes back to the weapon grid.
        slots[2].onClick.Invoke();
        weaponSlots[1].onClick.Invoke();
        Assert.Same(pistol, weapons.GetWeaponItemData(1));
        Assert.Null(inventory.GetItem(2));
        Assert.Same(pistol.itemIcon, ItemsScene.Icon(weaponSlots[1]).sprite);

        // Two weapon slots swap.
        weaponSlots[0].onClick.Invoke();
        weaponSlots[1].onClick.Invoke();
        // The held gun was in slot 0, so the pistol and the gun trade places.
        Assert.Same(pistol, weapons.GetWeaponItemData(0));
        Assert.Same(gun.itemData, weapons.GetWeaponItemData(1));
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void AWeaponMovedOntoAFilledItemSlotSwapsWithItsItem()
    {
        World.Reset();
        PlayerController player = World.Player(out Gun gun);
        Inventory inventory = player.gameObject.AddComponent<Inventory>();
        Screen(inventory, out Button[] slots, out Button[] weaponSlots);
        ItemData pistol = PistolInWeaponSlot1(out WeaponInventory weapons);
        // The rifle also gets a Gun model, since the swap equips it in weapon slot 1.
        ItemData rifle = ItemsScene.Weapon("Rifle", 30f);
        rifle.model = WeaponModel();
        inventory.AddItem(rifle);
        StandIn.Step();

        weaponSlots[1].onClick.Invoke();
        // Slot 0 holds the rifle, so the pistol and the rifle trade places and the backpack count
        // stays at 1.
        slots[0].onClick.Invoke();
        Assert.Same(pistol, inventory.GetItem(0));
        Assert.Same(rifle, weapons.GetWeaponItemData(1));
        Assert.Same(rifle.itemIcon, ItemsScene.Icon(weaponSlots[1]).sprite);
        Assert.Equal(1, inventory.GetItemCount());
        Assert.Empty(StandIn.Exceptions);
    }

    // A weapon moved into the backpack's last free slot fills it; moved back out, the slot is free again.
    [Fact]
    public void MovesBetweenTheGridsKeepTheBackpackCountRight()
    {
        World.Reset();
        PlayerController player = World.Player(out Gun gun);
        Inventory inventory = player.gameObject.AddComponent<Inventory>();
        // The backpack is filled to capacity and slot 2 is then freed, leaving exactly one free
        // slot.
        for (int i = 0; i < inventory.GetCapacity(); i++) inventory.AddItem(ItemsScene.Item("Stone"));
        inventory.RemoveItem(2);
        Screen(inventory, out Button[] slots, out Button[] weaponSlots);
        ItemData pistol = PistolInWeaponSlot1(out WeaponInventory weapons);
        StandIn.Step();

        weaponSlots[1].onClick.Invoke();
        slots[2].onClick.Invoke();
        // IsFull follows the count, so a move into the backpack must raise it and a move out must
        // lower it.
        Assert.True(inventory.IsFull());
        slots[2].onClick.Invoke();
        weaponSlots[1].onClick.Invoke();
        Assert.False(inventory.IsFull());
    }

    [Fact]
    public void TheBackpackSurvivesASceneLoad()
    {
        World.Reset();
        PlayerController player = World.Player(out Gun gun);
        Inventory inventory = player.gameObject.AddComponent<Inventory>();
        ItemData mask = ItemsScene.Item("Mask");
        for (int i = 0; i < inventory.GetCapacity(); i++) inventory.AddItem(mask);

        // After the scene load a new Inventory on a fresh player object becomes Inventory.Instance
        // yet still holds the ten masks, so the contents outlive the load; slot 9 is the last of
        // the ten.
        UnityEngine.SceneManagement.SceneManager.LoadScene("Game");
        inventory = new GameObject("Player").AddComponent<Inventory>();
        Assert.Same(inventory, Inventory.Instance);
        Assert.Same(mask, inventory.GetItem(9));
        Assert.True(inventory.IsFull());
    }

    [Fact]
    public void InventoryRules()
    {
        World.Reset();
        Inventory inventory = new GameObject("Player").AddComponent<Inventory>();
        ItemData mask = ItemsScene.Item("Mask"), boots = ItemsScene.Item("Boots");
        // The capacity is ten, so the boots added after the tenth mask find no slot and are not
        // stored.
        for (int i = 0; i < inventory.GetCapacity(); i++) inventory.AddItem(mask);
        inventory.AddItem(boots);
        Assert.False(inventory.HasItem(boots));

        // Removing by item takes the first slot holding it; an empty or out-of-range slot gives nothing.
        Assert.Same(mask, inventory.RemoveItem(mask));
        // Slot 0 held the first mask, just removed, so it is empty now; 10 is one past the last
        // slot.
        Assert.Null(inventory.RemoveItem(0));
        Assert.Null(inventory.RemoveItem(10));
        Assert.False(inventory.IsFull());
        // A given slot out of range is ignored.
        inventory.AddItem(boots, 10);
        Assert.False(inventory.HasItem(boots));
    }

    [Fact]
    public void DroppingFromAnEmptyOrMissingSlotDropsNothing()
    {
        World.Reset();
        Inventory inventory = new GameObject("Player").AddComponent<Inventory>();
        // Slot 0 is empty on a fresh inventory and 10 is past the end; neither spawns anything nor
        // changes the count.
        inventory.DropItem(0);
        inventory.DropItem(10);
        Assert.Equal(0, inventory.GetItemCount());
    }

    [Fact]
    public void TheChestPausesTheGameAndMovesOneItemPerClickUntilPauseClosesIt()
    {
        World.Reset();
        PlayerController player = World.Player(out Gun gun);
        PlayerUI hud = ItemsScene.Hud();
        Inventory backpack = player.gameObject.AddComponent<Inventory>();
        BankInventory chest = Chest(player, backpack, hud, out Inventory store, out Button[] chestSlots, out Button[] backpackSlots);
        ItemData mask = ItemsScene.Item("Mask");
        store.AddItem(mask);
        StandIn.Step();

        // The chest is opened by calling Interact with the backpack; from then on its slot buttons
        // show both inventories.
        chest.Interact(backpack);
        Assert.True(World.Get<Canvas>(chest, "bankCanvas").gameObject.activeSelf);
        Assert.Equal(0f, Time.timeScale);
        Assert.True(Cursor.visible);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.False(player.GetComponent<WatchManager>().enabled);
        Assert.False(hud.gameObject.activeSelf);
        Assert.Same(mask.itemIcon, ItemsScene.Icon(chestSlots[0]).sprite);

        // Each click on a filled chest slot moves that one item into the first free backpack slot;
        // a click on a backpack slot moves it back.
        chestSlots[0].onClick.Invoke();
        Assert.Null(store.GetItem(0));
        Assert.Same(mask, backpack.GetItem(0));
        Assert.Same(mask.itemIcon, ItemsScene.Icon(backpackSlots[0]).sprite);
        Assert.False(ItemsScene.Icon(chestSlots[0]).enabled);
        backpackSlots[0].onClick.Invoke();
        Assert.Same(mask, store.GetItem(0));
        Assert.Equal(0, backpack.GetItemCount());

        // The Pause action, not a chest button, closes the chest on the next step.
        StandIn.Press("Player/Pause");
        StandIn.Step();
        Assert.False(World.Get<Canvas>(chest, "bankCanvas").gameObject.activeSelf);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.True(player.enabled);
        Assert.True(GameManager.Instance.weapons.activeSelf);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void TheChestMovesNothingIntoAFullBackpackNorFromAnEmptySlot()
    {
        World.Reset();
        PlayerController player = World.Player(out Gun gun);
        PlayerUI hud = ItemsScene.Hud();
        Inventory backpack = player.gameObject.AddComponent<Inventory>();
        BankInventory chest = Chest(player, backpack, hud, out Inventory store, out Button[] chestSlots, out Button[] backpackSlots);
        ItemData mask = ItemsScene.Item("Mask");
        StandIn.Step();
        chest.Interact(backpack);

        // Clicks on empty chest slots must not count as items in the backpack.
        foreach (Button empty in chestSlots) empty.onClick.Invoke();
        Assert.Equal(0, backpack.GetItemCount());
        Assert.False(backpack.IsFull());

        store.AddItem(mask);
        // With the backpack filled with boots, the click on the mask's slot leaves the mask in the
        // chest.
        for (int i = 0; i < backpack.GetCapacity(); i++) backpack.AddItem(ItemsScene.Item("Boots"));
        chestSlots[0].onClick.Invoke();
        Assert.Same(mask, store.GetItem(0));
        Assert.Empty(StandIn.Exceptions);
    }

    /// <summary>The inventory screen: four item slots and three weapon slots over the player's backpack and WeaponInventory.</summary>
    static InventoryVisual Screen(Inventory inventory, out Button[] slots, out Button[] weaponSlots)
    {
        // Screen creates the GenerateRandomWeapon instance under which dropped pickups are found.
        new GameObject("GenerateRandomWeapon").AddComponent<GenerateRandomWeapon>();
        var go = new GameObject("InventoryScreen");
        // The screen object stays inactive until its private fields are wired, so its components
        // start only after that.
        go.SetActive(false);
        go.transform.SetParent(inventory.transform, false);
        // Four item slots and three weapon slots; the array index is the slot index.
        slots = Enumerable.Range(0, 4).Select(i => ItemsScene.Slot("Slot" + i, go.transform)).ToArray();
        weaponSlots = Enumerable.Range(0, 3).Select(i => ItemsScene.Slot("WeaponSlot" + i, go.transform)).ToArray();
        var screen = go.AddComponent<InventoryVisual>();
        var info = Program.Child("UiInfoWeapon", go.transform).gameObject.AddComponent<UiInfoWeapon>();
        ItemsScene.Fill(info);
        World.Set(screen, "uiInfoWeapon", info);
        World.Set(screen, "inventory", inventory);
        World.Set(screen, "itemSlotButtons", slots);
        World.Set(screen, "weaponSlotButtons", weaponSlots);
        World.Set(screen, "weaponInventory", WeaponInventory.Instance);
        World.Set(screen, "player", inventory.gameObject);
        go.SetActive(true);
        return screen;
    }

    /// <summary>A pistol with its model, equipped in weapon slot 1 of the player's WeaponInventory.</summary>
    static ItemData PistolInWeaponSlot1(out WeaponInventory weapons)
    {
        weapons = WeaponInventory.Instance;
        ItemData pistol = ItemsScene.Weapon("Pistol", 20f);
        pistol.model = WeaponModel();
        // laOuYaLesArmesDeStocker is set to the WeaponInventory's own object before
        // SwapWeaponInInventory puts the pistol in slot 1.
        World.Set(weapons, "laOuYaLesArmesDeStocker", weapons.gameObject);
        weapons.SwapWeaponInInventory(pistol, 1);
        return pistol;
    }

    /// <summary>A weapon pickup prefab: a root with the WeaponPickup on a child.</summary>
    static GameObject PickupPrefab()
    {
        GameObject prefab = StandIn.Prefab("Pickup");
        var pickup = Program.Child("Model", prefab.transform).gameObject.AddComponent<WeaponPickup>();
        pickup.root = prefab;
        return prefab;
    }

    /// <summary>A held weapon model: a Gun with its fire point, as the example builds the player's gun.</summary>
    static GameObject WeaponModel()
    {
        GameObject prefab = StandIn.Prefab("PistolModel");
        // The model has a FirePoint child holding a Point Light child with a Light before the Gun
        // is added.
        Program.Child("Point Light", Program.Child("FirePoint", prefab.transform)).gameObject.AddComponent<Light>();
        prefab.AddComponent<Gun>();
        return prefab;
    }

    /// <summary>The chest with its own store, its screen of ten chest slots and ten backpack slots, and an EventSystem.</summary>
    static BankInventory Chest(PlayerController player, Inventory backpack, PlayerUI hud, out Inventory store, out Button[] chestSlots, out Button[] backpackSlots)
    {
        new GameObject("EventSystem").AddComponent<EventSystem>();
        // WatchManager goes on the player so that opening the chest can disable it.
        player.gameObject.AddComponent<WatchManager>();
        var go = new GameObject("Chest");
        store = go.AddComponent<Inventory>();
        var chest = go.AddComponent<BankInventory>();
        var canvas = Program.Child("ChestCanvas", go.transform).gameObject.AddComponent<Canvas>();
        // The chest canvas starts hidden; Interact shows it.
        canvas.gameObject.SetActive(false);
        // Ten chest slots and ten backpack slots, one for each slot of a ten-slot Inventory.
        chestSlots = Enumerable.Range(0, 10).Select(i => ItemsScene.Slot("Chest" + i, canvas.transform)).ToArray();
        backpackSlots = Enumerable.Range(0, 10).Select(i => ItemsScene.Slot("Backpack" + i, canvas.transform)).ToArray();
        World.Set(chest, "bankInventory", store);
        World.Set(chest, "playerInventory", backpack);
        World.Set(chest, "uiInfoWeapon", hud.GetComponentInChildren<UiInfoWeapon>());
        World.Set(chest, "playerController", player);
        World.Set(chest, "headerWeapon", GameManager.Instance.weapons);
        World.Set(chest, "arms", player.GetComponentInChildren<FPSHandsIK>().gameObject);
        World.Set(chest, "playerUi", hud.gameObject);
        World.Set(chest, "bankCanvas", canvas);
        World.Set(chest, "buttonBankInventory", chestSlots);
        World.Set(chest, "buttonPlayerInventory", backpackSlots);
        return chest;
    }
}
