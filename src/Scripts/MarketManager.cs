/*
 * Keeps the market town's state between visits and rebuilds its UI on each entry. OnNewBattle
 * renews the shop stock when the calendar day has changed, builds the magic chest once, and
 * reopens a paid portal. CheckBrotherhoodNewObject turns elapsed time into new brotherhood items.
 * MakeSaveData and ApplySaveData carry the timestamps, woodshop level, portal flag and chest slot
 * count, and hand the player's own market inventories to Player.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// An object the market offers (MarketManager.BlackMarketAddifyer, ScrollItems).
/// </summary>
[Serializable]
public class MarketItem {
    public BaseObject objectToAdd;
}

/// <summary>
/// The market town's state: shops' stock, woodshop, brotherhood, guild sale, magic chest and portal.
/// </summary>
public class MarketManager : MonoBehaviour {

    private static MarketManager _instance;
    /// <summary>
    /// Finds the scene's component on first use, or after it is destroyed, and caches it. It is
    /// null when the scene has none.
    /// </summary>
    public static MarketManager Instance {
        get {
            if (_instance == null)
                _instance = FindObjectOfType<MarketManager>();
            return _instance;
        }
    }

    public MarketItem[] BlackMarketAddifyer;
    public List<MarketItem> ScrollItems;
    [SerializeField]
    private float minutesPerItemAdd = 60f;
    [SerializeField]
    private BaseObject[] brotherhoodObjects;

    public BaseObject objectSale;
    public bool firstEnterToMarket;

    private bool marketState;
    private int woodShopLevel;
    private DateTime lastItemPickUp;
    private DateTime lastBrotherhoodItemAddTime;
    private bool portalIsActivated;
    private OreExcange exchangeScript;
    /// <summary>
    /// This timestamp is not saved, so it starts at DateTime's default, and the first entry after
    /// each start renews the stock.
    /// </summary>
    private DateTime lastMarketUpdate;
    /// <summary>
    /// Makes sure the chest HUD is built only once in this component's lifetime.
    /// </summary>
    private bool chestCreated;
    // The magic chest's open slots from the save (its lines bought for diamonds).
    private int activeChestSlots;

    public float MinutesPerItemAdd { get { return minutesPerItemAdd; } }
    public bool MarketState { get { return marketState; } set { marketState = value; } }
    public int WoodShopLevel { get { return woodShopLevel; } set { woodShopLevel = value; } }
    public DateTime LastItemPickUp { get { return lastItemPickUp; } set { lastItemPickUp = value; } }
    public DateTime LastBrotherhoodItemAddTime { get { return lastBrotherhoodItemAddTime; } set { lastBrotherhoodItemAddTime = value; } }
    public bool PortalIsActivated { get { return portalIsActivated; } set { portalIsActivated = value; } }
    public OreExcange ExchangeScript { get { return exchangeScript; } set { exchangeScript = value; } }

    /// <summary>
    /// Resets only these three fields; the timestamps and chest slots keep their values.
    /// </summary>
    public void StartedNewGame() {
        woodShopLevel = 0;
        portalIsActivated = false;
        objectSale = null;
    }

    /// <summary>
    /// Entering the market: the shops' stock (new every day), the brotherhood's new items, once, the magic chest's slots,
    /// and the conductor's portal while it is paid.
    /// </summary>
    public void OnNewBattle(Player player) {
        marketState = true;
        CanvasController hud = player.PlayerHUD;
        // Only the date is compared. A last update at 23:59 followed by an entry at 00:01 renews
        // the stock, while two entries on the same day do not.
        bool neededUpdate = lastMarketUpdate.Date != DateTime.Now.Date;
        lastMarketUpdate = DateTime.Now;
        hud.UpdateItemsInMarket(neededUpdate);
        if (!chestCreated) {
            chestCreated = true;
            // The slot count from the save wins when it is positive; otherwise the HUD's current
            // count is used.
            hud.CreateChestHUD(activeChestSlots > 0 ? activeChestSlots : hud.ActiveChestSlotsCount);
            // An item gets UI only when it is occupied and its slot lies below both the inventory
            // length and the HUD's active count.
            for (int i = 0; i < player.MarketChestInventory.Length && i < hud.ActiveChestSlotsCount; i++)
                if (player.MarketChestInventory[i] != null)
                    hud.AddChestInventoryUI(i);
        }
        if (portalIsActivated)
            GameObject.FindGameObjectWithTag("MarketConductor").GetComponent<PortalActivator>().ActivatePortal();
    }

    /// <summary>
    /// One new brotherhood item for every MinutesPerItemAdd passed since the last one, into the free brotherhood slots.
    /// </summary>
    public void CheckBrotherhoodNewObject() {
        Player player = GameManager.Instance.LocalPlayer;
        if (player == null || brotherhoodObjects.Length == 0)
            return;
        // For example, 150 minutes since the last add at 60 minutes per item gives floor(2.5) = 2
        // items.
        int newItems = Mathf.FloorToInt((float)(DateTime.Now - lastBrotherhoodItemAddTime).TotalMinutes / minutesPerItemAdd);
        if (newItems <= 0)
            return;
        // The timestamp moves on by whole intervals only, so 150 minutes keeps the leftover 30
        // toward the next item. It moves on even when fewer slots are free, so items beyond the
        // free slots are not kept for later.
        lastBrotherhoodItemAddTime = lastBrotherhoodItemAddTime.AddMinutes(newItems * minutesPerItemAdd);
        BaseObject[] items = player.BrotherhoodInventory;
        for (int i = 0; i < items.Length && newItems > 0; i++) {
            if (items[i] == null) {
                // Each item is a fresh copy of a randomly chosen template; the integer Range
                // excludes its upper bound.
                items[i] = Instantiate(brotherhoodObjects[UnityEngine.Random.Range(0, brotherhoodObjects.Length)]);
                player.PlayerHUD.AddBrotherhoodInventoryUI(i);
                newItems--;
            }
        }
    }

    public void ClearMarketItem() {
        objectSale = null;
    }

    /// <summary>
    /// The market tutorial's arrows: the camera goes to the character left (-1) or right (1) of the nearest one.
    /// </summary>
    public void PressedTutorialArrow(int direction) {
        // Views are sorted by name, so left and right follow name order. Clamping keeps the camera
        // at the first or last view: with three views, going right from index 2 stays at 2.
        GameObject[] views = GameObject.FindGameObjectsWithTag("CameraView").OrderBy(v => v.name).ToArray();
        if (views.Length == 0)
            return;
        Transform cam = Camera.main.transform;
        int nearest = 0;
        for (int i = 1; i < views.Length; i++)
            if (Vector3.Distance(cam.position, views[i].transform.position) < Vector3.Distance(cam.position, views[nearest].transform.position))
                nearest = i;
        int index = Mathf.Clamp(nearest + direction, 0, views.Length - 1);
        cam.position = views[index].transform.position;
        cam.rotation = views[index].transform.rotation;
    }

    public MarketSave MakeSaveData() {
        MarketSave save = new MarketSave();
        // The dates are written in the current culture's format and read back by DateTime.TryParse
        // in ApplySaveData.
        save.lastWoodPuckUpTimeString = lastItemPickUp.ToString();
        save.lastLowItemAddTimeString = lastBrotherhoodItemAddTime.ToString();
        save.woodshopLevel = woodShopLevel;
        save.portalIsActive = portalIsActivated;
        Player player = GameManager.Instance.LocalPlayer;
        if (player != null) {
            // The saved chest slot count comes back as activeChestSlots, which OnNewBattle uses
            // when it builds the chest.
            save.activeMarketSlotsCount = player.PlayerHUD.ActiveChestSlotsCount;
            player.MakeMarketSave(save);
        }
        return save;
    }

    public void ApplySaveData(string save) {
        SimpleJSON.JSONNode node = SimpleJSON.JSON.Parse(save);
        // A null parse result leaves all the state as it is.
        if (node == null)
            return;
        // A date that fails to parse becomes DateTime.MinValue. The brotherhood then counts a huge
        // elapsed time and fills every free slot on its next check.
        DateTime.TryParse(node["lastWoodPuckUpTimeString"], out lastItemPickUp);
        DateTime.TryParse(node["lastLowItemAddTimeString"], out lastBrotherhoodItemAddTime);
        // Missing keys read as 0 or false.
        woodShopLevel = node["woodshopLevel"].AsInt;
        portalIsActivated = node["portalIsActive"].AsBool;
        activeChestSlots = node["activeMarketSlotsCount"].AsInt;
        Player player = GameManager.Instance.LocalPlayer;
        if (player != null)
            player.ApplyMarketSave(node);
    }
}
