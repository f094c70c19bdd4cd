using UnityEngine;
using System;
using System.Collections.Generic;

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

    public float MinutesPerItemAdd { get { return minutesPerItemAdd; } }
    public bool MarketState { get { return marketState; } set { marketState = value; } }
    public int WoodShopLevel { get { return woodShopLevel; } set { woodShopLevel = value; } }
    public DateTime LastItemPickUp { get { return lastItemPickUp; } set { lastItemPickUp = value; } }
    public DateTime LastBrotherhoodItemAddTime { get { return lastBrotherhoodItemAddTime; } set { lastBrotherhoodItemAddTime = value; } }
    public bool PortalIsActivated { get { return portalIsActivated; } set { portalIsActivated = value; } }
    public OreExcange ExchangeScript { get { return exchangeScript; } set { exchangeScript = value; } }

    public void StartedNewGame() {
        woodShopLevel = 0;
        portalIsActivated = false;
        objectSale = null;
    }

    public void OnNewBattle(Player player) {
        marketState = true;
    }

    public void CheckBrotherhoodNewObject() {
    }

    public void ClearMarketItem() {
        objectSale = null;
    }

    public void PressedTutorialArrow(int direction) {
    }

    public MarketSave MakeSaveData() {
        MarketSave save = new MarketSave();
        save.lastWoodPuckUpTimeString = lastItemPickUp.ToString();
        save.lastLowItemAddTimeString = lastBrotherhoodItemAddTime.ToString();
        save.woodshopLevel = woodShopLevel;
        save.portalIsActive = portalIsActivated;
        Player player = GameManager.Instance.LocalPlayer;
        if (player != null)
            player.MakeMarketSave(save);
        return save;
    }

    public void ApplySaveData(string save) {
        SimpleJSON.JSONNode node = SimpleJSON.JSON.Parse(save);
        if (node == null)
            return;
        DateTime.TryParse(node["lastWoodPuckUpTimeString"], out lastItemPickUp);
        DateTime.TryParse(node["lastLowItemAddTimeString"], out lastBrotherhoodItemAddTime);
        woodShopLevel = node["woodshopLevel"].AsInt;
        portalIsActivated = node["portalIsActive"].AsBool;
        Player player = GameManager.Instance.LocalPlayer;
        if (player != null)
            player.ApplyMarketSave(node);
    }
}
