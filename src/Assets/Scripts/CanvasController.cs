/*
 * Builds and drives a persistent Unity HUD canvas that shows the player's item arrays as slot
 * views and switches shop, crafting and chest panels on and off. Awake finds the named child
 * panels, and later Init(player) runs CreateHUD, which instantiates slot prefabs sized from the
 * player's arrays so that slot index i mirrors array entry i. After that, the Add...UI methods
 * rebuild the view of a single slot after its array entry changes. DisplayPanels and
 * DeactivateAllWindows open one window by integer code and close the others. Items can be split in
 * two ways: through a divider popup, or through a multi-tap mode that moves one unit per tapped
 * slot. Market refreshes pick random pool objects without repeats by recording the indexes they
 * have taken.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class CanvasController : MonoBehaviour {

    /// <summary>
    /// Set by Init or InitCharacterStatsPanel. CreateHUD does nothing while this is null, and most
    /// Add...UI methods read their arrays from it.
    /// </summary>
    private Player player;

    [SerializeField]
    private CharacterPanel characterStatsPanel;

    [SerializeField]
    protected InventorySlot slotPrefab;

    [SerializeField]
    protected InventorySlot hotSlotPrefab;

    [SerializeField]
    protected InventorySlotItem slotItemPrefab;
    /// <summary>
    /// Read-only access for other scripts that need to instantiate the same item-view prefab this
    /// controller uses.
    /// </summary>
    public InventorySlotItem SlotItemPrefab { get { return slotItemPrefab; } }

    /// <summary>
    /// These panel references are found by child name in InitHUD rather than assigned in the
    /// inspector.
    /// </summary>
    protected GameObject Inventory;
    protected GameObject HotInventory;
    protected GameObject Character;
    protected GameObject Craft;

    protected GameObject CraftButton;
    protected GameObject CharacterButton;

    /// <summary>
    /// Built in CreateHUD with the same length as player.Inventory, so slot i always shows
    /// player.Inventory[i].
    /// </summary>
    private InventorySlot[] inventorySlots;
    private InventorySlot[] craftSlots;
    private InventorySlot[] hotInventorySlots;
    /// <summary>
    /// Found by InitHUD under Craft/CraftResult. UpdateCraftResultSlot puts a view of the craftable
    /// object here or removes it.
    /// </summary>
    public InventorySlot craftResultSlot;

    /// <summary>
    /// Filled in InitHUD in the order Helmet, Cuirass, Pants, Boots. Indexes must match
    /// player.Armors, because AddArmorUI and CreateHUD use the same index for both arrays.
    /// </summary>
    private InventorySlot[] armorSlots;
    private InventorySlot weaponSlot;

    [SerializeField]
    private TabsController tabsControllerScript;
    public SideMenuSlider sliderScript;

    private FurnaceCanvasController furnanceCanvasControllerScript;
    /// <summary>
    /// Assigned from outside this class. DeactivateAllWindows closes the furnace canvas through
    /// this reference when it is set.
    /// </summary>
    public FurnaceCanvasController FurnanceCanvasControllerScript { get {return furnanceCanvasControllerScript;} set {furnanceCanvasControllerScript = value;} }


    private GameObject gameManagerObject;
    private MarketManager marketManagerScript;

    private GameObject NotificationWindow;

    protected GameObject MarketCanvas;
    protected GameObject MarketItems;
    protected GameObject BlackMarketItems;

    protected GameObject marketScroll;
    protected GameObject BlackMarketScroll;

    /// <summary>
    /// Shared size of the market and black market rows, and also the blacksmith loop bound.
    /// AssignMarketShopItems splits it into 7 simple items (0–6) and 5 rare items (7–11).
    /// </summary>
    private int marketSlotsCount = 12;

    /// <summary>
    /// Although these arrays are serialized, CreateHUD replaces both with freshly built arrays of
    /// marketSlotsCount slots.
    /// </summary>
    [SerializeField]
    private InventorySlot[] marketSlots;
    [SerializeField]
    private InventorySlot[] blackMarketSlots;

    [SerializeField]
    private GameObject notificationWindow;

    private ItemBuyer itemBuyerScript;

    [SerializeField]
    protected InventorySlot shopSlotPrefab;

    [SerializeField]
    protected MarketSlotItem shopItemPrefab;

    protected GameObject Guild;
    protected GameObject Brotherhood;
    private InventorySlot[] guildSaleSlots;
    private InventorySlot[] brotherhoodSlots;
    /// <summary>
    /// Fixed number of brotherhood slots. AddBrotherhoodInventoryUI additionally bounds its index
    /// by player.BrotherhoodInventory.Length.
    /// </summary>
    private int brotherhoodSlotsCount = 21;

    [SerializeField]
    private GameObject BlacksmithShop;
    [SerializeField]
    private GameObject BlacksmithSharpen;
    private GameObject BlacksmithScroll;
    private int BlacksnithSlotsCount = 12;
    private InventorySlot[] blacksmithSlots;
    [SerializeField]
    private GameObject SharpenResult;
    [SerializeField]
    private InventorySlot SharpenSlot;
    [SerializeField]
    private InventorySlot[] sharpenSourceSlots;

    private GameObject Chest;
    [SerializeField]
    private GameObject MagicChest;
    private InventorySlot[] chestSlots;
    /// <summary>
    /// The chest can grow to 192 slots, unlocked six at a time. 24 is the default number of active
    /// slots when CreateChestHUD has not yet been called.
    /// </summary>
    private int ChestSlotsCount = 192;
    private int activeChestSlotsCount = 24;
    public int ActiveChestSlotsCount {get { return activeChestSlotsCount;}}
    [SerializeField]
    private GameObject BlockedSlotObject;
    [SerializeField]
    private GameObject ActivateLineButtonPrefab;

    [SerializeField]
    private GameObject ConductorTeleport;
    [SerializeField]
    private GameObject ConductorMineRestart;
    [SerializeField]
    private GameObject AcceptTeleportWindow;
    [SerializeField]
    private GameObject AcceptChooseWindow;

    [HeaderAttribute("Options")]
    [SerializeField]
    private GameObject GameSettingsWindow;
    [SerializeField]
    private GameObject GameRestartWindow;

    [HeaderAttribute("Basic Purchase")]
    public GameObject purchaseCanvasPrefab;

    [SerializeField]
    protected ItemDivider itemDividerPrefab;
    /// <summary>
    /// At most one divider popup exists at a time. TryToDivideItem only spawns one while this is
    /// null, and DeactivateAllWindows discards it.
    /// </summary>
    protected ItemDivider spawnedDivider;

    /// <summary>
    /// Multi-tap mode state. The flag, multyTapDividingItem (the source stack) and
    /// itemMultiTapDivider (the highlight frame) are set together in TryToDivideByMultiTap and
    /// cleared together in StopMultiTapDividing.
    /// </summary>
    [SerializeField]
    public bool multiTapDividing = false;
    public InventorySlotItem multyTapDividingItem;

    [SerializeField]
    protected GameObject frameDivider;
    protected GameObject itemMultiTapDivider;

    public BonusAbility bonusAbilityScript;
    private GameObject pawn;
    public ItemDescription itemDescriptionScript;

    private GameManager gameManager;

    /// <summary>
    /// Remembers the last non-negative code passed to SelectPanel, so OnSelectPanel can receive
    /// both the previous and the new panel.
    /// </summary>
    private int lastSelectedPanel;

    private Text playerName;
    private InputField nameInput;
    private Button editNameButton;

    /// <summary>
    /// Tables of already picked pool indexes for GetRandomObject, one per rarity. Each entry stores
    /// index + 1 so that 0 marks a free place. They are reset at the start of each market
    /// assignment run.
    /// </summary>
    private int[] temporarySimpleObjectsIndex;
    private int[] temporaryRareObjectsIndex;
    private int[] temporaryLegendaryObjectsIndex;

    private string defaultPlaceholderText = "Enter name";

    /// <summary>
    /// Makes ToggleInventory record the tutorial step only on its first call.
    /// </summary>
    private bool inventoryOncePressed=false;

    public DetailedItemInfo itemInfoScript;

    public GameObject newLevelWindow;

    // Use this for initialization
    void Awake()
    {
        // Keeps the canvas alive across scene loads. InitHUD runs here, so the panel references
        // exist before Init or CreateHUD uses them. It reads GameManager.Instance and
        // MarketManager.Instance, so both singletons must already exist at this point.
        Object.DontDestroyOnLoad(gameObject);
        InitHUD();
    }

    void Start () {
        // ButtonSoundPlay uses this cached reference, so it must not be called before Start has
        // run.
        gameManager = GameManager.Instance;
        tabsControllerScript.gameObject.SetActive(true);
        bonusAbilityScript.gameObject.SetActive(true);
        itemDescriptionScript.gameObject.SetActive(true);
	}

    /// <summary>
    /// Picks a clip by code (0 button, 1 buy, 2 sharp, 3 wood) and plays it on the shared audio
    /// source. Any other code leaves the previous clip assigned and replays it.
    /// </summary>
    public void ButtonSoundPlay(int sound = 0)
    {
        switch (sound)
        {
            case 0:
                gameManager.audioSource.clip = gameManager.audioManager.button;
                break;
            case 1:
                gameManager.audioSource.clip = gameManager.audioManager.buy;
                break;
            case 2:
                gameManager.audioSource.clip = gameManager.audioManager.sharp;
                break;
            case 3:
                gameManager.audioSource.clip = gameManager.audioManager.wood;
                break;
        }
        gameManager.audioSource.Play();
    }

    public Player Player
    {
        get
        {
            return player;
        }
    }

    public bool IsInventoryActive
    {
        get
        {
            // False when InitHUD has not found the Inventory panel; otherwise it reflects the
            // panel's own active flag, not the hierarchy.
            if (Inventory != null)
                return Inventory.activeSelf;
            return false;
        }
    }

    public void InitCharacterStatsPanel(Player _locPlayer)
    {
        // Stores the player here as well, because the panel and the rest of this class both read
        // it.
        player = _locPlayer;
        characterStatsPanel.Init(_locPlayer);
    }

    public void UpdateCharactersStats()
    {
        if (characterStatsPanel != null)
        {
            characterStatsPanel.UpdateCharacterPanel();
        }
        else Debug.Log("Mistake");
    }

    /// <summary>
    /// Enters multi-tap mode for slotItem. The frame is parented to the canvas, placed over the
    /// item's position and made the last sibling so it draws above the slots. Nothing happens when
    /// no frame prefab is assigned.
    /// </summary>
    public void TryToDivideByMultiTap(InventorySlotItem slotItem)
    {
        if(frameDivider != null)
        {
            multiTapDividing = true;
            multyTapDividingItem = slotItem;
            itemMultiTapDivider = Instantiate(frameDivider) as GameObject;
            itemMultiTapDivider.transform.SetParent(transform, false);
            itemMultiTapDivider.transform.position = multyTapDividingItem.transform.position;
            itemMultiTapDivider.transform.SetAsLastSibling();
        }
    }

    public void PlayerPressedInventorySlot(BaseObject _slotObject)
    {
        if (_slotObject!=null)
        {
            if(itemDescriptionScript!=null)
            {
                itemDescriptionScript.PlayerPressedSomeSlotItem(_slotObject);
            }
            else Debug.Log("No script");
        }
        else Debug.Log("Is null");
    }

    /// <summary>
    /// Applies one multi-tap step to the tapped slot and returns whether the caller should go on
    /// with its normal division UI. Example with a source stack of 5: tapping an empty slot adds a
    /// one-unit clone there and leaves 4. Tapping a slot of the same ObjectID that has room adds 1
    /// there, takes 1 from the source and returns false. Tapping the source slot ends the mode and
    /// returns false. When the mode is off, it returns true.
    /// </summary>
    public bool ClickedSomeSlot(InventorySlot somePressedSlot)
    {
        Debug.Log("Pressed some slot");
        bool startUiDivision = true;

        if(multiTapDividing)
        {
            Debug.Log("Clicked some slot due multuDividing");
            // A tap on the source slot itself ends the mode without moving anything.
            if (somePressedSlot.SlotItem == multyTapDividingItem)
            {
                Debug.Log("Was clicked the same slot from which started multytapDivision");
                StopMultiTapDividing();
                startUiDivision = false;
            }
            else if (somePressedSlot.SlotItem== null)
            {
                // A clone with StackSize 1 is added, so the source object stays in its own slot
                // and only loses one unit.
                BaseObject singleItem = Instantiate(multyTapDividingItem.Object) as BaseObject;
                singleItem.StackSize = 1;

                GameManager.Instance.LocalPlayer.AddNewItemAtAnyLocation(singleItem, somePressedSlot);

                multyTapDividingItem.Object.StackSize--;

                // When the source reaches zero units the mode ends, which also refreshes the craft
                // recipe check.
                if (multyTapDividingItem.Object.StackSize == 0)
                {
                    StopMultiTapDividing();
                }
            }
            else
            {
                BaseObject itemObj = somePressedSlot.SlotItem.Object;
                if(multyTapDividingItem.Object.ObjectID == itemObj.ObjectID)
                {
                    // A full stack of the same item moves nothing and leaves startUiDivision true,
                    // so the caller's normal handling still runs.
                    if(itemObj.StackSize<itemObj.MaxStackSize)
                    {
                        itemObj.StackSize++;
                        multyTapDividingItem.Object.StackSize--;

                        if (multyTapDividingItem.Object.StackSize == 0)
                        {
                            StopMultiTapDividing();
                        }
                        startUiDivision = false;
                    }
                }
                else
                {
                    // A slot holding a different item suppresses the normal handling but keeps
                    // multi-tap mode running.
                    startUiDivision = false;
                }
            }
        }
        return startUiDivision;
    }
    
    /// <summary>
    /// Variant of ClickedSomeSlot for general slot clicks. While multi-tap mode is on, it returns
    /// false for every slot whose location comes at or before Craft in the SlotLocation order. Any
    /// later location ends the mode and returns true.
    /// </summary>
    public bool DoesItGeneralClick(InventorySlot somePressedSlot)
    {
        bool generalUiDivision = true;

        // The comparison relies on the declaration order of SlotLocation: only locations up to
        // Craft take part in multi-tap moves.
        if (somePressedSlot.Location <= SlotLocation.Craft)
        {

            if (multiTapDividing)
            {
                generalUiDivision = false;
                if (somePressedSlot.SlotItem == multyTapDividingItem)
                {
                    StopMultiTapDividing();
                }
                else if (somePressedSlot.SlotItem == null)
                {
                    BaseObject singleItem = Instantiate(multyTapDividingItem.Object) as BaseObject;
                    singleItem.StackSize = 1;

                    GameManager.Instance.LocalPlayer.AddNewItemAtAnyLocation(singleItem, somePressedSlot);
                    multyTapDividingItem.Object.StackSize -= 1;

                    if (multyTapDividingItem == null || multyTapDividingItem.Object.StackSize == 0)
                    {
                        StopMultiTapDividing();
                    }
                }
                else
                {
                    BaseObject itemObj = somePressedSlot.SlotItem.Object;
                    if (multyTapDividingItem.Object.ObjectID == itemObj.ObjectID)
                    {
                        Debug.Log("Pressed  slot with same item due multiDivision");
                        if (itemObj.StackSize < itemObj.MaxStackSize)
                        {
                            itemObj.StackSize++;
                            multyTapDividingItem.Object.StackSize -= 1;

                            if (multyTapDividingItem == null || multyTapDividingItem.Object.StackSize == 0)
                            {
                                StopMultiTapDividing();
                            }
                        }
                    }
                    else
                    {
                        // Unlike ClickedSomeSlot, tapping a different item here ends the mode
                        // instead of keeping it active.
                        StopMultiTapDividing();
                    }
                }
            }
        }
        else
        {
            if (multiTapDividing)
            {
                StopMultiTapDividing();
            }
        }
        return generalUiDivision;
    }

    /// <summary>
    /// Clears all three pieces of multi-tap state. It then re-checks the craft recipe without
    /// crafting, because moved units may have changed the grid. It reads Player, so it needs Init
    /// to have run; DeactivateAllWindows calls it on every close.
    /// </summary>
    public void StopMultiTapDividing()
    {
        multiTapDividing = false;
        multyTapDividingItem = null;
        Object.Destroy(itemMultiTapDivider);
        Player.CraftController.CheckRecipe(false);
    }
    /// <summary>
    /// Opens the divider popup for stacks of at least 2, and only for items in the inventory or the
    /// craft grid. That area must have room for the split-off part, the prefab must be assigned,
    /// and no divider may be open. The popup sits 80 units below the canvas centre.
    /// </summary>
    public void TryToDivideItem(InventorySlotItem item)
    {
        if (item.Object.StackSize > 1)
        {
            if (item.Owner.Location == SlotLocation.Inventory)
            {
                if (Player.CanAddNewItemToInventory && itemDividerPrefab != null && spawnedDivider == null)
                {
                    spawnedDivider = Instantiate(itemDividerPrefab) as ItemDivider;
                    spawnedDivider.transform.SetParent(transform, false);
                    spawnedDivider.GetComponent<RectTransform>().localPosition = new Vector3(0f, -80f, 0f);
                    spawnedDivider.Init(item);
                }
            }
            else if (item.Owner.Location == SlotLocation.CraftGrid)
            {
                if (Player.CraftController.CanAddToCraftGrid && itemDividerPrefab != null && spawnedDivider == null)
                {
                    spawnedDivider = Instantiate(itemDividerPrefab) as ItemDivider;
                    spawnedDivider.transform.SetParent(transform, false);
                    spawnedDivider.GetComponent<RectTransform>().localPosition = new Vector3(0f, -80f, 0f);
                    spawnedDivider.Init(item);
                }
            }
        }
    }

    public void Init(Player _player)
    {
        // This is the call that builds the slot views. Awake has already found the panels, so it
        // can run at any time after that.
        player = _player;
        CreateHUD();
    }

    /// <summary>
    /// Looks up the fixed panels by exact child name. A renamed or missing child throws at the
    /// .gameObject or GetComponent access. It also hands the guild panel's OreExcange component to
    /// the MarketManager, and it replaces the serialized BlacksmithShop with the child found here.
    /// </summary>
    public void InitHUD()
    {
        Inventory = transform.FindChild("Inventory").gameObject;
        HotInventory = transform.FindChild("Hot Inventory").gameObject;
        Craft = transform.FindChild("Craft").gameObject;
        Character = transform.FindChild("CharacterBase").gameObject;

        craftResultSlot = Craft.transform.FindChild("CraftResult").GetComponent<InventorySlot>();

        Transform Armor = Character.transform.FindChild("Armor");

        weaponSlot = Character.transform.FindChild("Weapon").GetComponent<InventorySlot>();
        armorSlots = new InventorySlot[4];
        armorSlots[0] = Armor.FindChild("Helmet").GetComponent<InventorySlot>();
        armorSlots[1] = Armor.FindChild("Cuirass").GetComponent<InventorySlot>();
        armorSlots[2] = Armor.FindChild("Pants").GetComponent<InventorySlot>();
        armorSlots[3] = Armor.FindChild("Boots").GetComponent<InventorySlot>();

        playerName = Character.transform.FindChild("Player Name").GetComponent<Text>();
        editNameButton = Character.transform.FindChild("EditNameButton").GetComponent<Button>();
        nameInput = Character.transform.FindChild("NameInput").GetComponent<InputField>();

        marketManagerScript = GameManager.Instance.gameObject.GetComponent<MarketManager>();

        NotificationWindow = transform.Find("NotificationWindow").gameObject;
        MarketCanvas = transform.Find("MarketCanvas").gameObject;
        MarketItems = MarketCanvas.transform.FindChild("MarketItemsPanel").gameObject;
        marketScroll = MarketItems.transform.FindChild("MarketScroll").gameObject;
        BlackMarketItems = MarketCanvas.transform.FindChild("BlackMarketItemsPanel").gameObject;
        BlackMarketScroll = BlackMarketItems.transform.FindChild("BlackMarketScroll").gameObject;

        Guild = transform.FindChild("GuildPanel").gameObject;
        MarketManager.Instance.ExchangeScript = Guild.GetComponent<OreExcange>();
        Brotherhood = transform.FindChild("BrotherhoodPanel").gameObject;

        BlacksmithShop = transform.FindChild("BlacksmithShop").gameObject;
        // BlacksmithScroll is the only blacksmith container found here. CreateHUD fills it with
        // blacksmith shop slots.
        Transform BlacksmithShopPanel = BlacksmithShop.transform.FindChild("BlacksmithPanel").transform;
        BlacksmithScroll = BlacksmithShopPanel.transform.FindChild("BlacksmithScroll").gameObject;
    }

    /// <summary>
    /// Builds every slot grid from the player's data. Each section is skipped when its panel
    /// reference is null. Arrays are sized from the player's own arrays so that indexes line up,
    /// and an item view is created only for non-null entries. Each panel is hidden once built, and
    /// the method finishes by subscribing to name changes. It does nothing while player is null.
    /// </summary>
    public void CreateHUD()
    {
        if (player != null)
        {
            if (Inventory != null)
            {
                Transform inventoryPanel = Inventory.transform.FindChild("Inventory Panel");
                Transform inventoryScrollview = inventoryPanel.transform.FindChild("Inventory Scroll");
                // The array is sized before the scroll view is checked. If the scroll view is
                // missing, the entries stay null and no slot is created.
                inventorySlots = new InventorySlot[player.Inventory.Length];

                if (inventoryScrollview != null)
                {
                    for (int i = 0; i < inventorySlots.Length; i++)
                    {
                        InventorySlot inventorySlot = Instantiate(slotPrefab) as InventorySlot;
                        inventorySlot.Init(SlotLocation.Inventory, i);
                        inventorySlots[i] = inventorySlot;
                        inventorySlots[i].transform.SetParent(inventoryScrollview, false);
                        inventorySlots[i].transform.SetAsLastSibling();
                        // Slot names carry the index, so a slot can be identified in the hierarchy
                        // by the same number used in player.Inventory.
                        inventorySlots[i].gameObject.name = string.Format("Inventory Slot {0}", inventorySlots[i].Index);
                        if (player.Inventory[i] != null)
                        {
                            InventorySlotItem slotItem = Instantiate(slotItemPrefab) as InventorySlotItem;
                            slotItem.Object = player.Inventory[i];
                            slotItem.Owner = inventorySlots[i];
                        }
                    }
                }
                Inventory.SetActive(false);
            }

            if (Guild != null)
            {
                Transform SaleSlotScroll = Guild.transform.FindChild("SaleOreScroll");
                // The guild has a single sale slot at index 0. Its view shows
                // marketManagerScript.objectSale when one is already set.
                guildSaleSlots = new InventorySlot[1];
                if (SaleSlotScroll != null)
                {
                    InventorySlot saleSlot = Instantiate(slotPrefab) as InventorySlot;
                    saleSlot.Init(SlotLocation.OreExcange, 0);
                    guildSaleSlots[0] = saleSlot;
                    guildSaleSlots[0].transform.SetParent(SaleSlotScroll, false);
                    guildSaleSlots[0].transform.SetAsLastSibling();
                    guildSaleSlots[0].gameObject.name = "SaleSlot";
                    if (marketManagerScript.objectSale != null)
                    {
                        InventorySlotItem slotItem = Instantiate(slotItemPrefab) as InventorySlotItem;
                        slotItem.Object = marketManagerScript.objectSale;
                        slotItem.Owner = guildSaleSlots[0];
                    }
                }
                Guild.SetActive(false);
            }

            if (Brotherhood != null)
            {
                GameObject BrotherhoodScroll = Brotherhood.transform.FindChild("BrotherhoodScroll").gameObject;
                brotherhoodSlots = new InventorySlot[brotherhoodSlotsCount];
                if (BrotherhoodScroll != null)
                {
                    for (int i = 0; i < brotherhoodSlots.Length; i++)
                    {
                        InventorySlot shopSlot = Instantiate(slotPrefab) as InventorySlot;
                        shopSlot.Init(SlotLocation.Brotherhood, i);
                        brotherhoodSlots[i] = shopSlot;
                        brotherhoodSlots[i].transform.SetParent(BrotherhoodScroll.transform, false);
                        brotherhoodSlots[i].transform.SetAsLastSibling();
                        brotherhoodSlots[i].gameObject.name = string.Format("Brotherhood Slot {0}", brotherhoodSlots[i].Index);
                    }
                }
                Brotherhood.SetActive(false);
            }
            if (HotInventory != null)
            {
                // The hot bar uses its own prefab, and its panel stays active, unlike the other
                // grids built here.
                hotInventorySlots = new InventorySlot[player.HotInventory.Length];
                for (int i = 0; i < hotInventorySlots.Length; i++)
                {
                    InventorySlot hotInventorySlot = Instantiate(hotSlotPrefab) as InventorySlot;
                    hotInventorySlot.Init(SlotLocation.HotInventory, i);
                    hotInventorySlots[i] = hotInventorySlot;
                    hotInventorySlots[i].transform.SetParent(HotInventory.transform, false);
                    hotInventorySlots[i].transform.SetAsLastSibling();
                    hotInventorySlots[i].gameObject.name = string.Format("Hot Inventory Slot {0}", hotInventorySlots[i].Index);
                    if (player.HotInventory[i] != null)
                    {
                        InventorySlotItem slotItem = Instantiate(slotItemPrefab) as InventorySlotItem;
                        slotItem.Object = player.HotInventory[i];
                        slotItem.Owner = hotInventorySlots[i];
                    }
                }
            }

            if (Craft != null)
            {
                Transform craftPanel = Craft.transform.FindChild("Grid");
                // The grid size comes from CraftController.GridCapasity. AddNewCraftGridSlotUI
                // bounds its index by craftGrid.Length, so the two lengths are expected to agree.
                craftSlots = new InventorySlot[player.CraftController.GridCapasity];
                for (int i = 0; i < craftSlots.Length; i++)
                {
                    InventorySlot inventorySlot = Instantiate(slotPrefab) as InventorySlot;
                    inventorySlot.Init(SlotLocation.CraftGrid, i);
                    craftSlots[i] = inventorySlot;
                    craftSlots[i].transform.SetParent(craftPanel, false);
                    craftSlots[i].transform.SetAsLastSibling();
                    craftSlots[i].gameObject.name = string.Format("Craft Slot {0}", craftSlots[i].Index);
                }
                Craft.SetActive(false);
            }

            if (MarketCanvas != null)
            {
                marketSlots = new InventorySlot[marketSlotsCount];
                for (int i = 0; i < marketSlotsCount; i++)
                {
                    InventorySlot shopSlot = Instantiate(shopSlotPrefab) as InventorySlot;
                    shopSlot.Init(SlotLocation.MarketDealerShop, i);
                    // Even-indexed rows (0, 2, 4…) get alpha 0.85, which gives alternating row
                    // shading. The same rule is used for the black market and blacksmith rows.
                    if(i%2 == 0)
                    {
                        Color c = shopSlot.GetComponent<Image>().color;
                        c.a = 0.85f;
                        shopSlot.GetComponent<Image>().color = c;
                    }
                    marketSlots[i] = shopSlot;
                    marketSlots[i].transform.SetParent(marketScroll.transform,false);
                    marketSlots[i].transform.SetAsLastSibling();
                    marketSlots[i].gameObject.name = string.Format("Market Slot {0}",i);
                }
            }

            if (MarketCanvas != null)
            {
                blackMarketSlots = new InventorySlot[marketSlotsCount];
                for (int i = 0; i < marketSlotsCount; i++)
                {
                    InventorySlot shopSlot = Instantiate(shopSlotPrefab) as InventorySlot;
                    shopSlot.Init(SlotLocation.MarketDealerBlackMarket, i);
                    if(i%2 == 0)
                    {
                        Color c = shopSlot.GetComponent<Image>().color;
                        c.a = 0.85f;
                        shopSlot.GetComponent<Image>().color = c;
                    }
                    blackMarketSlots[i] = shopSlot;
                    blackMarketSlots[i].transform.SetParent(BlackMarketScroll.transform, false);
                    blackMarketSlots[i].transform.SetAsLastSibling();
                    blackMarketSlots[i].gameObject.name = string.Format("Black market Slot {0}", i);
                }
            }

            if (BlacksmithScroll != null)
            {
                blacksmithSlots = new InventorySlot[BlacksnithSlotsCount];
                // The loop runs marketSlotsCount times. Both that count and BlacksnithSlotsCount
                // are 12, so every entry of blacksmithSlots is filled.
                for (int i = 0; i < marketSlotsCount; i++)
                {
                    InventorySlot blacksmithSlot = Instantiate(shopSlotPrefab) as InventorySlot;
                    blacksmithSlot.Init(SlotLocation.BlacksmithShop, i);
                    if(i%2 == 0)
                    {
                        Color c = blacksmithSlot.GetComponent<Image>().color;
                        c.a = 0.85f;
                        blacksmithSlot.GetComponent<Image>().color = c;
                    }
                    blacksmithSlots[i] = blacksmithSlot;
                    blacksmithSlots[i].transform.SetParent(BlacksmithScroll.transform, false);
                    blacksmithSlots[i].transform.SetAsLastSibling();
                    blacksmithSlots[i].gameObject.name = string.Format("BlacksmithSlot{0}", i);
                }

            }


            if (armorSlots != null)
            {
                for (int i = 0; i < player.Armors.Length; i++)
                {
                    // An armor view is created only when the slot's Index equals the armor's Type
                    // as an int. An armor stored at a mismatched position is not shown.
                    if (player.Armors[i] != null && armorSlots[i].Index == (int)player.Armors[i].Type)
                    {
                        InventorySlotItem slotItem = Instantiate(slotItemPrefab) as InventorySlotItem;
                        slotItem.Object = player.Armors[i];
                        slotItem.Owner = armorSlots[i];
                        // Moved to last sibling so it draws above the slot's other children.
                        // AddArmorUI and AddWeaponUI rely on those extra children when they check
                        // childCount > 1.
                        slotItem.transform.SetAsLastSibling();
                    }
                }
            }

            if (weaponSlot != null)
                if (player.Weapon != null)
                {
                    InventorySlotItem slotItem = Instantiate(slotItemPrefab) as InventorySlotItem;
                    slotItem.Object = player.Weapon;
                    slotItem.Owner = weaponSlot;
                    slotItem.transform.SetAsLastSibling();
                }

            if (Character != null)
            {
                Character.SetActive(false);
            }
            if (MarketCanvas != null)
            {
                MarketCanvas.SetActive(false);
            }


            // Keeps the displayed name in sync through OnNameChanged whenever the player raises
            // this event.
            player.onPlayerNameChanged += OnNameChanged;
        }
    }

    /// <summary>
    /// Code 0 shows craft, code 1 shows the character panel, and any other value hides both. Only
    /// non-negative codes are passed to the OnSelectPanel hook and stored as lastSelectedPanel.
    /// </summary>
    public void SelectPanel(int panelSelect = -1)
    {
        switch (panelSelect)
        {
            case 0:
                Craft.SetActive(true);
                Character.SetActive(false);
                break;
            case 1:
                Craft.SetActive(false);
                Character.SetActive(true);
                break;
            default:
                Craft.SetActive(false);
                Character.SetActive(false);
                break;
        }
        if (panelSelect >= 0)
        {
            OnSelectPanel(lastSelectedPanel, panelSelect);
            lastSelectedPanel = panelSelect;
        }
    }

    private void OnSelectPanel(int previousSelected, int lastSelected)
    {
    }

    /// <summary>
    /// Opens one window by code. Code 17 returns early: it only adds the inventory over what is
    /// already open. Every other code first closes all windows and tells the tabs controller. Codes
    /// 0–9 also show the inventory and the item description panel before the switch turns on the
    /// specific window. Unknown codes leave everything closed.
    /// </summary>
    public void DisplayPanels(int panelDisplay = -1)
    {
        if(panelDisplay == 17)
        {
            Inventory.SetActive(true);
            tabsControllerScript.PressedWindow(17);
            return;
        }
        DeactivateAllWindows ();
        tabsControllerScript.PressedWindow(panelDisplay);
        if ((panelDisplay > -1 && panelDisplay < 10)||panelDisplay== 17)
        {
            Inventory.SetActive(true);
            itemDescriptionScript.DisplayPanel(true);
        }
        switch (panelDisplay)
        {
            case 0:
                Craft.SetActive(true);
                break;
            case 1:
                Character.SetActive(true);
                break;
            case 2:
                MarketCanvas.SetActive (true);
                MarketItems.SetActive (true);
                break;
            case 3:
                MarketCanvas.SetActive (true);
                BlackMarketItems.SetActive (true);
                break;
            case 4:
                MarketManager.Instance.CheckBrotherhoodNewObject();
                Guild.SetActive (true);
                break;
            case 5:
                Brotherhood.SetActive (true);
                break;
            case 6:
                BlacksmithShop.SetActive (true);
                break;
            case 7:
                BlacksmithSharpen.SetActive (true);
                break;
            // Code 8 has no window of its own, so only the inventory and description panel from
            // the range check above are shown.
            case 8:
                break;
            case 9:
                MagicChest.SetActive (true);
                break;
            case 10:
                // The conductor menu is refreshed before its teleport window becomes visible.
                this.GetComponent<ConductorMenu>().ConductorPressed();
                ConductorTeleport.SetActive(true);
                break;
            case 11:
                ConductorMineRestart.SetActive(true);
                break;
            case 12:
                AcceptTeleportWindow.SetActive(true);
                break;
            case 13:
                AcceptChooseWindow.SetActive(true);
                break;
            case 14:
                Inventory.SetActive(true);
                break;
            case 15:
                GameSettingsWindow.SetActive(true);
                break;
            case 16:
                GameRestartWindow.SetActive(true);
                break;

        }
        // Every path that reaches here blocks breaking while a window is open.
        // DeactivateAllWindows restores it in the mine.
        GameManager.Instance.LocalPlayer.CanBreak = false;
    }

    /// <summary>
    /// Shows the shared notification window and passes the notification type and optional slot to
    /// its GeneralNotifications script. The window is activated even when that script is missing.
    /// </summary>
    public void GeneralConfirmationWindow(int _type, InventorySlot _slot = null)
    {
        notificationWindow.SetActive(true);
        GeneralNotifications scr = notificationWindow.GetComponent<GeneralNotifications>();
        if(scr != null)
        {
            scr.Init(_type,_slot);
        }
    }

    /// <summary>
    /// Rebuilds one brotherhood slot view from player.BrotherhoodInventory. DestroyImmediate
    /// removes the old view right away rather than at frame end, so the slot holds only the new
    /// view once it is attached. Out-of-range indexes are ignored.
    /// </summary>
    public void AddBrotherhoodInventoryUI(int index)
    {
        if (index >= 0 && index < player.BrotherhoodInventory.Length)
        {
            if (brotherhoodSlots[index].transform.childCount > 0)
            {
                DestroyImmediate(brotherhoodSlots[index].transform.GetChild(0).gameObject);
            }
            InventorySlotItem slotItem = Instantiate(slotItemPrefab) as InventorySlotItem;
            slotItem.Owner = brotherhoodSlots[index];
            slotItem.Object = player.BrotherhoodInventory[index];
        }
    }
    /// <summary>
    /// Same rebuild pattern for chest slots. It needs CreateChestHUD to have built chestSlots for
    /// this index.
    /// </summary>
    public void AddChestInventoryUI(int index)
    {
        if (index >= 0 && index < player.MarketChestInventory.Length)
        {
            if (chestSlots[index].transform.childCount > 0)
            {
                DestroyImmediate(chestSlots[index].transform.GetChild(0).gameObject);
            }
            InventorySlotItem slotItem = Instantiate(slotItemPrefab) as InventorySlotItem;
            slotItem.Owner = chestSlots[index];
            slotItem.Object = player.MarketChestInventory[index];
        }
    }
    /// <summary>
    /// The sharpen source grid has exactly three slots, so only indexes 0 to 2 are accepted.
    /// </summary>
    public void AddSharpenshopInventoryUI(int index)
    {
        if (index >= 0 && index <= 2)
        {
            if (sharpenSourceSlots[index].transform.childCount > 0)
            {
                DestroyImmediate(sharpenSourceSlots[index].transform.GetChild(0).gameObject);
            }
            InventorySlotItem slotItem = Instantiate(slotItemPrefab) as InventorySlotItem;
            slotItem.Owner = sharpenSourceSlots[index];
            slotItem.Object = player.SharpenShopInventory[index];
        }
    }

    /// <summary>
    /// Unlike the other rebuilds, this uses Destroy. The old view stays in the hierarchy until the
    /// end of the frame, next to the new one.
    /// </summary>
    public void AddHotInventoryUI(int index)
    {
        if (index >= 0 && index < player.HotInventory.Length)
        {
            if (hotInventorySlots[index].transform.childCount > 0)
            {
                Destroy(hotInventorySlots[index].transform.GetChild(0).gameObject);
            }
            InventorySlotItem slotItem = Instantiate(slotItemPrefab) as InventorySlotItem;
            slotItem.Owner = hotInventorySlots[index];
            slotItem.Object = player.HotInventory[index];
        }
    }
    public void AddNewInventorySlotUI(int index)
    {
        if (index >= 0 && index < inventorySlots.Length)
        {
            InventorySlot slot = inventorySlots[index];
            // Unity's bool conversion is false for a destroyed slot, so a slot removed from the
            // scene is skipped instead of being filled.
            if (slot)
            {
                if (slot.transform.childCount > 0)
                {
                    DestroyImmediate(slot.transform.GetChild(0).gameObject);
                }
                InventorySlotItem slotItem = Instantiate(slotItemPrefab) as InventorySlotItem;
                slotItem.Object = player.Inventory[index];
                slotItem.Owner = inventorySlots[index];
            }
        }
    }

    public void AddNewCraftGridSlotUI(int index)
    {
        if (index >= 0 && index < player.CraftController.craftGrid.Length)
        {
            InventorySlot slot = craftSlots[index];
            if (slot)
            {
                if (slot.transform.childCount > 0)
                {
                    DestroyImmediate(slot.transform.GetChild(0).gameObject);
                }
                InventorySlotItem slotItem = Instantiate(slotItemPrefab) as InventorySlotItem;
                slotItem.Object = player.CraftController.craftGrid[index];
                slotItem.Owner = slot;
            }
        }
    }

    /// <summary>
    /// A null recipe removes the result view. Otherwise the slot shows a fresh clone of
    /// recipe.ObjectToCraft whose StackSize is CountToCraft times stackSizeMultiplier; for example,
    /// a recipe that crafts 4 with a multiplier of 3 shows 12. canDivide is cleared so the result
    /// cannot be split.
    /// </summary>
    public void UpdateCraftResultSlot(CraftRecipe recipe, int stackSizeMultiplier = 1)
    {
        if (recipe == null)
        {
            if (craftResultSlot.SlotItem != null)
            {
                DestroyImmediate(craftResultSlot.SlotItem.gameObject);
            }
        }
        else
        {
            if (craftResultSlot.SlotItem == null)
            {
                InventorySlotItem slotItem = Instantiate(slotItemPrefab) as InventorySlotItem;
                slotItem.canDivide = false;
                BaseObject recipeObject = Instantiate(recipe.ObjectToCraft) as BaseObject;
                recipeObject.StackSize = recipe.CountToCraft * stackSizeMultiplier;
                slotItem.Object = recipeObject;
                slotItem.Owner = craftResultSlot;
            }
            else
            {
                // An existing view is reused and only receives a new cloned object, so its
                // GameObject and slot stay in place.
                craftResultSlot.SlotItem.canDivide = false;
                craftResultSlot.SlotItem.Object = Instantiate(recipe.ObjectToCraft) as BaseObject;
                craftResultSlot.SlotItem.Object.StackSize = recipe.CountToCraft * stackSizeMultiplier;
            }
        }
    }

    /// <summary>
    /// Replaces the view in one armor slot with player.Armors[index]. Only when the slot has more
    /// than one child does it remove the child named InventorySlotItem(Clone), the name Unity gives
    /// an instance of a prefab named InventorySlotItem. The new view is moved to last sibling to
    /// draw on top.
    /// </summary>
    public void AddArmorUI(int index)
    {
        if (index >= 0 && index < player.Armors.Length)
        {
            if (armorSlots[index].transform.childCount > 1)
            {
                DestroyImmediate(armorSlots[index].transform.FindChild("InventorySlotItem(Clone)").gameObject);
            }
            InventorySlotItem slotItem = Instantiate(slotItemPrefab) as InventorySlotItem;
            slotItem.Owner = armorSlots[index];
            slotItem.Object = player.Armors[index];
            slotItem.transform.SetAsLastSibling();
        }
    }

    /// <summary>
    /// Same replacement as AddArmorUI, applied to the single weapon slot with player.Weapon.
    /// </summary>
    public void AddWeaponUI()
    {
        if (weaponSlot.transform.childCount > 1)
        {
            DestroyImmediate(weaponSlot.transform.FindChild("InventorySlotItem(Clone)").gameObject);
        }
        InventorySlotItem slotItem = Instantiate(slotItemPrefab) as InventorySlotItem;
        slotItem.Owner = weaponSlot;
        slotItem.Object = player.Weapon;
        slotItem.transform.SetAsLastSibling();
    }

    /// <summary>
    /// Swaps the edit button for the input field. The placeholder shows the current name, or the
    /// default text when no player is set.
    /// </summary>
    public void OnEditNameButtonClick()
    {
        if (player)
        {
            nameInput.placeholder.GetComponent<Text>().text = player.PlayerName;
        }
        else
        {
            nameInput.placeholder.GetComponent<Text>().text = defaultPlaceholderText;
        }
        editNameButton.gameObject.SetActive(false);
        nameInput.gameObject.SetActive(true);
    }

    public void OnNameInputValueEndEdit()
    {
        // Empty input keeps the old name. The field is cleared either way, so the next edit starts
        // blank.
        if (nameInput.text != string.Empty)
        {
            player.PlayerName = nameInput.text;
        }
        nameInput.text = string.Empty;
        editNameButton.gameObject.SetActive(true);
        nameInput.gameObject.SetActive(false);
    }

    public void OnNameChanged(Player _player)
    {
        // Handler for player.onPlayerNameChanged, subscribed in CreateHUD.
        playerName.text = _player.PlayerName;
    }

    /// <summary>
    /// Sets the label directly without touching player.PlayerName.
    /// </summary>
    public void AssignPlayerName(string _name)
    {
        playerName.text = _name;
    }

    /// <summary>
    /// Marks a bought object as sold in a market view. For marketID 3, only object IDs 206 and 207
    /// are handled, and only in black market slot 6, where AssignMarketBlackItems places its
    /// special object. Buying 206 turns that slot's offer into the 207 object from _specialObjects,
    /// and buying 207 marks it sold. For markets 1 and 2, every slot whose item has the same
    /// ObjectID is marked sold and its InventorySlot is disabled.
    /// </summary>
    public void RemoveItemFromMarket(BaseObject _object , int marketID)
    {
        InventorySlot[] scrollSlots = null;
        if (marketID == 3)
        {
            if(_object.ObjectID == 206 || _object.ObjectID == 207)
            {
                if (blackMarketSlots[6].transform.GetChild(0) != null)
                {
                    MarketSlotItem item = blackMarketSlots[6].transform.GetChild(0).GetComponentInChildren<MarketSlotItem>();
                    if(item != null)
                    {
                        if (_object.ObjectID == 206)
                        {
                            List<BaseObject> _specObjects = GameManager.Instance._specialObjects;
                            for (int i = 0; i < _specObjects.Count; i++)
                            {
                                if (_specObjects[i].ObjectID == 207)
                                {
                                    item.ReceivedSlotInfo(_specObjects[i]);
                                    break;
                                }
                            }
                        }
                        else
                        {
                            item.ObjectSold();
                        }
                    }
                }
            }
            return;
        }

        if (marketID == 1)
        {
            scrollSlots = marketSlots;
        }
        else if (marketID == 2)
        {
            scrollSlots = blackMarketSlots;
        }


        // Slots are not skipped after the first match, so a market listing the same object twice
        // has both entries marked sold.
        foreach (InventorySlot slot in scrollSlots)
        {
            if (slot.transform.GetChild(0) != null)
            {
                MarketSlotItem item = slot.transform.GetChild(0).GetComponentInChildren<MarketSlotItem>();
                if (item != null)
                {
                    if (item.Object.ObjectID == _object.ObjectID)
                    {
                        item.ObjectSold();
                        slot.enabled = false;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Refills the market, black market and blacksmith rows when asked, or when the first slot of
    /// any of them has no child, which covers the first opening after CreateHUD. The brotherhood
    /// check runs on every call.
    /// </summary>
    public void UpdateItemsInMarket(bool _neededUpdate)
    {
        if (!_neededUpdate)
        {
            if (marketSlots[0].gameObject.transform.childCount == 0 || blackMarketSlots[0].gameObject.transform.childCount == 0 || blacksmithSlots[0].gameObject.transform.childCount == 0)
            {
                _neededUpdate = true;
            }
        }

        if (_neededUpdate)
        {
            AssignMarketShopItems();
            AssignMarketBlackItems();
            AssignBlacksmithItems();
        }
        AssignBrotherhoodItems();
    }

    /// <summary>
    /// Refills the twelve market slots: seven simple objects, then five rare ones. Both index
    /// tables are reset first, so there are no repeats within one refill, but picks can repeat
    /// across refills. Each slot receives a new MarketSlotItem holding a clone of the picked pool
    /// object.
    /// </summary>
    private void AssignMarketShopItems()
    {

        temporarySimpleObjectsIndex = new int[10];
        temporaryRareObjectsIndex = new int[10];

        for (int i = 0; i < marketSlotsCount; i++)
        {
            BaseObject obj = null;

            if (i < 7)
            {
                obj = GetRandomObject(1);
            }
            else
            {
                obj = GetRandomObject(2);
            }

            MarketSlotItem item = Instantiate(shopItemPrefab) as MarketSlotItem;
            BaseObject objectInstance = Instantiate(obj) as BaseObject;

            //Clearing the children
            foreach (Transform child in marketSlots[i].transform)
            {
                // Re-enables slots that RemoveItemFromMarket disabled after a sale. This runs only
                // inside the loop, so a slot with no children keeps its current enabled state.
                marketSlots[i].enabled = true;
                if (child != null)
                    Destroy(child.gameObject);
            }

            // Destroy above is deferred, so the old item is removed at frame end while the new one
            // is already parented here.
            item.transform.SetParent(marketSlots[i].transform, false);
            item.ReceivedSlotInfo(objectInstance);
            item.Object = objectInstance;
            item.Owner = marketSlots[i];
        }
    }
    //Iterates through all objects to get random object, and record the index of the assigned object in a temporary array
    private BaseObject GetRandomObject(int rarity)
    {
        // Draws random indexes from the rarity's pool until one is not in the taken table, records
        // it as index + 1 in the first free entry, and returns that pool object. Example: with 5
        // objects, a first draw of 3 is stored as 4; a later draw of 3 matches 4 and is retried.
        // After 100 failed draws it returns null, which is the outcome when every pool index is
        // already taken.
        int index;
        bool objectFound = false;
        int iteration = 0;

        // These defaults remain only for an unknown rarity. Rarities 1 to 3 replace them with the
        // shared pool list and its table.
        List<BaseObject> pool = new List<BaseObject>();
        int[] takenIndexes = new int[10];

        switch (rarity)
        {
            case 1:
                pool = GameManager.Instance._simpleObjects;
                takenIndexes = temporarySimpleObjectsIndex;
                break;
            case 2:
                pool = GameManager.Instance._rareObjects;
                takenIndexes = temporaryRareObjectsIndex;
                break;
            case 3:
                pool = GameManager.Instance._legendaryObjects;
                takenIndexes = temporaryLegendaryObjectsIndex;
                break;
            default :
                Debug.Log("Mistake");
                break;
        }

        while (!objectFound)
        {
            bool taken = false;

            // The int overload of Random.Range excludes its upper bound, so index always falls
            // inside the pool.
            index = UnityEngine.Random.Range(0, pool.Count);

            //Compare to all registered indexes in an array (kept as index + 1, 0 marks a free place)
            for (int j = 0; j < takenIndexes.Length; j++)
            {
                if (index + 1 == takenIndexes[j])
                {
                    taken = true;
                }
            }

            //Adding a new index to array, if it is not match 
            if (!taken)
            {
                objectFound = true;
                // A table holds at most ten indexes. Once it is full, a new pick is still returned
                // but is not recorded.
                for (int j = 0; j < takenIndexes.Length; j++)
                {
                    if (takenIndexes[j] == 0)
                    {
                        takenIndexes[j] = index + 1;
                        break;
                    }
                }
                return pool[index];
            }

            iteration++;
            //Just for case, breaks to not iterate endless
            if (iteration >= 100)
            {
                objectFound = true;
                Debug.Log("Mistake");
            }
        }
        Debug.Log("Returning null");
        return null;
    }

    /// <summary>
    /// Refills the twelve black market slots. Slots 0–5 come from MarketManager.BlackMarketAddifyer
    /// in order. Slot 6 gets one special object chosen by bonusAbilityStrengthLevel (ID 206 at
    /// level 0, ID 207 at level 1). The rest are random legendary objects without repeats. At level
    /// 2 or higher, slots 6–11 are all random legendary objects.
    /// </summary>
    private void AssignMarketBlackItems()
    {
        temporaryLegendaryObjectsIndex = new int[10];

        bool withSpec = false;

        for (int i = 0; i < marketSlotsCount; i++)
        {
            BaseObject obj = null;

            if (i < 6)
            {
                obj = marketManagerScript.BlackMarketAddifyer[i].objectToAdd;
            }
            else
            {
                int spec = GameManager.Instance.bonusAbilityStrengthLevel;
                if (spec < 2 && !withSpec)
                {
                    List<BaseObject> _specObjects = GameManager.Instance._specialObjects;
                    if (spec == 0  && _specObjects.Count > 0)
                    {
                        for (int j = 0; j < _specObjects.Count; j++)
                        {
                            if (_specObjects[j].ObjectID == 206)
                            {
                                obj = _specObjects[j];
                            }
                        }
                    }
                    else if (spec == 1 && _specObjects.Count > 0)
                    {
                        for (int j = 0; j < _specObjects.Count; j++)
                        {
                            if (_specObjects[j].ObjectID == 207)
                            {
                                obj = _specObjects[j];
                            }
                        }
                    }
                    else Debug.Log("No special objects assigned");
                    // Set even when no matching special object was found, so only one slot per
                    // refill is used for the special choice.
                    withSpec = true;
                }
                else
                {
                    obj = GetRandomObject(3);
                }
            }

            MarketSlotItem item = Instantiate(shopItemPrefab) as MarketSlotItem;
            BaseObject objectInstance = Instantiate(obj) as BaseObject;

            //Clearing the children
            foreach (Transform child in blackMarketSlots[i].transform)
            {
                blackMarketSlots[i].enabled = true;
                if (child != null)
                    Destroy(child.gameObject);
            }

            item.transform.SetParent(blackMarketSlots[i].transform, false);
            item.ReceivedSlotInfo(objectInstance);
            item.Object = objectInstance;
            item.Owner = blackMarketSlots[i];
        }
    }
    private void AssignBrotherhoodItems()
    {
         MarketManager.Instance.CheckBrotherhoodNewObject();
    }
    /// <summary>
    /// Fills as many blacksmith slots as there are ScrollItems, capped at the slot count. For
    /// example, 8 scroll items fill slots 0–7 and leave 8–11 untouched. Unlike the market, the view
    /// holds the ScrollItems object itself rather than a clone.
    /// </summary>
    private void AssignBlacksmithItems()
    {
        int blacksmithObjectSlots = Mathf.Min(marketManagerScript.ScrollItems.Count, blacksmithSlots.Length);
        for (int i = 0; i < blacksmithObjectSlots; i++)
        {
            BaseObject obj = marketManagerScript.ScrollItems[i].objectToAdd;

            //Clearing the previous item
            foreach (MarketSlotItem oldItem in blacksmithSlots[i].GetComponentsInChildren<MarketSlotItem>(true))
                Destroy(oldItem.gameObject);

            MarketSlotItem item = Instantiate(shopItemPrefab) as MarketSlotItem;
            item.transform.SetParent(blacksmithSlots[i].transform, false);
            item.ReceivedSlotInfo(obj);
            item.Object = obj;
            item.Owner = blacksmithSlots[i];
        }
    }

    /// <summary>
    /// Places the sharpening result in the result slot. It does not remove any view that is already
    /// there.
    /// </summary>
    public void ApplySharpenResult(BaseObject resultObj)
    {
        InventorySlotItem slotItem = Instantiate(slotItemPrefab) as InventorySlotItem;
        slotItem.Owner = SharpenSlot;
        slotItem.Object = resultObj;
    }

    public void PressedNewGame()
    {
        Debug.Log("New game requested");
        GameManager.Instance.RestartGame();
    }

    public void ButtonSaveGame()
    {
        GameManager.Instance.TryToSaveGame();
    }

    /// <summary>
    /// Spawns a purchase popup from the prefab and passes it the product and optional stats
    /// updater. The popup is created even when it has no PurchaseNotificator.
    /// </summary>
    public void PressedBuyItem(BaseObject _prod = null, CharacterStatsUpdater _statsUpdaterScript = null)
    {
        GameObject purchasePanel = Instantiate(purchaseCanvasPrefab) as GameObject;

        PurchaseNotificator scr = purchasePanel.GetComponent<PurchaseNotificator>();
        if (scr != null)
        {
            scr.RequestedPurchase(_prod, _statsUpdaterScript);
        }
        else Debug.Log("No purchase script");
    }

    /// <summary>
    /// Opens the craft panel with the inventory and records the tutorial step on first use. For
    /// each armor slot it applies the equipped armor's texture to the character pawn, or the
    /// default armor loaded from Resources at Armor/Default/ for the same index, so that folder
    /// needs an entry for every armor slot. It then saves player data. The buttonPressed argument
    /// is not read.
    /// </summary>
    public void ToggleInventory(bool buttonPressed)
    {
        Debug.Log("ToggleInventory");
        if (!inventoryOncePressed)
        {
            inventoryOncePressed = true;
            GameManager.Instance.tutorialStep[1] = 1;
        }
        BaseArmor[] _defaultArmors = Resources.LoadAll<BaseArmor>("Armor/Default/");

        GameManager.Instance.ButtonPlaySound();

            DisplayPanels(0);
            GameManager.Instance.LocalPlayer.CanBreak = false;

            for (int i = 0; i < GameManager.Instance.LocalPlayer.Armors.Length; i++)
            {
                BaseArmor _equippedArmor = GameManager.Instance.LocalPlayer.Armors[i];
                if (_equippedArmor != null)
                {
                    // The pawn is cached on first lookup. An equipped slot looks for the scene
                    // object CharacterDummy, and an empty slot falls back to the local player's
                    // pawn, whichever is found first.
                    if (pawn == null)
                        pawn = GameObject.Find("CharacterDummy");
                    if (pawn != null)
                    {
                        pawn.GetComponent<CombatPawn>().ApplyArmorMaterial(i, _equippedArmor.ArmorTexture);
                    }
                }
                else
                {
                    if(pawn == null)
                       pawn = GameManager.Instance.LocalPlayer.pawn;
                    if (pawn != null)
                    {
                        pawn.GetComponent<CombatPawn>().ApplyArmorMaterial(i, _defaultArmors[i].ArmorTexture);
                    }
                    else Debug.Log("Mo pawn");
                }
            }
        NetworkManager.Instance.SavePlayerData();
    }

    /// <summary>
    /// Builds the chest grid with room for all 192 slots but creates only the first
    /// _activeChestSlots. It then adds one locked line of six when that still fits. Example: 24
    /// active slots make slots 0–23 usable and 24–29 locked, since 24 + 6 = 30 ≤ 192. The chest
    /// panel is hidden afterwards.
    /// </summary>
    public void CreateChestHUD(int _activeChestSlots)
    {
        if (MagicChest != null)
        {
            activeChestSlotsCount = _activeChestSlots;
            Transform chestItemsPanel = MagicChest.transform.FindChild("ChestItemsPanel");
            Transform chestSlotsScroll = chestItemsPanel.transform.FindChild("ChestScroll");

            bool _shouldCreateLine = false;
            if (_activeChestSlots + 6 <= ChestSlotsCount) //Проверяем, не заполнен ли уже сундук
            {
                _shouldCreateLine = true;
            }

            chestSlots = new InventorySlot[ChestSlotsCount];
            for (int i = 0; i < activeChestSlotsCount; i++)
            {
                InventorySlot chestSlot = Instantiate(slotPrefab) as InventorySlot;
                chestSlot.Init(SlotLocation.MarketChest, i);
                chestSlots[i] = chestSlot;
                chestSlots[i].transform.SetParent(chestSlotsScroll, false);
                chestSlots[i].transform.SetAsLastSibling();
                chestSlots[i].gameObject.name = string.Format("ChestSlot{0}", chestSlots[i].Index);
            }
            if(_shouldCreateLine)
            {
                AddDisabledLine();
            }
            MagicChest.SetActive (false);
        }
    }

    /// <summary>
    /// Appends six slots starting at activeChestSlotsCount and disables their InventorySlot
    /// components. The first five are covered by the blocked placeholder and the sixth by the
    /// button that unlocks the line. chestSlots must already have room for those six indexes.
    /// </summary>
    private void AddDisabledLine()
    {
        Transform chestItemsPanel = MagicChest.transform.FindChild("ChestItemsPanel");
        Transform chestSlotsScroll = chestItemsPanel.transform.FindChild("ChestScroll");
        for (int i = 0; i < 6; i++)
        {
            InventorySlot chestSlot = Instantiate(slotPrefab) as InventorySlot;
            chestSlot.Init(SlotLocation.MarketChest, activeChestSlotsCount + i);
            chestSlots[activeChestSlotsCount + i] = chestSlot;
            chestSlots[activeChestSlotsCount + i].gameObject.name = string.Format("ChestSlot{0}", chestSlots[activeChestSlotsCount + i].Index);
            chestSlots[activeChestSlotsCount + i].transform.SetParent(chestSlotsScroll, false);
            chestSlots[activeChestSlotsCount + i].transform.SetAsLastSibling();
            GameObject blockedObject = null;
            if (i == 5)
            {
                blockedObject = Instantiate(ActivateLineButtonPrefab) as GameObject;
            }
            else
            {
                blockedObject = Instantiate(BlockedSlotObject) as GameObject;
            }

            blockedObject.transform.SetParent(chestSlots[activeChestSlotsCount + i].transform, false);
            // The world position is set again after parenting, so the overlay sits exactly over
            // its slot.
            blockedObject.transform.position = chestSlots[activeChestSlotsCount + i].transform.position;
            var slot = chestSlots[activeChestSlotsCount + i].GetComponent<InventorySlot>();
            slot.enabled = false;
        }
    }

    public void TestLineBuy()
    {
        if (activeChestSlotsCount <= 186)
        {
            for (int i = 0; i < 6; i++)
            {
                foreach (Transform child in chestSlots[activeChestSlotsCount + i].transform)
                {
                    StartCoroutine(DestroyWithDelay(i/ 10f, child.gameObject));
                    var slot = chestSlots[activeChestSlotsCount + i].GetComponent<InventorySlot>();
                    slot.enabled = true;
                }
            }
            activeChestSlotsCount += 6;
        }
        if (activeChestSlotsCount < ChestSlotsCount)
        {
            AddDisabledLine();
        }
    }

    /// <summary>
    /// Ждать секунд с дальнейшим уничтожением объекта
    /// </summary>
    private IEnumerator DestroyWithDelay(float delay, GameObject _obj)
    {
        yield return new WaitForSeconds(delay);
        Destroy(_obj);//Дестроим объект
    }

    /// <summary>
    /// Shows the detailed item panel and fills it from the pressed object. Nothing happens when no
    /// panel is assigned.
    /// </summary>
    public void CallDetailedDescriptionPanel(BaseObject _pressedObject)
    {
        if (itemInfoScript != null)
        {
            itemInfoScript.gameObject.SetActive(true);
            itemInfoScript.InitPanel(_pressedObject);
        }

    }

    /// <summary>
    /// Asks the sharpen window's SharpenShopCanvasController to rebuild its menu, and only logs
    /// when that component is missing.
    /// </summary>
    public void UpdateSharpenShop()
    {
        SharpenShopCanvasController scr = BlacksmithSharpen.GetComponent<SharpenShopCanvasController>();
        if (scr != null)
        {
            scr.RefreshMenu();
        }
        else Debug.Log("Mistake");
    }

    /// <summary>
    /// Shows the new-level window and sends the tabs controller the same code 17 that DisplayPanels
    /// uses for its inventory-only path.
    /// </summary>
    public void DisplayNewLevelWindow(int _unussedPoints)
    {
        newLevelWindow.SetActive(true);
        tabsControllerScript.PressedWindow(17);
    }

    /// <summary>
    /// Closes every window DisplayPanels can open, apart from a few popups. It first ends multi-tap
    /// mode, resets the tabs, closes the furnace canvas and discards an open divider. Breaking
    /// blocks is re-enabled only when the game state is Mine; in other states CanBreak keeps its
    /// current value.
    /// </summary>
    public void DeactivateAllWindows()
    {
        StopMultiTapDividing();
        tabsControllerScript.PressedWindow(-1);
        if (furnanceCanvasControllerScript != null)
        {
            furnanceCanvasControllerScript.CloseFurnaceCanvas();
        }
        if (spawnedDivider != null)
            spawnedDivider.DiscardChange();

        Craft.SetActive(false);
        Inventory.SetActive(false);
        GameSettingsWindow.SetActive(false);
        GameRestartWindow.SetActive(false);
        itemDescriptionScript.DisplayPanel(false);
        Character.SetActive(false);
        MarketCanvas.SetActive(false);
        NotificationWindow.SetActive(false);
        Guild.SetActive(false);
        Brotherhood.SetActive(false);
        BlacksmithShop.SetActive(false);
        BlacksmithSharpen.SetActive(false);
        ConductorTeleport.SetActive(false);
        BlackMarketItems.SetActive(false);
        MarketItems.SetActive(false);
        MagicChest.SetActive(false);
        ConductorMineRestart.SetActive(false);
        AcceptTeleportWindow.SetActive(false);

        if (GameManager.Instance.State == GameState.Mine)
            GameManager.Instance.LocalPlayer.CanBreak = true;
    }

    /// <summary>
    /// Passes each dug block on to the bonus ability script.
    /// </summary>
    public void ReceiveDiggingInfo(BaseBlock _diggedBlock)
    {
        bonusAbilityScript.DiggedBlock(_diggedBlock);
    }
}
