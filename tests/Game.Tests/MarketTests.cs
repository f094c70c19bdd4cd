using System;
using System.Linq;
using System.Reflection;
using CyroNor.MessageServer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The market town.
public class MarketTests
{
    const string Hud = "PlayerHUD(Clone)/";
    /// <summary>
    /// The path is wrapped in quotes because it contains spaces, so a command line keeps it as one
    /// argument. {0} is the slot index. Callers that pass it to GameObject.Find trim the quotes off
    /// first.
    /// </summary>
    const string Inv = "\"" + Hud + "Inventory/Inventory Panel/Inventory Scroll/Inventory Slot {0}/InventorySlotItem(Clone)\"";
    static Player P => GameManager.Instance.LocalPlayer;
    static MarketManager M => MarketManager.Instance;

    // A new game taken to the market, the camera snapped to the dealer.
    static TestGame InMarket()
    {
        var game = TestGame.NewGame();
        game.ToMarket();
        return game;
    }

    /// <summary>
    /// Throws if the object or its Text is missing, so a wrong path fails the test at this line.
    /// </summary>
    static string Text(string path) => GameObject.Find(path).GetComponent<Text>().text;
    static BaseObject Item(int id) => BaseObjectResources.GetObjectByID(id);

    // Side menu → market (tutorial 3, camera snaps to a character with its banner); the top panel's mine, market and
    // battle buttons and the side menu travel on; back in the mine the characters can't be reached.
    [Fact]
    public void SideMenuAndTopPanelTravelToTheMarketAndBack()
    {
        var game = InMarket();
        Assert.Equal(GameState.Market, GameManager.Instance.State);
        Assert.Equal(1, GameManager.Instance.tutorialStep[3]);
        // Vec3Near counts positions within 0.2 as equal, so a camera still settling passes.
        Assert.Equal(GameObject.Find("CameraView2").transform.position, Camera.main.transform.position, new Vec3Near());
        Assert.Equal("Продавец", Text(Hud + "MarketBanners/LeftTopBanner/Name"));

        game.Run("click TopPanel(Clone)/MineButton", "wait 5");
        Assert.Equal(GameState.Mine, GameManager.Instance.State);
        Assert.True(GameManager.Instance.currentMine.gameObject.activeSelf);
        // In the mine the market characters' objects are not found at all.
        Assert.Null(GameObject.Find(Hud + "MarketBanners/Dealer"));

        game.Run("click TopPanel(Clone)/MarketButton", "wait 5");
        Assert.Equal(GameState.Market, GameManager.Instance.State);
        game.Run("click " + Hud + "SideMenu/MineMarketButton", "wait 5", "click TopPanel(Clone)/BattleButton", "wait 2");
        Assert.Equal(GameState.Mine, GameManager.Instance.State);
        Assert.Equal("Противник не найден. Провести тренировку?", Text(Hud + "NotificationWindow/Text"));
    }

    // 7 simple and 5 rare items; buying for gold adds the item, lowers the gold and marks it sold; too little gold, no room.
    [Fact]
    public void MarketSellsItsStockForGold()
    {
        var game = InMarket();
        game.Run("click " + Hud + "MarketBanners/Dealer");
        // The dealer's voice line.
        Assert.StartsWith("DealerVoice", GameObject.Find(Hud + "MarketBanners/Dealer").GetComponent<AudioSource>().clip.name);
        // Quoted for command use and trimmed for GameObject.Find, like Inv.
        string slot = "\"" + Hud + "MarketCanvas/MarketItemsPanel/MarketScroll/Market Slot {0}\"";
        MarketSlotItem[] items = Enumerable.Range(0, 12)
            .Select(i => GameObject.Find(string.Format(slot, i).Trim('"')).GetComponentInChildren<MarketSlotItem>()).ToArray();
        Assert.All(items.Take(7), i => Assert.Equal(BaseObject.Rarity.Simple, i.Object.objectRarity));
        Assert.All(items.Skip(7), i => Assert.Equal(BaseObject.Rarity.Rare, i.Object.objectRarity));

        // A new game starts with 50 gold (see the balance check below), so only an item priced at
        // most 50 can be bought.
        int cheap = Array.FindIndex(items, i => i.Price <= 50);
        BaseObject bought = items[cheap].Object;
        game.Run("click " + string.Format(slot, cheap), "click PurchaseCanvas(Clone)/Window/AcceptButton");
        Assert.Equal(bought.ObjectID, P.Inventory[0].ObjectID);
        // Starting gold 50 minus the price. For example, a 30-gold item leaves 20.
        Assert.Equal(50 - bought.ObjectGoldPrice, P.Stats.GoldBalance);
        Assert.Equal("Продано", Text(string.Format(slot, cheap).Trim('"') + "/MarketSlotItem(Clone)/Price"));

        // Slot 11 is the last rare slot. After the first purchase the remaining gold is below its
        // price.
        game.Run("click " + string.Format(slot, 11), "click PurchaseCanvas(Clone)/Window/AcceptButton");
        Assert.Equal("Нужно больше золота!", Text("PurchaseCanvas(Clone)/Window/Result"));
        game.Run("click PurchaseCanvas(Clone)/Window/CloseButton");

        P.ChangePlayerBalance(10000);
        // Fills every free slot: AddNewItem returns false once nothing more fits. The added 10000
        // gold makes room, not gold, the reason for the refusal.
        while (P.AddNewItem(Item(130))) { }
        game.Run("click " + string.Format(slot, 11), "click PurchaseCanvas(Clone)/Window/AcceptButton");
        Assert.Equal("Нет свободного места.", Text("PurchaseCanvas(Clone)/Window/Result"));
    }

    // Every item of a pool is offered, the first too (here the pool holds just as many rare items as there are
    // slots); a new day's restock puts one scroll in each of the blacksmith's slots, in place of the day before's, also with more
    // scrolls than slots.
    [Fact]
    public void RestockOffersThePoolsFirstItemAndReplacesTheScrolls()
    {
        var game = TestGame.NewGame();
        // Cutting the rare pool to 5 matches the 5 rare slots (7 to 11). Every pool item, the
        // first included, must then appear.
        var rare = GameManager.Instance._rareObjects = GameManager.Instance._rareObjects.Take(5).ToList();
        game.ToMarket();
        game.Run("click " + Hud + "MarketBanners/Dealer");
        Assert.Equal(rare.Select(o => o.ObjectID).OrderBy(id => id), Enumerable.Range(7, 5).Select(i => GameObject.Find(Hud
            + "MarketCanvas/MarketItemsPanel/MarketScroll/Market Slot " + i).GetComponentInChildren<MarketSlotItem>().Object.ObjectID).OrderBy(id => id));

        // The private restock time is set a day back, so the next market visit counts as a new
        // day.
        typeof(MarketManager).GetField("lastMarketUpdate", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(M, DateTime.Now.AddDays(-1));
        M.ScrollItems.AddRange(Enumerable.Repeat(M.ScrollItems[0], 10));   // more scrolls than the blacksmith's 12 slots
        game.Run("click TopPanel(Clone)/MineButton", "wait 5");
        game.ToMarket();
        game.Run("click " + Hud + "MarketBanners/Blacksmith", "click " + Hud + "Tabs/RightTab");
        // Each of the first 12 blacksmith slots holds exactly one item. A stacked or left-over
        // scroll would fail Assert.Single.
        Assert.All(GameObject.Find(Hud + "BlacksmithShop/BlacksmithPanel/BlacksmithScroll").transform.Cast<Transform>().Take(12),
            s => Assert.Single(s.GetComponentsInChildren<MarketSlotItem>()));
    }

    // The blacksmith's scrolls are sold for gold; the black market (server connection): its six packs, the ability item
    // and five legendary items.
    [Fact]
    public void BlacksmithSellsScrollsAndBlackMarketListsPacksAbilityAndLegendaryItems()
    {
        var game = InMarket();
        // 50 starting gold plus 100 gives 150. The check below expects 50, so this scroll costs
        // 100.
        P.ChangePlayerBalance(100);
        game.Run("click " + Hud + "MarketBanners/Blacksmith", "click " + Hud + "Tabs/RightTab");
        Assert.All(GameObject.Find(Hud + "BlacksmithShop").GetComponentsInChildren<MarketSlotItem>(), s => Assert.True(s.Object.ObjectGoldPrice > 0));
        game.Run("click " + Hud + "BlacksmithShop/BlacksmithPanel/BlacksmithScroll/BlacksmithSlot2", "click PurchaseCanvas(Clone)/Window/AcceptButton");
        Assert.Equal(350, P.Inventory[0].ObjectID);
        Assert.Equal(50, P.Stats.GoldBalance);

        game.Run("click " + Hud + "MarketBanners/Dealer", "click " + Hud + "Tabs/RightTab");
        MarketSlotItem[] items = GameObject.Find(Hud + "MarketCanvas/BlackMarketItemsPanel/BlackMarketScroll")
            .GetComponentsInChildren<MarketSlotItem>();
        // Pinned in display order: the six packs, then the ability item.
        Assert.Equal(new[] { 201, 202, 203, 204, 210, 211, 206 }, items.Take(7).Select(i => i.Object.ObjectID));
        Assert.All(items.Skip(7), i => Assert.Equal(BaseObject.Rarity.Legendary, i.Object.objectRarity));
        // The five legendary slots never repeat an item.
        Assert.Equal(5, items.Skip(7).Select(i => i.Object.ObjectID).Distinct().Count());
    }

    // The stats panel's reset is bought for diamonds: too few are refused; with enough the points come back and the server takes the price.
    [Fact]
    public void StatsResetIsBoughtForDiamonds()
    {
        var game = TestGame.NewGame();
        P.Stats.Power = 3;
        string reset = "click " + Hud + "CharacterBase/Stats/StatsDistribute/Reset", accept = "click PurchaseCanvas(Clone)/Window/AcceptButton";
        game.Run("click " + Hud + "InventoryButton", "click " + Hud + "Tabs/RightTab", "click " + Hud + "CharacterBase/Stats/SkillsButton", reset, accept, "wait 0.5");
        Assert.Equal("Нужно больше черепов!", Text("PurchaseCanvas(Clone)/Window/Result"));

        // The diamonds are granted through the server, not on the local player. The check below
        // expects 10 of these 40 to remain.
        MessageServer.SendDiamonds(ServerTests.PlayerId(game), 40, false);
        game.Run("click PurchaseCanvas(Clone)/Window/CloseButton", reset, accept, "wait 0.5");
        // Power 3 drops back to 1, and the 2 points above it return as unused points.
        Assert.Equal(1, P.Stats.Power);
        Assert.Equal(2, P.UnusedStatPoints);
        Assert.Equal(10, MessageServer.Load(ServerTests.PlayerId(game)).Diamonds);
    }

    // An ore in the guild's sale slot is quoted, then sold for gold.
    [Fact]
    public void GuildBuysTheOreInItsSaleSlot()
    {
        var game = InMarket();
        BaseObject ore = UnityEngine.Object.Instantiate(Item(4));
        ore.StackSize = 3;
        P.AddNewItem(ore);
        game.Run("click " + Hud + "MarketBanners/Brotherhood",
            "drag " + string.Format(Inv, 0) + " " + Hud + "GuildPanel/SaleOreScroll/SaleSlot");
        // Three ores are quoted at 45, which is 15 each. Moving them out of the inventory happens
        // at the drag, before any sale.
        Assert.Equal("45", Text(Hud + "GuildPanel/Price"));
        Assert.Null(P.Inventory[0]);

        game.Run("click " + Hud + "GuildPanel/ApplyButton");
        // 50 starting gold plus the 45 quoted.
        Assert.Equal(95, P.Stats.GoldBalance);
        // The sale slot is emptied both in the manager and in the UI.
        Assert.Null(M.objectSale);
        Assert.Equal(0, GameObject.Find(Hud + "GuildPanel/SaleOreScroll/SaleSlot").transform.childCount);
    }

    // The woodshop gives one wood per 120 minutes since the last pick-up; upgrading costs gold.
    [Fact]
    public void WoodshopGivesAccruedWoodAndUpgrades()
    {
        var game = InMarket();
        // 250 minutes at 120 per wood gives 2 wood.
        M.LastItemPickUp = DateTime.Now.AddMinutes(-250);
        game.Run("click " + Hud + "MarketBanners/Brotherhood",
            "drag " + Hud + "GuildPanel/WoodShop/Slot/InventorySlotItem(Clone) \"" + Hud + "Inventory/Inventory Panel/Inventory Scroll/Inventory Slot 0\"");
        Assert.Equal(120, P.Inventory[0].ObjectID);
        Assert.Equal(2, P.Inventory[0].StackSize);
        // The pick-up time is reset to now. The 10 minutes left over from 250 are not carried
        // forward.
        Assert.True((DateTime.Now - M.LastItemPickUp).TotalMinutes < 1);

        // 5050 gold in total. 50 remaining means the upgrade cost 5000.
        P.ChangePlayerBalance(5000);
        game.Run("click " + Hud + "GuildPanel/WoodShop/UpgradeButton", "click PurchaseCanvas(Clone)/Window/AcceptButton");
        Assert.Equal(1, M.WoodShopLevel);
        Assert.Equal(50, P.Stats.GoldBalance);
        // WoodShopLevel 1 is displayed as level 2.
        Assert.Equal("Уровень 2 (до 20 дерева)", Text(Hud + "GuildPanel/WoodShop/Level"));
    }

    // Wood is refused by both slots; ingots, furnaces and bread show no sockets; two identical swords sharpen into
    // a stronger one; a stone goes into a free socket.
    [Fact]
    public void BlacksmithSharpensSwordsAndInstallsStones()
    {
        var game = InMarket();
        // Added in this order, they fill inventory slots 0 to 6.
        foreach (int id in new[] { 130, 130, 131, 120, 40, 7, 80 })
            P.AddNewItem(Item(id));
        string top = " " + Hud + "BlacksmithSharpen/Top", bottom = " " + Hud + "BlacksmithSharpen/Bottom";
        // Slot 3 holds the wood. Both drags must leave it where it is.
        game.Run("click " + Hud + "MarketBanners/Blacksmith", "drag " + string.Format(Inv, 3) + top, "drag " + string.Format(Inv, 3) + bottom);
        Assert.Equal(120, P.Inventory[3].ObjectID);
        // Slots 4 to 6 show no Stone0 socket child.
        Assert.All(new[] { 4, 5, 6 }, i => Assert.Null(GameObject.Find(string.Format(Inv, i).Trim('"') + "/Stone0")));
        game.Run("drag " + string.Format(Inv, 0) + top, "drag " + string.Format(Inv, 1) + bottom,
            "click " + Hud + "BlacksmithSharpen/SharpenButton");
        // The sharpened result sits at index 2 of the sharpen inventory, and the input at index 0
        // is consumed.
        var sword = (BaseWeapon)P.SharpenShopInventory[2];
        Assert.Equal(11, sword.Damage);
        Assert.Null(P.SharpenShopInventory[0]);
        Assert.NotNull(GameObject.Find(Hud + "BlacksmithSharpen/Result/InventorySlotItem(Clone)"));

        // The sword goes back to inventory slot 0. Slot 2 still holds the item added third, which
        // goes on top.
        game.Run("drag " + Hud + "BlacksmithSharpen/Result/InventorySlotItem(Clone) \"" + Hud + "Inventory/Inventory Panel/Inventory Scroll/Inventory Slot 0\"",
            "drag " + string.Format(Inv, 2) + top, "drag " + string.Format(Inv, 0) + bottom,
            "click " + Hud + "BlacksmithSharpen/SharpenButton");
        Assert.Equal(new[] { 131, 0, 0 }, P.SharpenShopInventory[2].ObjectStonesID);
        // Installing a stone leaves the sharpened damage at 11.
        Assert.Equal(11, ((BaseWeapon)P.SharpenShopInventory[2]).Damage);
    }

    // One brotherhood item for every MinutesPerItemAdd since the last one.
    [Fact]
    public void BrotherhoodAddsItemsOverTime()
    {
        var game = InMarket();
        Assert.Single(P.BrotherhoodInventory, i => i != null);  // a new game's clock starts one period back
        // 3.5 periods add 3 items, one per whole period, on top of the one already there, giving
        // 4.
        M.LastBrotherhoodItemAddTime = DateTime.Now.AddMinutes(-3.5 * M.MinutesPerItemAdd);
        game.Run("click " + Hud + "MarketBanners/Brotherhood", "click " + Hud + "Tabs/RightTab");
        Assert.Equal(4, P.BrotherhoodInventory.Count(i => i != null));
        Assert.Equal(4, GameObject.Find(Hud + "BrotherhoodPanel/BrotherhoodScroll").GetComponentsInChildren<InventorySlotItem>().Length);
        // Reopening the tab must not add items for the same elapsed time twice.
        game.Run("click " + Hud + "Tabs/LeftTab", "click " + Hud + "Tabs/RightTab");
        Assert.Equal(4, P.BrotherhoodInventory.Count(i => i != null));
    }

    // An item dragged into the magic chest is kept there, across a save; the next line is offered for diamonds.
    [Fact]
    public void MagicChestStoresItemsAndOffersALine()
    {
        var game = InMarket();
        P.AddNewItem(Item(131));
        game.Run("click " + Hud + "MarketBanners/Chest",
            "drag " + string.Format(Inv, 0) + " " + Hud + "MagicChest/ChestItemsPanel/ChestScroll/ChestSlot0");
        Assert.Equal(131, P.MarketChestInventory[0].ObjectID);
        Assert.Null(P.Inventory[0]);

        // The game is quit from the mine, so the chest must survive a save and a relaunch.
        game.Run("click " + Hud + "SideMenu/MineMarketButton", "wait 5", "quit");
        game.Relaunch();
        game.Run("wait 3");
        game.ToMarket();
        game.Run("click " + Hud + "MarketBanners/Chest");
        Assert.Equal(131, GameObject.Find(Hud + "MagicChest/ChestItemsPanel/ChestScroll/ChestSlot0").GetComponentInChildren<InventorySlotItem>().Object.ObjectID);

        game.Run("click " + Hud + "MagicChest/ChestItemsPanel/ChestScroll/ChestSlot29/ActivateLineButton(Clone)");
        Assert.Equal("50", Text("PurchaseCanvas(Clone)/Window/Product/Price"));
    }

    // With 3 artifacts, the level and the gold the portal opens; declined, it is there again on the next visit after a load,
    // uncharged, and teleports to the next biome's new mine; regenerating costs 100000.
    [Fact]
    public void ConductorTeleportsToTheNextBiomeAndRegeneratesTheMine()
    {
        var game = InMarket();
        // Without the artifacts, level and gold, the warp button leaves the portal inactive.
        game.Run("click " + Hud + "MarketBanners/Conductor", "click " + Hud + "ConductorTeleport/WarpButton");
        Assert.False(M.PortalIsActivated);

        // countOfArtifacts is private and set by reflection. Collecting 3 through chests would
        // take far longer.
        typeof(Player).GetField("countOfArtifacts", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(P, 3);
        P.ApplyExperience(1000);
        // 50 plus 150 is 200, and the balance of 0 after the warp shows all 200 were charged.
        P.ChangePlayerBalance(150);
        game.Run("click " + Hud + "Tabs/BigButtonPanel", "click " + Hud + "MarketBanners/Conductor",
            "click " + Hud + "ConductorTeleport/WarpButton");
        Assert.True(GameObject.Find("Conductor/Portal").activeSelf);
        Assert.Equal(0, P.CountOfArtifacts);
        Assert.Equal(0, P.Stats.GoldBalance);

        game.Run("click " + Hud + "AcceptTeleportWindow/DeclineButton", "quit");
        game.Relaunch();
        game.Run("wait 3", "click " + Hud + "SideMenu/MineMarketButton", "wait 5");
        Assert.NotNull(GameObject.Find("Conductor/Portal"));
        // The portal found again after the load charges nothing more.
        Assert.Equal(0, P.Stats.GoldBalance);
        game.Run("click " + Hud + "AcceptTeleportWindow/AcceptButton", "wait 40");
        Assert.Equal(GameState.Mine, GameManager.Instance.State);
        Assert.Equal(1, GameManager.Instance.currentMine.mineNumber);
        Assert.True(GameManager.Instance.currentMine.blocksInMine.Count > 1500);

        P.ChangePlayerBalance(100000);
        Mine old = GameManager.Instance.currentMine;
        game.ToMarket();
        game.Run("click " + Hud + "MarketBanners/Conductor", "click " + Hud + "Tabs/RightTab",
            "click " + Hud + "ConductorMineRestart/RegenerateButton", "wait 40");
        Assert.Equal(0, P.Stats.GoldBalance);
        // Unity's bool conversion is false for a destroyed object, so the old mine was destroyed,
        // not reused.
        Assert.False(old);
        Assert.True(GameManager.Instance.currentMine.blocksInMine.Count > 1500);
    }

    // The claimed daily bonus chest stands in front of the mine's top row: a hold on it opens it.
    [Fact]
    public void DailyBonusChestOpensInFrontOfTheMine()
    {
        var game = TestGame.NewGame();
        game.Run("click DailyBonus(Clone)/ClaimButton", "wait 0.5", "hold 0 0 -1 0.5");
        Assert.NotNull(GameObject.Find("ChestMenu(Clone)"));
    }

    class Vec3Near : System.Collections.Generic.IEqualityComparer<Vector3>
    {
        public bool Equals(Vector3 a, Vector3 b) => Vector3.Distance(a, b) < 0.2f;
        /// <summary>
        /// All vectors hash alike, because near-equality isn't transitive and no coordinate-based
        /// hash could agree with Equals.
        /// </summary>
        public int GetHashCode(Vector3 v) => 0;
    }
}
