/*
 * Holds the player's stats, item arrays and equipment, and routes HUD slot drags, mine raycast
 * hits and save data through them. State changes arrive through OnMineState, OnMarketState and
 * OnBattleState. The first OnMineState builds the HUD and inits the controllers, and later HUD
 * calls rely on that. Changes to the arrays are followed by HUD slot refreshes, mostly through
 * UpdateSlotUI and ClearSlotUI. The weapon, furnace and market-exchange slots live outside the
 * arrays and take their own paths in GetItem and SetItem. Saving groups each array into per-ID
 * lists keyed by slot index, and loading puts items back by that index.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// The player: stats, inventories, equipment, HUD, and the mine's digging and picking up.
/// </summary>
public class Player : MonoBehaviour {

    /// <summary>
    /// Instantiated once, on the first OnMineState.
    /// </summary>
    [SerializeField]
    private CanvasController hudPrefab;
    [SerializeField]
    private PlayerStats stats;
    /// <summary>
    /// A null entry is a free slot; the index is both the HUD slot index and the saved
    /// positionIndex.
    /// </summary>
    [SerializeField]
    private BaseObject[] inventory;
    /// <summary>
    /// AddNewItem fills the hot bar after the main inventory; the entry at hotItemIndex is what
    /// OnDigging uses.
    /// </summary>
    [SerializeField]
    private BaseObject[] hotInventory;
    [SerializeField]
    private BaseObject[] brotherhoodInventory;
    [SerializeField]
    private BaseObject[] marketChestInventory;
    [SerializeField]
    private BaseObject[] sharpenShopInventory;
    /// <summary>
    /// Indexed by the armour's Type as an int: Accepts lets an armour only into the slot equal to
    /// its Type.
    /// </summary>
    public BaseArmor[] armors;
    [SerializeField]
    private BaseWeapon weapon;
    /// <summary>
    /// Its CombatPawn gets the whole armour array again whenever an armour slot is set.
    /// </summary>
    public GameObject pawn;
    /// <summary>
    /// ApplySaveGame never loads a level below 1.
    /// </summary>
    [SerializeField]
    private int level = 1;
    [SerializeField]
    private int experience;
    [SerializeField]
    private int unusedStatPoints;

    private CanvasController playerHUD;
    private string playerName;
    /// <summary>
    /// Only SwitchHotItem sets it, and it keeps the value inside the hot bar.
    /// </summary>
    private int hotItemIndex;
    private bool canBreak = true;
    private int countOfArtifacts;
    /// <summary>
    /// While true, blocks added through the positioned AddNewItem are counted for the tutorial;
    /// TraceBlocksCount turns it off.
    /// </summary>
    public bool tracingBlocksCount;
    private int tracedBlocksCount;
    [SerializeField]
    private int blocksForMarketTutorial = 10;

    /// <summary>
    /// Raised by the PlayerName setter, including when ApplySaveGame restores the name.
    /// </summary>
    public event Action<Player> onPlayerNameChanged;

    #region Properties

    public CanvasController PlayerHUD { get { return playerHUD; } }
    public TopPanelUI TopUIpanelScript { get { return GameManager.Instance.TopPanelUIScript; } }
    /// <summary>
    /// This and MineController run GetComponent on every access.
    /// </summary>
    public CraftPlayerController CraftController { get { return GetComponent<CraftPlayerController>(); } }
    public MinePlayerController MineController { get { return GetComponent<MinePlayerController>(); } }
    public PlayerStats Stats { get { return stats; } }
    public int Level { get { return level; } }
    public int Experience { get { return experience; } }
    public int UnusedStatPoints { get { return unusedStatPoints; } }
    /// <summary>
    /// Live clears destroyed entries in place and returns the same array, so callers write into the
    /// player's real slots.
    /// </summary>
    public BaseObject[] Inventory { get { return Live(inventory); } }
    public BaseObject[] HotInventory { get { return Live(hotInventory); } }
    public BaseObject[] BrotherhoodInventory { get { return brotherhoodInventory; } }
    public BaseObject[] MarketChestInventory { get { return Live(marketChestInventory); } }
    public BaseObject[] SharpenShopInventory { get { return sharpenShopInventory; } }
    public BaseArmor[] Armors { get { return armors; } }
    public BaseWeapon Weapon { get { return weapon; } set { weapon = value; } }
    public int CountOfArtifacts { get { return countOfArtifacts; } }

    public string PlayerName {
        get { return playerName; }
        set {
            playerName = value;
            if (onPlayerNameChanged != null)
                onPlayerNameChanged(this);
        }
    }

    public bool CanBreak {
        get { return canBreak; }
        set { canBreak = value; }
    }

    public bool CanAddNewItemToInventory {
        // Only the main inventory counts here, although AddNewItem would also use a free hot-bar
        // slot.
        get { return Array.Exists(inventory, x => x == null); }
    }

    // A destroyed item (a scroll used up in a battle) leaves its slot empty, as it reads null in the engine.
    private static BaseObject[] Live(BaseObject[] items) {
        for (int i = 0; i < items.Length; i++)
            if (items[i] == null)
                items[i] = null;
        return items;
    }

    #endregion

    #region States

    // Health comes back over time, and faster after eating (PlayerStats.RestoreHealth).
    private void Update() {
        stats.RestoreHealth(Time.deltaTime);
    }

    /// <summary>
    /// Entering the mine; the first time it builds the HUD and the controllers (0 is the return from the market or a battle).
    /// </summary>
    public void OnMineState(int transitionType) {
        // A null HUD marks the first entry, so the controllers' Init calls run only once.
        if (playerHUD == null) {
            playerHUD = Instantiate(hudPrefab);
            playerHUD.Init(this);
            playerHUD.InitCharacterStatsPanel(this);
            CraftController.Init(this);
            MineController.Init(this);
            stats.topPanelScript = TopUIpanelScript;
        } else {
            // Later entries show the HUD again after OnBattleState hid it, and restart the mine
            // controller's input coroutine.
            playerHUD.gameObject.SetActive(true);
            RestartMineInputCorutine();
        }
        CanBreak = true;
    }

    public void OnMarketState() {
        CanBreak = false;
        MineController.StopDigging();
    }

    public void OnBattleState() {
        CanBreak = false;
        MineController.StopDigging();
        // Open windows are closed before the HUD is hidden; OnMineState makes the HUD visible
        // again.
        playerHUD.DeactivateAllWindows();
        playerHUD.gameObject.SetActive(false);
    }

    public void OnShowWindowState(bool show) {
        // Digging is allowed exactly when the flag is true.
        CanBreak = show;
    }

    public void RestartMineInputCorutine() {
        MineController.RestartInputCorouteine();
    }

    // Closing only hides the inventory: the furnace's close calls it from inside DeactivateAllWindows.
    public void ShowInventory(bool show) {
        // The hide path looks up the child named "Inventory" under the HUD.
        if (show)
            playerHUD.ToggleInventory(show);
        else
            playerHUD.transform.Find("Inventory").gameObject.SetActive(false);
    }

    public void SelectPanel(int panel) {
        playerHUD.SelectPanel(panel);
    }

    #endregion

    #region Mine

    public void OnDigging(RaycastHit hit) {
        // Uses the item in the selected hot slot; with an empty slot, the hit object, if it is
        // IDamagable, takes damage with a null argument.
        BaseObject hotItem = hotInventory[hotItemIndex];
        if (hotItem != null) {
            hotItem.Use(hit);
        } else {
            IDamagable damagable = hit.transform.GetComponent(typeof(IDamagable)) as IDamagable;
            if (damagable != null)
                damagable.TakeDamage(null);
        }
    }

    public void OnPickingUp(RaycastHit hit) {
        IPickable pickable = hit.transform.GetComponent(typeof(IPickable)) as IPickable;
        if (pickable != null)
            pickable.PickUp(this);
    }

    /// <summary>
    /// An out-of-range index is ignored, and the previous selection stays.
    /// </summary>
    public void SwitchHotItem(int index) {
        if (index >= 0 && index < hotInventory.Length)
            hotItemIndex = index;
    }

    #endregion

    #region Items

    /// <summary>
    /// Adds a copy of the object: onto stacks of the same ID up to their max, then into free inventory and hot-bar slots.
    /// All or nothing: false when it doesn't fit.
    /// </summary>
    public bool AddNewItem(BaseObject newObject) {
        if (newObject == null)
            return false;
        // An object with ID 200 is never stored; it only raises countOfArtifacts, so it always
        // fits.
        if (newObject.ObjectID == 200) {
            countOfArtifacts++;
            return true;
        }
        // Sums the room first, so nothing changes when the object doesn't fit: a free slot holds
        // MaxStackSize, an equal stack its RemainPlace. Example: MaxStackSize 64, a stack of 50
        // and one free slot give 14 + 64 = 78 room, so 70 fits and 80 is refused.
        int count = newObject.StackSize;
        int room = 0;
        foreach (BaseObject[] items in new[] { inventory, hotInventory })
            foreach (BaseObject item in items)
                room += item == null ? newObject.MaxStackSize : (item.Equals(newObject) ? item.RemainPlace : 0);
        if (room < count)
            return false;
        // Pass 0 tops up equal stacks, pass 1 fills free slots, each pass inventory before hot
        // bar. Continuing the example, 70 puts 14 onto the stack of 50, then 56 into the free
        // slot.
        for (int pass = 0; pass < 2 && count > 0; pass++) {
            foreach (BaseObject[] items in new[] { inventory, hotInventory }) {
                for (int i = 0; i < items.Length && count > 0; i++) {
                    if (pass == 0 && items[i] != null && items[i].Equals(newObject) && !items[i].IsStackFull) {
                        int added = Mathf.Min(items[i].RemainPlace, count);
                        items[i].StackSize += added;
                        count -= added;
                    } else if (pass == 1 && items[i] == null) {
                        // Each new slot gets its own Instantiate copy, so the caller's object
                        // itself never lands in the array.
                        items[i] = Instantiate(newObject);
                        items[i].StackSize = Mathf.Min(newObject.MaxStackSize, count);
                        count -= items[i].StackSize;
                    } else {
                        // Untouched slots skip the HUD refresh below.
                        continue;
                    }
                    UpdateSlotUI(items, i);
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Only after a successful add does it show the pick-up display at the world position and,
    /// while tracing, count blocks. The incoming StackSize is still whole, since only copies were
    /// placed.
    /// </summary>
    public bool AddNewItem(BaseObject newObject, Vector3 position) {
        if (!AddNewItem(newObject))
            return false;
        ItemPickUpDisplay display = FindObjectOfType<ItemPickUpDisplay>();
        if (display != null)
            display.PlayerPickingObject(position, newObject);
        if (tracingBlocksCount && newObject is BaseBlock)
            TraceBlocksCount(newObject.StackSize);
        return true;
    }

    // The first mine's tutorial: the first block picked up shows the inventory (step 1),
    // enough blocks the way to the market (step 2).
    private void TraceBlocksCount(int count) {
        // Step 1 is asked for on every counted pick-up; repeats do nothing, because
        // ActivateTutorial shows a step only while its tutorialStep entry is 0. Example: with a
        // threshold of 10, pick-ups of 4, 4 and 3 reach 11 on the third, which shows step 2 and
        // stops tracing.
        TutorialManager tutorial = GameManager.Instance.GetComponent<TutorialManager>();
        tracedBlocksCount += count;
        tutorial.ActivateTutorial(1);
        if (tracedBlocksCount >= blocksForMarketTutorial) {
            tracingBlocksCount = false;
            tutorial.ActivateTutorial(2);
        }
    }

    /// <summary>
    /// Puts the object into the first free inventory slot (a divided part of a stack).
    /// </summary>
    public bool AddNewItemAtNull(BaseObject newObject) {
        // Unlike AddNewItem, this stores the object itself, merges with no stack, and calls the
        // HUD directly, so the HUD must already exist.
        int index = Array.FindIndex(inventory, x => x == null);
        if (newObject == null || index < 0)
            return false;
        inventory[index] = newObject;
        playerHUD.AddNewInventorySlotUI(index);
        return true;
    }

    /// <summary>
    /// Puts the object into the given empty slot of the player's own slots.
    /// </summary>
    public bool AddNewItemAtAnyLocation(BaseObject newObject, InventorySlot slot) {
        // The craft grid is handed to CraftController; any other location fails if it maps to no
        // array or the slot is taken.
        BaseObject[] items = GetItems(slot.Location);
        if (slot.Location == SlotLocation.CraftGrid)
            return CraftController.AddNewCraftItemAt(newObject, slot.Index);
        if (items == null || items[slot.Index] != null)
            return false;
        items[slot.Index] = newObject;
        UpdateSlotUI(items, slot.Index);
        return true;
    }

    /// <summary>
    /// Clears through SetItem, so the location's side effects run: recipe check, stats refresh,
    /// furnace update.
    /// </summary>
    public void RemoveExactItem(InventorySlot slot) {
        SetItem(slot, null);
    }

    /// <summary>
    /// Takes count units from equal stacks, inventory first, emptying each stack before the next.
    /// Example: count 5 with stacks of 3 and 4 empties the first slot and leaves 2 in the second.
    /// If fewer units exist, it takes what is there.
    /// </summary>
    public void RemoveObjectFromPlayer(BaseObject removed, int count = 1) {
        foreach (BaseObject[] items in new[] { inventory, hotInventory }) {
            for (int i = 0; i < items.Length && count > 0; i++) {
                if (items[i] != null && items[i].Equals(removed)) {
                    int taken = Mathf.Min(items[i].StackSize, count);
                    count -= taken;
                    if (items[i].StackSize > taken)
                        items[i].StackSize -= taken;
                    else
                        items[i] = null;
                    UpdateSlotUI(items, i);
                }
            }
        }
    }

    /// <summary>
    /// The end of every drag of an item between two slots: move, swap or stack.
    /// </summary>
    public void ProcessInventoryChange(InventorySlot from, InventorySlot to) {
        // Both ways are checked: the moved item must suit the target slot and, for a swap, the
        // target's item must suit the source slot; otherwise nothing changes.
        BaseObject moved = GetItem(from);
        BaseObject target = GetItem(to);
        if (moved == null || !Accepts(to, moved) || (target != null && !Accepts(from, target)))
            return;
        // Merges equal stackable items unless they come from the craft result. Example: a target
        // with RemainPlace 4 and a moved stack of 10 grows by 4, and the source keeps 6.
        if (target != null && target.Equals(moved) && target.IsStackable && from.Location != SlotLocation.CraftResult) {
            int added = Mathf.Min(target.RemainPlace, moved.StackSize);
            target.StackSize += added;
            // Setting the same object again refreshes the slot's icon and runs the location's side
            // effects.
            SetItem(to, target);
            if (moved.StackSize > added) {
                moved.StackSize -= added;
                SetItem(from, moved);
            } else {
                SetItem(from, null);
            }
            return;
        }
        // A craft result goes only into an empty slot, never swaps, and then tells the craft
        // controller the result was taken.
        if (from.Location == SlotLocation.CraftResult) {
            if (target != null)
                return;
            SetItem(to, moved);
            CraftController.NotifyGetCraftResult();
            return;
        }
        // A plain move is a swap with a null target, which empties the source.
        SetItem(from, target);
        SetItem(to, moved);
    }

    /// <summary>
    /// Result, chest and shop slots never take a drop, and unlisted locations such as Inventory
    /// take anything. In the sharpen slots a weapon fits anywhere; otherwise index 0 takes a stone
    /// and the other indices take armour. The ore exchange takes drops only at index 0.
    /// </summary>
    private bool Accepts(InventorySlot slot, BaseObject item) {
        switch (slot.Location) {
            case SlotLocation.Armor:
                return item is BaseArmor && (int)(item as BaseArmor).Type == slot.Index;
            case SlotLocation.Weapon:
                return item is BaseWeapon;
            case SlotLocation.CraftResult:
            case SlotLocation.Chest:
            case SlotLocation.FurnaceResult:
            case SlotLocation.SharpenResult:
            case SlotLocation.MarketDealerShop:
            case SlotLocation.MarketDealerBlackMarket:
            case SlotLocation.BlacksmithShop:
            case SlotLocation.ScrollInvetory:
                return false;
            case SlotLocation.OreExcange:
                return slot.Index == 0;
            case SlotLocation.SharpenItem:
                return item is BaseWeapon || (slot.Index == 0 ? item is BaseStone : item is BaseArmor);
        }
        return true;
    }

    /// <summary>
    /// Null for locations held outside an array: weapon, furnace, ore exchange and the shops. Both
    /// sharpen locations share one array: indices 0 and 1 are inputs, 2 is the result, as
    /// ApplySharpenShopResult writes it.
    /// </summary>
    private BaseObject[] GetItems(SlotLocation location) {
        switch (location) {
            case SlotLocation.Inventory: return inventory;
            case SlotLocation.HotInventory: return hotInventory;
            case SlotLocation.CraftGrid: return CraftController.craftGrid;
            case SlotLocation.Armor: return armors;
            case SlotLocation.Brotherhood: return brotherhoodInventory;
            case SlotLocation.MarketChest: return marketChestInventory;
            case SlotLocation.SharpenItem: return sharpenShopInventory;
            case SlotLocation.SharpenResult: return sharpenShopInventory;
            // The chest's array comes from the ChestMenu found in the scene.
            case SlotLocation.Chest: return FindObjectOfType<ChestMenu>().ChestContainer.ChestItems;
        }
        return null;
    }

    private BaseObject GetItem(InventorySlot slot) {
        if (slot.Location == SlotLocation.Weapon)
            return weapon;
        // The three furnace slots read the last selected furnace.
        FurnaceContainer furnace = FurnaceContainer.LastSelectedFurnace;
        if (slot.Location == SlotLocation.FurnaceResource) return furnace.Resource;
        if (slot.Location == SlotLocation.FurnaceFuel) return furnace.Fuel;
        if (slot.Location == SlotLocation.FurnaceResult) return furnace.Result;
        BaseObject[] items = GetItems(slot.Location);
        if (items != null)
            return items[slot.Index];
        // For other slots without an array, the item is whatever the slot's icon holds.
        return slot.SlotItem != null ? slot.SlotItem.Object : null;
    }

    /// <summary>
    /// Writes the item and keeps the HUD and dependent systems in step with it.
    /// </summary>
    private void SetItem(InventorySlot slot, BaseObject item) {
        if (slot.Location == SlotLocation.Weapon) {
            weapon = item as BaseWeapon;
            if (weapon != null)
                playerHUD.AddWeaponUI();
            else
                ClearSlotUI(slot);
            playerHUD.UpdateCharactersStats();
            return;
        }
        // Relies on the furnace locations being consecutive in SlotLocation, FurnaceResource
        // through FurnaceResult.
        if (slot.Location >= SlotLocation.FurnaceResource && slot.Location <= SlotLocation.FurnaceResult) {
            SetFurnaceItem(slot, item);
            return;
        }
        BaseObject[] items = GetItems(slot.Location);
        // Without an array only the icon is cleared; the ore exchange slot then gets the market
        // handling.
        if (items == null) {
            ClearSlotUI(slot);
            if (slot.Location == SlotLocation.OreExcange)
                SetMarketSlot(slot, item);
            return;
        }
        items[slot.Index] = item;
        if (item == null)
            ClearSlotUI(slot);
        else
            UpdateSlotUI(items, slot.Index);
        if (slot.Location == SlotLocation.CraftGrid)
            CraftController.CheckRecipe();
        if (slot.Location == SlotLocation.Armor) {
            playerHUD.UpdateCharactersStats();
            pawn.GetComponent<CombatPawn>().EquipArmor(armors);
        }
        // A reference check on the array covers both SharpenItem and SharpenResult.
        if (items == sharpenShopInventory)
            playerHUD.UpdateSharpenShop();
    }

    /// <summary>
    /// The guild's sale slot (index 0): the object is quoted; the woodshop's slot (index 1): its wood was taken.
    /// </summary>
    private void SetMarketSlot(InventorySlot slot, BaseObject item) {
        MarketManager market = MarketManager.Instance;
        // Any index but 0 only stamps LastItemPickUp with the current time and ignores the item.
        if (slot.Index != 0) {
            market.LastItemPickUp = DateTime.Now;
            return;
        }
        market.objectSale = item;
        if (item != null)
            ShowInSlot(slot, item);
        // The exchange script is told even of null, when the sale slot is emptied.
        market.ExchangeScript.ReceivedObjectToExchange(item);
    }

    // The open furnace's slots: its setters start or stop the baking, its canvas shows the result and whether it may be broken.
    private void SetFurnaceItem(InventorySlot slot, BaseObject item) {
        FurnaceContainer furnace = FurnaceContainer.LastSelectedFurnace;
        FurnaceCanvasController canvas = playerHUD.FurnanceCanvasControllerScript;
        if (slot.Location == SlotLocation.FurnaceResult) {
            furnace.Result = item;
            canvas.UpdateResult();
        } else {
            if (item == null)
                ClearSlotUI(slot);
            else
                ShowInSlot(slot, item);
            if (slot.Location == SlotLocation.FurnaceResource)
                furnace.Resource = item;
            else
                furnace.Fuel = item;
        }
        // The break check runs after every furnace slot change, result slot included.
        canvas.CheckBreakPossibility();
    }

    // A slot outside the player's arrays shows the item it holds.
    private void ShowInSlot(InventorySlot slot, BaseObject item) {
        // Reuses the slot's icon, or makes one from the HUD's prefab and gives it the slot as
        // owner.
        InventorySlotItem icon = slot.SlotItem;
        if (icon == null) {
            icon = Instantiate(playerHUD.SlotItemPrefab);
            icon.Owner = slot;
        }
        icon.Object = item;
    }

    private static void ClearSlotUI(InventorySlot slot) {
        // DestroyImmediate removes the icon at once, so a read of SlotItem later in the same call
        // finds it gone.
        if (slot.SlotItem != null)
            DestroyImmediate(slot.SlotItem.gameObject);
    }

    private void UpdateSlotUI(BaseObject[] items, int index) {
        // Before the first OnMineState there is no HUD, and the refresh is skipped.
        if (playerHUD == null)
            return;
        // The HUD method is chosen by array reference; the chest's array matches none, so it gets
        // no refresh here.
        if (items == inventory) playerHUD.AddNewInventorySlotUI(index);
        else if (items == hotInventory) playerHUD.AddHotInventoryUI(index);
        else if (items == CraftController.craftGrid) playerHUD.AddNewCraftGridSlotUI(index);
        else if (items == armors) playerHUD.AddArmorUI(index);
        else if (items == brotherhoodInventory) playerHUD.AddBrotherhoodInventoryUI(index);
        else if (items == marketChestInventory) playerHUD.AddChestInventoryUI(index);
        else if (items == sharpenShopInventory) playerHUD.AddSharpenshopInventoryUI(index);
    }

    #endregion

    #region Balance and character

    public void ChangePlayerBalance(int gold, int diamonds = 0) {
        // Both amounts are added as given, so negative values charge the player; the top panel
        // then redraws the balance.
        stats.GoldBalance += gold;
        stats.DiomondBalance += diamonds;
        TopUIpanelScript.ChangedPlayerBalance();
    }

    public void ApplyExperience(int amount) {
        // Experience never goes below 0, and the level only rises. The loop climbs while
        // experience reaches level² × 50. Example: level 1 with 250 passes 50 and 200 but not 450,
        // so it ends at level 3 and gains 2 points.
        experience = Mathf.Max(0, experience + amount);
        int newLevel = level;
        while (experience >= newLevel * newLevel * 50)
            newLevel++;
        if (newLevel > level) {
            unusedStatPoints += newLevel - level;
            level = newLevel;
            // GameManager gets the total of unspent points, not just the new ones.
            GameManager.Instance.PlayerReceivedNewLevel(unusedStatPoints);
        }
    }

    public void AssignUnussedPoints(int points) {
        // Overwrites the count rather than adding to it.
        unusedStatPoints = points;
    }

    public void EatFood(BaseFood food) {
        // Each meal adds its own HealthRestore, which PlayerStats pays out over time, and takes
        // one unit from the food's stack.
        stats.ApplyHealthRestoreMod(new HealthRestore(food.RestoreAmount, food.RestoreTime));
        food.StackSize--;
    }

    public void InitRandomStats(int maxStatLevel) {
        stats = PlayerStats.GetRandomStats(maxStatLevel);
    }

    public void InitStatsForEnemy(PlayerStats enemyStats) {
        stats = enemyStats;
    }

    public int ReturnArtifactsCount() {
        return countOfArtifacts;
    }

    public void RemoveArtifactsDueTeleport() {
        // Resets the count, then redraws the top panel's artifact image.
        countOfArtifacts = 0;
        TopUIpanelScript.UpdateArtifactsImage(countOfArtifacts);
    }

    public void ApplyPlayerLoosingDueRegenMine() {
        // Charged through ChangePlayerBalance, so the top panel redraws.
        ChangePlayerBalance(-100000);
    }

    /// <summary>
    /// Two identical weapons in the blacksmith's slots become one sharpened weapon in the result slot:
    /// the better damage plus a tenth of the native damage, up to 1.65 times the native damage.
    /// </summary>
    public void ApplyItemSharpen(GameObject source, GameObject result) {
        BaseWeapon first = sharpenShopInventory[0] as BaseWeapon;
        BaseWeapon second = sharpenShopInventory[1] as BaseWeapon;
        // The native damage comes from the resource prototype with the first weapon's ID.
        int nativeDamage = (BaseObjectResources.GetObjectByID(first.ObjectID) as BaseWeapon).Damage;
        // Clones the stronger weapon, with its own copy of the socket array, so the result shares
        // no array with its inputs.
        BaseWeapon sharpened = Instantiate(first.Damage >= second.Damage ? first : second);
        sharpened.ObjectStonesID = (int[])(first.Damage >= second.Damage ? first : second).ObjectStonesID.Clone();
        // Example: native 20, weapons at 24 and 22 give 24 + 2 = 26 under the cap of 33. Native 10
        // with 16 gives 17, cut to the cap of 16.
        sharpened.Damage = Mathf.Min(Mathf.Max(first.Damage, second.Damage) + Mathf.CeilToInt(nativeDamage * 0.1f),
            Mathf.FloorToInt(nativeDamage * 1.65f));
        ApplySharpenShopResult(source, result, null, sharpened);
    }

    /// <summary>
    /// A stone (first slot) goes into the first free socket of the item in the second slot.
    /// </summary>
    public void ApplyStoneInstallation(GameObject source, GameObject result) {
        BaseObject stone = sharpenShopInventory[0];
        BaseObject item = sharpenShopInventory[1];
        // The clone gets its own socket array before the stone's ID goes into the first socket
        // holding 0.
        BaseObject installed = Instantiate(item);
        installed.ObjectStonesID = (int[])item.ObjectStonesID.Clone();
        installed.ObjectStonesID[Array.IndexOf(installed.ObjectStonesID, 0)] = stone.ObjectID;
        BaseObject restStones = null;
        // From a stack, one stone is used and the rest stay in slot 0; a single stone leaves slot
        // 0 empty.
        if (stone.StackSize > 1) {
            restStones = stone;
            restStones.StackSize--;
        }
        ApplySharpenShopResult(source, result, restStones, installed);
    }

    private void ApplySharpenShopResult(GameObject source, GameObject result, BaseObject restOfFirst, BaseObject made) {
        // Writes all three slots directly. The source icon is destroyed only when slot 0 is left
        // empty; otherwise slot 0's icon is refreshed.
        sharpenShopInventory[0] = restOfFirst;
        sharpenShopInventory[1] = null;
        sharpenShopInventory[2] = made;
        if (restOfFirst == null)
            DestroyImmediate(source);
        else
            playerHUD.AddSharpenshopInventoryUI(0);
        // The result object passed in is always destroyed, and the HUD then shows the made item
        // through ApplySharpenResult.
        DestroyImmediate(result);
        playerHUD.ApplySharpenResult(made);
        playerHUD.UpdateSharpenShop();
    }

    #endregion

    #region Save

    public PlayerSave MakePlayerSave() {
        GameManager gameManager = GameManager.Instance;
        PlayerSave save = new PlayerSave();
        save.SavedPlayerStats = stats;
        save.SavedPlayerExperience = experience;
        save.SavedPlayerLevel = level;
        save.SavedBonusStrength = gameManager.bonusAbilityStrengthLevel;
        save.SavedPlayerName = playerName;
        save.SavedPlayerUnusedStatPoints = unusedStatPoints;
        save.inventory = SaveItems(inventory);
        save.hotInventory = SaveItems(hotInventory);
        save.craftInventory = SaveItems(CraftController.craftGrid);
        // Armour and weapon store their ObjectID as positionIndex, since ApplySaveGame loads them
        // by ID; empty armour slots stay null.
        save.SavedArmors = Array.ConvertAll(armors, x => x != null ? SaveItem(x, x.ObjectID) : null);
        save.SavedWeapon = weapon != null ? SaveItem(weapon, weapon.ObjectID) : null;
        save.TutorialStep = gameManager.tutorialStep;
        save.countOfArtifacts = countOfArtifacts;
        // Stored in ToString form, which ApplySaveGame reads back with DateTime.TryParse.
        save.swordAddTimeString = gameManager.lastSwordAddTime.ToString();
        save.possibleBattles = gameManager.possibleBattles;
        return save;
    }

    // positionIndex is the slot's index in an inventory, the object's ID for armour and weapon (as CombatManager reads them).
    private static SerializedBaseObject SaveItem(BaseObject item, int positionIndex) {
        SerializedBaseObject saved = new SerializedBaseObject();
        saved.positionIndex = positionIndex;
        saved.isStackable = item.IsStackable;
        saved.stackSize = item.StackSize;
        BaseBreakableObject breakable = item as BaseBreakableObject;
        // The strength is written only for breakable items, and the damage only for weapons.
        saved.isBreakable = breakable != null;
        if (breakable != null)
            saved.strength = breakable.Strength;
        if (item is BaseWeapon)
            saved.damage = (item as BaseWeapon).Damage;
        saved.installedStones = item.ObjectStonesID;
        return saved;
    }

    private static List<Inventory> SaveItems(BaseObject[] items) {
        // One Inventory entry per ObjectID lists that ID's objects with their slot indices.
        // Example: swords in slots 0 and 3 and a block in slot 1 give two entries, swords [0, 3]
        // and block [1].
        List<Inventory> saved = new List<Inventory>();
        for (int i = 0; i < items.Length; i++) {
            if (items[i] == null)
                continue;
            Inventory entry = saved.Find(x => x.objectID == items[i].ObjectID);
            if (entry == null) {
                entry = new Inventory();
                entry.objectID = items[i].ObjectID;
                saved.Add(entry);
            }
            entry.objects.Add(SaveItem(items[i], i));
        }
        return saved;
    }

    private static BaseObject LoadItem(int id, string save) {
        // An unknown ID gives null, so the slot loads empty.
        BaseObject original = BaseObjectResources.GetObjectByID(id);
        if (original == null)
            return null;
        SerializedBaseObject saved = new SerializedBaseObject();
        saved.Load(save);
        // A fresh instance of the prototype gets the saved fields on top; its stack size is at
        // least 1.
        BaseObject item = Instantiate(original);
        item.StackSize = Mathf.Max(1, saved.stackSize);
        if (item is BaseBreakableObject && saved.isBreakable)
            (item as BaseBreakableObject).Strength = saved.strength;
        if (item is BaseWeapon)
            (item as BaseWeapon).Damage = saved.damage;
        // Saved stones apply only when their count matches the item's SlotsCount; otherwise the
        // prototype's sockets stay.
        if (saved.installedStones != null && saved.installedStones.Length == item.SlotsCount)
            item.ObjectStonesID = saved.installedStones;
        return item;
    }

    private static void LoadItems(JSONNode saved, BaseObject[] items) {
        // Slots the save doesn't mention keep their current contents, since the array isn't
        // cleared first.
        for (int i = 0; i < saved.Count; i++) {
            for (int j = 0; j < saved[i]["objects"].Count; j++) {
                int index = saved[i]["objects"][j]["positionIndex"].AsInt;
                // Indices at or past the array's length are dropped.
                if (index < items.Length)
                    items[index] = LoadItem(saved[i]["objectID"].AsInt, saved[i]["objects"][j].ToString());
            }
        }
    }

    public void ApplySaveGame(string save) {
        GameManager gameManager = GameManager.Instance;
        // The key names must match the fields MakePlayerSave fills.
        JSONNode node = JSON.Parse(save);
        stats.Load(node["SavedPlayerStats"].ToString());
        experience = node["SavedPlayerExperience"].AsInt;
        level = Mathf.Max(1, node["SavedPlayerLevel"].AsInt);
        unusedStatPoints = node["SavedPlayerUnusedStatPoints"].AsInt;
        gameManager.bonusAbilityStrengthLevel = node["SavedBonusStrength"].AsInt;
        // Set through the property, so onPlayerNameChanged listeners hear the loaded name.
        PlayerName = node["SavedPlayerName"];
        LoadItems(node["inventory"], inventory);
        LoadItems(node["hotInventory"], hotInventory);
        LoadItems(node["craftInventory"], CraftController.craftGrid);
        // Armour goes back by its position in the saved list, with its ID read from positionIndex.
        for (int i = 0; i < armors.Length && i < node["SavedArmors"].Count; i++)
            armors[i] = LoadItem(node["SavedArmors"][i]["positionIndex"].AsInt, node["SavedArmors"][i].ToString()) as BaseArmor;
        weapon = LoadItem(node["SavedWeapon"]["positionIndex"].AsInt, node["SavedWeapon"].ToString()) as BaseWeapon;
        for (int i = 0; i < gameManager.tutorialStep.Length && i < node["TutorialStep"].Count; i++)
            gameManager.tutorialStep[i] = node["TutorialStep"][i].AsInt;
        countOfArtifacts = node["countOfArtifacts"].AsInt;
        // Parsed only when present; a failed parse leaves lastSwordAddTime at DateTime.MinValue.
        if (node["swordAddTimeString"] != null)
            DateTime.TryParse(node["swordAddTimeString"], out gameManager.lastSwordAddTime);
        gameManager.possibleBattles = node["possibleBattles"].AsInt;
        // Every filled slot of the four arrays gets its HUD icon; this needs the HUD and
        // CraftController already set up.
        foreach (BaseObject[] items in new[] { inventory, hotInventory, CraftController.craftGrid, armors })
            for (int i = 0; i < items.Length; i++)
                if (items[i] != null)
                    UpdateSlotUI(items, i);
        if (weapon != null)
            playerHUD.AddWeaponUI();
        TopUIpanelScript.UpdateArtifactsImage(countOfArtifacts);
    }

    // The market's slots the player fills (brotherhood, magic chest, blacksmith), saved with the market (MarketManager).
    public void MakeMarketSave(MarketSave save) {
        // Uses the same per-ID grouping as the player's own arrays.
        save.brotherhood = SaveItems(brotherhoodInventory);
        save.chest = SaveItems(marketChestInventory);
        save.sharpenshop = SaveItems(sharpenShopInventory);
    }

    public void ApplyMarketSave(JSONNode node) {
        // Loads into the existing arrays, so slots the save doesn't mention keep their contents.
        LoadItems(node["brotherhood"], brotherhoodInventory);
        LoadItems(node["chest"], marketChestInventory);
        LoadItems(node["sharpenshop"], sharpenShopInventory);
        // The magic chest's slots are built on the first market visit (MarketManager.OnNewBattle), from the array.
        foreach (BaseObject[] items in new[] { brotherhoodInventory, sharpenShopInventory })
            for (int i = 0; i < items.Length; i++)
                if (items[i] != null)
                    UpdateSlotUI(items, i);
    }

    #endregion
}
