/*
 * Market wood shop that makes one wood every 120 minutes since MarketManager.LastItemPickUp, up to
 * its level's capacity. Each time the shop is enabled, UpdateWoodshopData reads the level, updates
 * the upgrade UI, and puts the whole accumulated stack into SlotObject. UpgradeWorkshop sells the
 * upgrade through the HUD buy flow, and BoughtUpgrade raises the level and refreshes.
 */
using UnityEngine.UI;
using UnityEngine;

public class WoodShop : MonoBehaviour
{
    private MarketManager marketManagerScript;
    [SerializeField]
    private BaseObject woodPref;
    [SerializeField]
    private InventorySlot SlotObject;
    [SerializeField]
    private InventorySlotItem woodshopSlotItem;

    public Text woodshopLevelText;

    public Text upgradePriceDescriptionText;

    /// <summary>
    /// Maximum stored wood for level indices 0, 1 and 2.
    /// </summary>
    private int[] woodShopCapacity = {5, 20, 60};

    /// <summary>
    /// Cost to upgrade from a level index; only indices 0 and 1 are reached, because upgrading
    /// stops at 2.
    /// </summary>
    private int[] upgradeToNextLevelPrice = { 5000, 25000, 100000 };

    private int workShopLevel;

    private BaseObject workshopUpdatePrefab;

    [SerializeField]
    private GameObject upgradeButton;

    [SerializeField]
    private Text upgradePriceText;

    [SerializeField]
    private Slider stockFillSlider;

    [SerializeField]
    private InventorySlot woodShopSlot;

    //time in minutes for item to appear
    private int minutesPerWoodProducing = 120;

    private Player localPlayer;
    /// <summary>
    /// Fetched from GameManager on first access while still null.
    /// </summary>
    public Player LocalPlayer
    {
        get
        {
            if (localPlayer == null)
            {
                localPlayer = GameManager.Instance.LocalPlayer;
            }
            return localPlayer;
        }
    }

    // Use this for initialization
    void Start()
    {
        marketManagerScript = GameManager.Instance.gameObject.GetComponent<MarketManager>();
        localPlayer = GameManager.Instance.LocalPlayer;
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void UpdateWoodshopData()
    {
        // OnEnable can run before Start, so the manager is looked up here as well.
        if(marketManagerScript == null)
        {
            marketManagerScript = GameManager.Instance.gameObject.GetComponent<MarketManager>();
        }

        if (marketManagerScript != null)
        {
            int woodShopCapacityAmount = 0;
            workShopLevel = marketManagerScript.WoodShopLevel;
            // For a level past the table, capacity stays 0 and the level UI is left as it was.
            if (workShopLevel < woodShopCapacity.Length)
            {
                upgradeButton.SetActive(true);

                woodShopCapacityAmount = woodShopCapacity[workShopLevel];

                woodshopLevelText.text = string.Format("Уровень {0} (до {1} дерева)", workShopLevel + 1, woodShopCapacityAmount);

                // Level index 2 hides the button and shows the fully-upgraded text; lower levels
                // show the next price.
                if (workShopLevel < 2)
                {
                    upgradePriceText.text = "" + upgradeToNextLevelPrice[workShopLevel];
                }
                else
                {
                    upgradeButton.SetActive(false);
                    upgradePriceDescriptionText.text = "Максимально улучшено.";
                }
            }

            System.DateTime receivedTime = marketManagerScript.LastItemPickUp;
            if (receivedTime.Day > 100)
            {
                UnityEngine.Debug.Log("Ошибка оценки времени");
                receivedTime = System.DateTime.Now;
            }
            System.DateTime now = System.DateTime.Now;
            System.TimeSpan timeSpan = now.Subtract(receivedTime);
            double passedMinutes = timeSpan.TotalMinutes;
            UnityEngine.Debug.Log("passedMinutes " + passedMinutes);
            // Whole production periods only, for example 300 minutes gives floor(300/120) = 2
            // wood.
            int extractedItens = Mathf.FloorToInt((float)passedMinutes / minutesPerWoodProducing);
            if (extractedItens > 0)
            { 
                int takenItemsAmount = 0;
                // The count is capped at capacity, for example 700 minutes at level 0 gives 5, not
                // 5.83.
                if (extractedItens <= woodShopCapacityAmount)
                {
                    takenItemsAmount = extractedItens;
                }
                else
                {
                    takenItemsAmount = woodShopCapacityAmount;
                }
                AssignWood(takenItemsAmount);
                //отображение слайдера
                float stockSliderPosition = (float)takenItemsAmount / (float)woodShopCapacityAmount;
                // Fill ratio of the stock, for example 2 of 20 gives 0.1.
                stockFillSlider.GetComponent<Slider>().value = stockSliderPosition;
            }
            else
            {
                stockFillSlider.GetComponent<Slider>().value = 0f;
            }
        }
    }
    void AssignWood(int amount)
    {
        // Any previous stack is removed, so the slot holds the full accumulated amount rather than
        // adding to it; Destroy takes effect at the end of the frame.
        if (SlotObject.transform.childCount > 0)
        {
            foreach (Transform child in SlotObject.transform)
            {
                Destroy(child.gameObject);
            }
        }

        UnityEngine.Debug.Log("Assign wood quantity " + amount);
        InventorySlotItem item = Instantiate(woodshopSlotItem);
        // The new wood stack cannot be divided.
        item.canDivide = false;
        BaseObject newWoodItem = Instantiate(woodPref);
        newWoodItem.StackSize = amount;
        item.Object = newWoodItem;
        item.Owner = SlotObject;
    }

    private void OnEnable()
    {
        MonoBehaviour.print("Woodshop script was enabled");
        UpdateWoodshopData();
    }

    public void UpgradeWorkshop()
    {
        if(workShopLevel < 2)
        {
            UnityEngine.Debug.Log("Upgrade woodshop");
            // The upgrade item is found once, as the special object with ObjectID 103; if there
            // are several, the last one wins.
            if (workshopUpdatePrefab == null)
            {
                var specialObjects = GameManager.Instance._specialObjects;
                for (int i = 0; i < specialObjects.Count; i++)
                {
                    if (specialObjects[i].ObjectID == 103)
                    {
                        workshopUpdatePrefab = specialObjects[i];
                    }
                }
            }
            BaseObject itemToUpgrade = Instantiate(workshopUpdatePrefab);
            // The sale price is taken from the current level before the player buys it.
            int itemNewPrice = upgradeToNextLevelPrice[workShopLevel];
            itemToUpgrade.AssignNewCost(true, itemNewPrice);

            if (LocalPlayer != null)
            {
                GameManager.Instance.LocalPlayer.PlayerHUD.PressedBuyItem(itemToUpgrade, null);
            }
        }
    }

    public void BoughtUpgrade()
    {
        //увеличить рабочий уровень на 1
        if(marketManagerScript.WoodShopLevel > 2)
        {
            marketManagerScript.WoodShopLevel = 2;
        }
        else
        {
            marketManagerScript.WoodShopLevel++;
        }
        UpdateWoodshopData();
    }
}
