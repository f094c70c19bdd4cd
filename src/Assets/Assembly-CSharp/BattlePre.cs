/*
 * Drives the pre-battle screen, where the player picks one of up to three rivals and up to three
 * scrolls, then spends one battle charge to start a fight. ShowMessage fills the rival toggles
 * from comma-separated server fields. Update copies the selected toggle into the enemy name and
 * level labels every frame. ToBattle snapshots the chosen rival's id, name and data before handing
 * the active scrolls to CombatManager. Scroll choices are made on instantiated copies gathered
 * from the player's three inventories, and only ToBattle takes units from the real items. Battle
 * charges regenerate on a one-hour clock kept in GameManager.lastSwordAddTime and are shown as
 * sword icons with a per-second countdown.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using CyroNor;
using SimpleJSON;

public class BattlePre : MonoBehaviour
{
    /// <summary>
    /// Set in Awake to the most recently awakened BattlePre.
    /// </summary>
    public static BattlePre Instance
    {
        get { return _instance; }
    }

    public delegate void BackHandler();
    public BackHandler onBackButtonPressed;

    //Buttons
    [SerializeField] private Button battleButton;

    //Tabs
    [Header("Tabs")]
    [SerializeField] Toggle selectTab;
    [SerializeField] GameObject selectContainer;
    [SerializeField] Toggle prepareTab;
    [SerializeField] GameObject prepareContainer;
    [SerializeField] GameObject SelectEnemySet;
    [SerializeField] GameObject PrepareScrollsSet;
    public Image selectEnemyTabImage;
    public Image selectScrollTabImage;

    //Rating
    public GameObject ratingWindow;

    //BattleNumbers
    public Image[] swordsImage;
    public Sprite activeSword;
    public Sprite notActiveSword;
    /// <summary>
    /// The charge count lives on GameManager rather than here, so it outlives this screen, which
    /// Back destroys.
    /// </summary>
    public int AvailableBattles
    {
        get { return GameManager.Instance.possibleBattles; }
        set { GameManager.Instance.possibleBattles = value; }
    }
    public Text timerText;

    //Player info
    [Header("Player Info")]
    [SerializeField] private Text playerName;
    [SerializeField] private Text playerLevel;

    //Enemy info
    [Header("Enemy Info")]
    [SerializeField] private Text enemyName;
    [SerializeField] private Text enemyLevel;

    //Enemies
    [Header("Rivals")]
    [SerializeField] private GameObject EnemiesContainer;
    private ToggleGroup group;
    private Toggle[] enemies;
    private Text[] enemiesName;
    /// <summary>
    /// Switches between the rival list and the scroll setup panels, tinting the visible tab's image
    /// white and the hidden one gray. CreateHUD calls it with true, so the screen opens on rival
    /// selection.
    /// </summary>
    public void PressedSelectEnemyTab(bool selectEnemy)
    {
        if(selectEnemy == true)
        {
            PrepareScrollsSet.SetActive(false);
            SelectEnemySet.SetActive(true);
            selectEnemyTabImage.color = Color.white;
            selectScrollTabImage.color = Color.gray;
        }
        else
        {
            SelectEnemySet.SetActive(false);
            PrepareScrollsSet.SetActive(true);
            selectEnemyTabImage.color = Color.gray;
            selectScrollTabImage.color = Color.white;
        }
    }
    public void OnSelectToggleValueChanged()
    {
    }

    /// <summary>
    /// Parallel arrays indexed by rival slot 0..2 and filled by ShowMessage, so slot i matches
    /// enemies[i] and enemiesName[i]. A message with fewer entries overwrites only the leading
    /// slots, and later slots keep their earlier values.
    /// </summary>
    private int[] ids = new int[3];
    private string[] data = new string[3];
    private string[] levels = new string[3];

    /// <summary>
    /// Snapshot of the chosen rival, taken in ToBattle and exposed read-only through RivalID,
    /// RivalName and RivalData.
    /// </summary>
    private int rivalID = 0;
    private string rivalName = string.Empty;
    private string rivalData = string.Empty;

    //ScrollInventory
    [Header("Scroll Inventory")]
    [SerializeField] GameObject ScrollInventory;
    [SerializeField] GameObject ScrollContainer;

    InventorySlot[] scrollSlots;
    /// <summary>
    /// CreateHUD builds one slot per merged scroll stack here, never fewer than three. Slot i shows
    /// playerScrolls[i].
    /// </summary>
    [SerializeField]
    InventorySlot[] temporaryScrollInventory;
    [SerializeField]
    internal InventorySlot slotPrefab;

    //PrepareBattle
    [SerializeField]
    InventorySlot[] battleScrollSlots;
    /// <summary>
    /// The three chosen scrolls. Index 0 holds the Def type, and indexes 1 and 2 hold the other
    /// types. Each entry is a single-unit copy, not an inventory object.
    /// </summary>
    [SerializeField]
    BaseScroll[] activeScrolls;
    [SerializeField]
    PreBattleSlotItem slotItemPrefab;
    [SerializeField]
    Text scrollDescription;
    [SerializeField]
    InventorySlotItem inventorySlotItemPrefab;
    [SerializeField]
    GameObject slotTypeImage;
    [SerializeField]
    Sprite[] slotTypeSprite;

    //Heart of Battle
    [Header("Heart of battle")]
    public BaseObject heartBattlePrefab;

    /// <summary>
    /// Copies of every scroll in the player's inventories, merged into stacks by CreateHUD. The
    /// displayed slots index into this list.
    /// </summary>
    List<BaseObject> playerScrolls = new List<BaseObject>();
    public List<TopPlayer> topPlayers = new List<TopPlayer>(); 

    /// <summary>
    /// One charge returns every 3600 seconds (one hour), up to five charges.
    /// </summary>
    float secondsToNextBattleIncrease = 3600f;
    int maxBattlesCount = 5;
    int priceToInceaseBattles = 10;

    GameManager gameManager;

    static BattlePre _instance;

    /// <summary>
    /// InitHUD runs first because it builds the panels that the tab toggle switches. Forcing
    /// selectTab off and then on guarantees that isOn changes to true, because Unity UI raises
    /// onValueChanged only on a real change. Any listener wired to the tab therefore fires even if
    /// the toggle started on.
    /// </summary>
    void Awake()
    {
        _instance = this;

        InitHUD();

        if(selectTab.isOn)
        {
            selectTab.isOn = false;
        }

        selectTab.isOn = true;
    }


	// Use this for initialization
	void Start () {
        gameManager = GameManager.Instance;
	}

    public void ButtonSoundPlay()
    {
        GameManager.Instance.audioSource.clip = GameManager.Instance.audioManager.button;
        GameManager.Instance.audioSource.Play();
    }
	
	// Update is called once per frame
	void Update () {

        // When any rival toggle is on, the button is enabled and that rival's name and level are
        // shown, and the name label is handed to CombatManager. When none is on, the button is
        // disabled and the labels are blanked. Only the first three toggles are checked, matching
        // the three-entry rival arrays.
        if (group.AnyTogglesOn())
        {
            battleButton.interactable = true;

            if (enemies[0].isOn)
            {
                enemyName.text = enemiesName[0].text;
                enemyLevel.text = levels[0];
                CombatManager.Instance.enemyName = enemyName;
            }
            else if (enemies[1].isOn)
            {
                enemyName.text = enemiesName[1].text;
                enemyLevel.text = levels[1];
                CombatManager.Instance.enemyName = enemyName;
            }
            else if (enemies[2].isOn)
            {
                enemyName.text = enemiesName[2].text;
                enemyLevel.text = levels[2];
                CombatManager.Instance.enemyName = enemyName;
            }
        }
        else
        {
            battleButton.interactable = false;
            enemyLevel.text = string.Empty;
            enemyName.text = string.Empty;
        }
    }

    /// <summary>
    /// Deactivating hides the screen at once, and Destroy removes it at the end of the frame, so a
    /// later visit needs a new instance.
    /// </summary>
    public void Back()
    {
        if(GameManager.Instance.LocalPlayer)
        {
            GameManager.Instance.LocalPlayer.OnShowWindowState(true);
        }

        battleButton.interactable = false;
        gameObject.SetActive(false);
        GameManager.Instance.LocalPlayer.RestartMineInputCorutine();
        Destroy(gameObject);
    }

    /// <summary>
    /// Does nothing when no charges remain. At the five-charge cap the regeneration clock restarts
    /// now, so time spent at full charge does not count. For example, at 5 charges the clock is
    /// reset, the count drops to 4, and the next charge arrives an hour later.
    /// </summary>
    public void ToBattle()
    {
        if (AvailableBattles <= 0)
            return;

        if(AvailableBattles == maxBattlesCount)
        {
            GameManager.Instance.lastSwordAddTime = System.DateTime.Now;
        }

        AvailableBattles = AvailableBattles - 1;

        battleButton.interactable = false;
        CombatManager.Instance.battleWithBot = false;
        if (enemies[0].isOn)
        {
            rivalID = IDs[0];
            rivalName = enemiesName[0].text;
            rivalData = Data[0];
        }
        else if (enemies[1].isOn)
        {
            rivalID = IDs[1];
            rivalName = enemiesName[1].text;
            rivalData = Data[1];
        }
        else if (enemies[2].isOn)
        {
            rivalID = IDs[2];
            rivalName = enemiesName[2].text;
            rivalData = Data[2];
        }

        // The scrolls are handed over first. Then one unit of each chosen scroll's type is removed
        // from the player's real inventories, and empty slots are skipped.
        CombatManager.Instance.AssignScrollsToBattle(activeScrolls);

        for (int i = 0; i < activeScrolls.Length; i++)
        {
            if (activeScrolls[i] != null)
            {
                ClearListOfScrolls(activeScrolls[i]);
            }
        }

        GameManager.Instance.BeginNewBattle();
    }

    /// <summary>
    /// Starts a bot fight without spending a charge and without picking a rival or scrolls.
    /// </summary>
    public void BattleWithBot()
    {
        CombatManager.Instance.battleWithBot = true;
        GameManager.Instance.BeginNewBattle();
    }

    /// <summary>
    /// These properties return the arrays themselves, so writes through them change this screen's
    /// rival data.
    /// </summary>
    public int[] IDs
    {
        get { return ids; }
    }

    public string[] Data
    {
        get { return data; }
    }

    public string[] Levels
    {
        get { return levels; }
    }
    public int RivalID
    {
        get { return rivalID; }
    }
    public string RivalName
    {
        get { return rivalName; }
    }
    public string RivalData
    {
        get { return rivalData; }
    }

    /// <summary>
    /// Reads comma-separated strings under list, names, levels and data, one entry per rival. All
    /// toggles are first disabled and blanked, then up to three entries are copied into the arrays.
    /// int.Parse throws on a non-numeric id.
    /// </summary>
    public void ShowMessage(ExpandoObject data)
    {
        enemies[0].interactable = false;
        enemies[1].interactable = false;
        enemies[2].interactable = false;

        enemiesName[0].text = string.Empty;
        enemiesName[1].text = string.Empty;
        enemiesName[2].text = string.Empty;

        string raw = string.Empty;
        data.TryGetMember<string>("list", out raw);

        string[] list = raw.Split(',');

        for (int i = 0; i < list.Length && i < ids.Length; i++)
        {
            ids[i] = int.Parse(list[i]);
        }

        raw = string.Empty;
        data.TryGetMember<string>("names", out raw);

        string[] names = raw.Split(',');

        raw = string.Empty;
        data.TryGetMember<string>("levels", out raw);

        string[] raw_levels = raw.Split(',');

        for (int i = 0; i < raw_levels.Length && i < levels.Length; i++)
        {
            levels[i] = raw_levels[i];
        }

        raw = string.Empty;
        data.TryGetMember<string>("data", out raw);

        string[] rivalsData = raw.Split(',');

        for (int i = 0; i < rivalsData.Length && i < this.data.Length; i++)
        {
            this.data[i] = rivalsData[i];
        }

        // The clamp enables at least one and at most three slots. For example, names "a,b" enables
        // slots 0 and 1, and an empty names string splits into one empty entry, which still
        // enables slot 0.
        for (int i = 0; i < Mathf.Clamp(names.Length, 1, 3); i++)
        {
            enemies[i].interactable = true;
            enemiesName[i].text = names[i];
        }
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Builds the rival toggles from EnemiesContainer's children. Each child needs a Toggle and a
    /// child named Name carrying a Text. Every toggle starts off and disabled until ShowMessage
    /// enables it. The group comes from the first toggle, so all rival toggles must share it for
    /// Update's AnyTogglesOn check. LocalPlayer must already exist because its name and level are
    /// read here.
    /// </summary>
    void InitHUD()
    {
        activeScrolls = new BaseScroll[3];

        scrollSlots = new InventorySlot[ScrollContainer.transform.childCount];

        for (int i = 0; i < scrollSlots.Length; i++)
        {
            scrollSlots[i] = ScrollContainer.transform.GetChild(i).GetComponent<InventorySlot>();
        }

        enemies = new Toggle[EnemiesContainer.transform.childCount];
        enemiesName = new Text[enemies.Length];

        for (int i = 0; i < enemies.Length; i++)
        {
            enemies[i] = EnemiesContainer.transform.GetChild(i).GetComponent<Toggle>();
            enemies[i].interactable = false;
            enemies[i].isOn = false;

            enemiesName[i] = enemies[i].transform.FindChild("Name").GetComponent<Text>();
            enemiesName[i].text = string.Empty;
        }

        group = enemies[0].group;
        battleButton.interactable = false;

        playerName.text = GameManager.Instance.LocalPlayer.PlayerName;
        playerLevel.text = GameManager.Instance.LocalPlayer.Level.ToString();

        ChangeScrollDiscription(string.Empty);

        CreateHUD();
    }

    public void CreateHUD()
    {
        Player player = GameManager.Instance.LocalPlayer;

        if (player != null)
        {
            if (ScrollInventory != null)
            {
                Transform invPanel = ScrollInventory.transform.FindChild("Inventory Panel");
                Transform scrollInv = invPanel.FindChild("Inventory Scroll");

                bool getScrolls = GetListOfScrolls();

                int playerScrollsCount = 0;

                if (getScrolls)
                {
                    // Merges stacks with the same ObjectID. When entry i fits into another entry t
                    // without exceeding MaxStackSize, t takes the sum and i is removed. i then
                    // steps back so the element shifted into i is checked too. For example, sizes
                    // 2 and 3 with a maximum of 10 become one entry of 5, but with a maximum of 4
                    // they stay separate.
                    for (int i = 0; i < playerScrolls.Count; i++)
                    {
                        for (int t = 0; t < playerScrolls.Count; t++)
                        {
                            if ((playerScrolls[i].ObjectID == playerScrolls[t].ObjectID) && (i != t) && (playerScrolls[i].StackSize + playerScrolls[t].StackSize <= playerScrolls[i].MaxStackSize))
                            {
                                playerScrolls[t].StackSize = playerScrolls[i].StackSize + playerScrolls[t].StackSize;

                                playerScrolls.RemoveAt(i);
                                i--;
                                break;
                            }
                        }
                    }

                    playerScrollsCount = playerScrolls.Count;

                    // At least three slots are created. For example, one stack gives three slots
                    // with only the first filled, and five stacks give five filled slots.
                    int slotsCount = 0;
                    
                    if (playerScrollsCount >= 3)
                    {
                        slotsCount = playerScrollsCount;
                    }
                    else
                    {
                        slotsCount = 3;
                    }

                    temporaryScrollInventory = new InventorySlot[slotsCount];

                    if (scrollInv != null)
                    {
                        for (int i = 0; i < slotsCount; i++)
                        {
                            InventorySlot slot = Instantiate(slotPrefab);
                            slot.Init(SlotLocation.ScrollInvetory, i);
                            temporaryScrollInventory[i] = slot;
                            temporaryScrollInventory[i].transform.SetParent(scrollInv, false);
                            temporaryScrollInventory[i].transform.SetAsLastSibling();
                            temporaryScrollInventory[i].gameObject.name = string.Format("SCroll Inventory Slot {0}", temporaryScrollInventory[i].Index);

                            slot.transform.GetComponent<InventorySlot>().enabled = false;

                            // Only the first playerScrollsCount slots get an item, so slots past
                            // the list stay empty.
                            if (i <= playerScrollsCount - 1)
                            {
                                PreBattleSlotItem cell = Instantiate(slotItemPrefab);
                                cell.transform.SetParent(temporaryScrollInventory[i].transform, false);
                                cell.ReceivedSlotInfo(playerScrolls[i], this);
                            }
                        }
                    }
                }
            }
            UpdateActiveScrollsHUD();
        }

        PressedSelectEnemyTab(true);
    }

    /// <summary>
    /// Runs after Awake, so the HUD exists. Each time the screen is shown, it registers itself on
    /// GameManager and recounts charges, which also restarts the countdown.
    /// </summary>
    private void OnEnable()
    {
        GameManager.Instance.battlePreScript = this;
        UpdatePossibleBattlesInfo();
    }

    /// <summary>
    /// Get the list of scroll from player inventory
    /// </summary>
    bool GetListOfScrolls()
    {
        Player player = GameManager.Instance.LocalPlayer;

        BaseObject[] hotInventory = player.HotInventory;
        foreach (BaseObject scroll in hotInventory)
        {
            if (scroll is BaseScroll)
            {
                playerScrolls.Add(Instantiate<BaseObject>(scroll));
            }
        }

        BaseObject[] inventory = player.Inventory;
        foreach (BaseObject scroll in inventory)
        {
            if (scroll is BaseScroll)
            {
                playerScrolls.Add(Instantiate<BaseObject>(scroll));
            }
        }

        BaseObject[] marketChestInventory = player.MarketChestInventory;
        foreach (BaseObject scroll in marketChestInventory)
        {
            if (scroll is BaseScroll)
            {
                playerScrolls.Add(Instantiate<BaseObject>(scroll));
            }
        }
        return true;
    }

    /// <summary>
    /// Takes one unit from the first stack matching the scroll's ObjectID, searching the hot bar,
    /// then the inventory, then the market chest. A stack of one is destroyed instead. It returns
    /// true whether or not a match was found.
    /// </summary>
    bool ClearListOfScrolls(BaseScroll scroll)
    {
        Player player = GameManager.Instance.LocalPlayer;

        BaseObject[] hotInventory = player.HotInventory;
        foreach (BaseObject scr in hotInventory)
        {
            if (scr is BaseScroll && scr.ObjectID == scroll.ObjectID)
            {
                if (scr.StackSize > 1)
                {
                    scr.StackSize--;
                }
                else
                {
                    Destroy(scr);
                }
                return true;
            }
        }

        BaseObject[] inventory = player.Inventory;
        foreach (BaseObject scr in inventory)
        {
            if (scr is BaseScroll && scr.ObjectID == scroll.ObjectID)
            {
                if (scr.StackSize > 1)
                {
                    scr.StackSize--;
                }
                else
                {
                    Destroy(scr);
                }
                return true;
            }
        }

        BaseObject[] marketChestInventory = player.MarketChestInventory;
        foreach (BaseObject scr in marketChestInventory)
        {
            if (scr is BaseScroll && scr.ObjectID == scroll.ObjectID)
            {
                if (scr.StackSize > 1)
                {
                    scr.StackSize--;
                }
                else
                {
                    Destroy(scr);
                }
                return true;
            }
        }

        return true;
    }

    void AddItemsToList(BaseObject[] _arrayToAdd)
    {
        foreach (BaseObject generalObject in _arrayToAdd)
        {
            if (generalObject is BaseScroll)
            {
                playerScrolls.Add(generalObject);
            }
        }
    }

    public void ChangeScrollDiscription(string _text)
    {
        scrollDescription.text = _text;
    }

    /// <summary>
    /// Toggles a scroll. If a copy with the same ObjectID is already active, it is removed.
    /// Otherwise a single-unit copy is placed: Def scrolls replace slot 0, and other scrolls go
    /// into slot 1, pushing slot 1's scroll to slot 2 and dropping slot 2's. For example, choosing
    /// non-Def scrolls A, B and C leaves [empty, C, B].
    /// </summary>
    public void PressedPlayersScroll(BaseObject _pressedScrollObject)
    {
        for (int i = 0; i < activeScrolls.Length; i++)
        {
            if (activeScrolls[i] != null && _pressedScrollObject.ObjectID == activeScrolls[i].ObjectID)
            {
                activeScrolls[i] = null;
                UpdateActiveScrollsHUD();
                UpdateTemporaryScrollHud();

                return;
            }
        }

        BaseScroll objectScroll = (BaseScroll)Instantiate<BaseObject>(_pressedScrollObject);
        objectScroll.StackSize = 1;
        if (objectScroll.typeScroll == BaseScroll.Type.Def)
        {
            activeScrolls[0] = objectScroll;
        }
        else
        {
            if (activeScrolls[1] == null)
            {
                activeScrolls[1] = objectScroll;
            }
            else
            {
                activeScrolls[2] = activeScrolls[1];
                activeScrolls[1] = objectScroll;
            }
        }
        UpdateActiveScrollsHUD();
        UpdateTemporaryScrollHud();
    }

    /// <summary>
    /// Rebuilds the three battle slots. Old children are destroyed, then each filled slot gets an
    /// item cell and each empty slot gets a placeholder image, with sprite 0 for the Def slot and
    /// sprite 1 for the others. Destroy acts at frame end, so old and new children coexist until
    /// then.
    /// </summary>
    void UpdateActiveScrollsHUD()
    {
        for (int i = 0; i < activeScrolls.Length; i++)
        {
            foreach (Transform child in battleScrollSlots[i].transform)
            {
                if (child != null)
                {
                    Destroy(child.gameObject);
                }
            }
            if (activeScrolls[i] != null)
            {
                InventorySlotItem cell = Instantiate(inventorySlotItemPrefab);
                cell.transform.SetParent(battleScrollSlots[i].transform, false);
                cell.Object = activeScrolls[i];
                cell.transform.position = battleScrollSlots[i].transform.position;
            }
            else
            {
                GameObject slotTypeImg = Instantiate(slotTypeImage);
                if (i == 0)
                {
                    slotTypeImg.GetComponent<Image>().sprite = slotTypeSprite[0];
                }
                else
                {
                    slotTypeImg.GetComponent<Image>().sprite = slotTypeSprite[1];
                }
                slotTypeImg.transform.SetParent(battleScrollSlots[i].transform, false);
                slotTypeImg.transform.position = battleScrollSlots[i].transform.position;
            }
        }
    }

    /// <summary>
    /// Asks each inventory cell to refresh against the active scrolls. It relies on slot i's first
    /// child being its item, which CreateHUD guarantees for i below playerScrolls.Count.
    /// </summary>
    void UpdateTemporaryScrollHud()
    {
        if (playerScrolls.Count == 0)
        {
            return;
        }

        for (int i = 0; i < playerScrolls.Count; i++)
        {
            PreBattleSlotItem scroll = temporaryScrollInventory[i].transform.GetChild(0).GetComponent<PreBattleSlotItem>();
            if (scroll != null)
            {
                scroll.RefreshScrollDisplay(activeScrolls);
            }
        }
    }

    /// <summary>
    /// Stops any running countdown, then credits charges earned since lastSwordAddTime. The clock
    /// advances by whole hours only, so leftover time carries over. For example, 2 charges and 7500
    /// s elapsed gives 2 new charges, the clock moves 7200 s, and 300 s count towards the next
    /// charge. When charges were just credited, the countdown gets the full 7500 s, ends on its
    /// first tick and recounts from the advanced clock.
    /// </summary>
    int ReturnAvailableBattlesCount()
    {
        StopAllCoroutines();

        int battlesCount = GameManager.Instance.possibleBattles;
        if (battlesCount < maxBattlesCount)
        {
            DateTime dt_last = GameManager.Instance.lastSwordAddTime;
            DateTime dt_now = DateTime.Now;

            TimeSpan ts = dt_now.Subtract(dt_last);
            double total_seconds = ts.TotalSeconds;
            int battles = Mathf.FloorToInt((float)total_seconds / secondsToNextBattleIncrease);
            if (battles > 0)
            {
                GameManager.Instance.lastSwordAddTime = dt_last.AddSeconds(battles * secondsToNextBattleIncrease);
                battlesCount += battles;
                AvailableBattles = Mathf.Clamp(battlesCount, 0, maxBattlesCount);
            }

            if (AvailableBattles < maxBattlesCount)
            {
                StartCoroutine(CoundDownTimer((float)total_seconds));
            }
        }
        return AvailableBattles;
    }

    /// <summary>
    /// Ticks once per second and shows the time left as minutes and zero-padded seconds. For
    /// example, 3475 s elapsed leaves 125 s, shown as 2:05. When the time is up it recounts
    /// charges, which starts a fresh countdown while still below the cap.
    /// </summary>
    IEnumerator CoundDownTimer(float _secondsPassedFromLastBattle)
    {
        bool timerOn = true;
        while (timerOn)
        {
            yield return new WaitForSeconds(1.0f);
            float _secondsRestToNextSword = (secondsToNextBattleIncrease - _secondsPassedFromLastBattle);
            if (_secondsRestToNextSword <= 0)
            {
                UpdatePossibleBattlesInfo();
                timerText.text = string.Empty;
                timerOn = false;
                break;
            }

            float minutes = Mathf.Floor(_secondsRestToNextSword / 60);
            int seconds = (int)(_secondsRestToNextSword - (minutes * 60));

            if (seconds > 9)
            {
                timerText.text = string.Empty + (int)minutes + ":" + seconds;
            }
            else
            {
                timerText.text = string.Empty + (int)minutes + ":0" + seconds;
            }

            _secondsPassedFromLastBattle++;
        }
    }

    /// <summary>
    /// Lights the first N sword icons for N charges and dims the rest.
    /// </summary>
    void UpdatePossibleBattlesInfo()
    {
        int checkBattlesCount = ReturnAvailableBattlesCount();
        for (int i = 0; i < swordsImage.Length; i++)
        {
            if (i < checkBattlesCount)
            {
                swordsImage[i].sprite = activeSword;
            }
            else
            {
                swordsImage[i].sprite = notActiveSword;
            }
        }
    }

    /// <summary>
    /// Needs an AdvertisementView component on the GameManager's object.
    /// </summary>
    public void DisplayVideoAds()
    {
        AdvertisementView adView = GameManager.Instance.gameObject.GetComponent<AdvertisementView>();
        adView.ShowRewardedAd();
    }

    /// <summary>
    /// The purchase is offered only below five charges. A fresh copy of heartBattlePrefab is given
    /// both to StoreProcessor.obj and to the player's buy dialog.
    /// </summary>
    public void IncreaseBattleCountByDiamond()
    {
        if (AvailableBattles < 5)
        {
            BaseObject heartOfBattle = Instantiate(heartBattlePrefab) as BaseObject;
            StoreProcessor.obj = heartOfBattle;
            GameManager.Instance.LocalPlayer.PlayerHUD.PressedBuyItem(heartOfBattle);
        }
    }

    /// <summary>
    /// Grants time rather than a charge directly. Moving lastSwordAddTime back by an hour (or half
    /// an hour when full is false) plus one second lets the recount credit it. For example, with
    /// 1000 s elapsed a full grant makes it 4601 s, which adds one charge and carries 1001 s over.
    /// A half grant makes it 2801 s, which only shortens the wait.
    /// </summary>
    public void IncreaseBattle(bool full = true)
    {
        DateTime dt = GameManager.Instance.lastSwordAddTime;
        float seconds = secondsToNextBattleIncrease;
        if (!full) seconds /= 2;

        GameManager.Instance.lastSwordAddTime = dt.AddSeconds((-1f * seconds) - 1);

        timerText.text = string.Empty;

        UpdatePossibleBattlesInfo();
    }

    public void GetTopPlayers()
    {
        NetworkManager.Instance.Request("player.GetRating", null);
    }

    /// <summary>
    /// Parses a JSON reply whose result array holds name, exp and id for each player and writes
    /// them into topPlayers in order. The window opens once parsing succeeds and closes again if
    /// result has no first entry. Entry 0 always gets an id, but later rows get one only when their
    /// id text exists.
    /// </summary>
    public void OpenRatingWindow(string parametrs)
    {
        JSONNode multipleResult = JSONNode.Parse(parametrs);
        if (multipleResult != null)
        {
            ratingWindow.SetActive(true);

            if (multipleResult["result"] != null)
            {
                if (multipleResult["result"][0] != null)
                {
                    topPlayers[0].name.text = multipleResult["result"][0]["name"];
                    topPlayers[0].rating.text = multipleResult["result"][0]["exp"];
                    topPlayers[0].id.text = multipleResult["result"][0]["id"];

                    for (int i = 1; i < multipleResult["result"].Count; i++)
                    {
                        if (multipleResult["result"][i] != null)
                        {
                            topPlayers[i].name.text = multipleResult["result"][i]["name"];
                            topPlayers[i].rating.text = multipleResult["result"][i]["exp"];
                            if (topPlayers[i].id != null)
                            {
                                topPlayers[i].id.text = multipleResult["result"][i]["id"];
                            }
                        }
                    }

                }
                else
                {
                    ratingWindow.SetActive(false);
                }
            }
        }
    }
}
