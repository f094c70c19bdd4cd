/*
 * Runs the game as one persistent manager that moves the player between the mining, fighting and
 * market scenes, and writes and reads a single JSON save file. The manager, the camera, the event
 * system, the swap canvas, the player, the mine and the top panel are all kept alive with
 * DontDestroyOnLoad, so they survive each scene load. Start checks whether the save file exists.
 * If it does, it loads the game; if not, it opens the name window, whose AssignNameAndStart begins
 * a new game. Both paths run the OnMineState coroutine, which loads the mining scene, creates the
 * player and the mine, and then either applies the save or sets up a new game. TryToSaveGame runs
 * before each battle and when the app quits, loses focus or pauses. It gathers save data from the
 * mine, the player and the market into one GameSave. The class also decides teleport prices by
 * biome, checks for the teleport artifact, and manages the block-placing UI on the swap canvas.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.IO;
using System;
using MiniIT;
using Random = UnityEngine.Random;

public class GameManager : MonoBehaviour
{
    protected static GameManager _instance;
    public static GameManager Instance
    {
        get
        {
            // The cached instance is filled lazily. The getter first searches the scene for an
            // existing GameManager. Only if none is found does it create a new GameObject named
            // "Game Manager" and add the component to it.
            if (_instance == null)
            {
                GameManager instance = FindObjectOfType(typeof(GameManager)) as GameManager;
                if (instance == null)
                {
                    GameObject obj = new GameObject();
                    obj.name = "Game Manager";
                    _instance = obj.AddComponent(typeof(GameManager)) as GameManager;
                }
                else
                {
                    _instance = instance;
                }
            }
            return _instance;
        }
    }

    public bool battleWithBot = false;

    [SerializeField]
    private string MiningScene;
    [SerializeField]
    private string FightingScene;
    [SerializeField]
    private string MarketScene;

	[SerializeField]
	private TopPanelUI TopPanelPrefab;
	[SerializeField]
	private Player PlayerPrefab;
	[SerializeField]
	private Mine MinePrefab;

    [SerializeField]
    private BaseBlockPlacer blockPlacerPrefab;
    /// <summary>
    /// Holds the one active block placer, so that StartBlockPlacing can destroy the previous placer
    /// before making a new one, and ResetPlacing can remove it.
    /// </summary>
    private GameObject placer;

    [SerializeField]
    protected GameObject framePrefab;
    [SerializeField]
    private BreakProgressBar breakBarPrefab;

    private TopPanelUI topPanel;
    private TopPanelUI topPanelUIScript;
    protected Mine mine;
    /// <summary>
    /// Holds the instantiated background of the current mine. It is not marked DontDestroyOnLoad,
    /// so each scene load removes it, which is why OnMineState creates it again on every entry.
    /// </summary>
    GameObject mineBacground;
    private GameState state;

    public Mine currentMine
    {
        get { return mine; }
    }

    public GameObject FramePrefab
    {
        get { return framePrefab; }
    }

    public BaseBlockPlacer BlockPlacerPrefab
    {
        get { return blockPlacerPrefab; }
    }

    public BreakProgressBar BreakBarPrefab
    {
        get { return breakBarPrefab; }
    }

    public TopPanelUI TopPanelUIScript
    {
        // This reads from the instance made in BeginGame, so it only works after BeginGame has
        // instantiated the top panel.
        get { return topPanel.GetComponent<TopPanelUI>(); }
    }

    public bool FirstStart
    {
        get
        {
            return firstStart;
        }
    }

    public GameState State
    {
        get { return state; }
        // The setter is private, so the state changes only through this class's own scene
        // transitions.
        private set { state = value; }
    }

    /// <summary>
    /// Found by name in Start and shared statically. Block placers are parented to it, and entering
    /// a battle destroys its first child.
    /// </summary>
    protected static GameObject swapCanvas;

    public static GameObject SwapCanvas
    {
        get { return swapCanvas; }
    }

    /// <summary>
    /// Indexed by currentBiomID in RegMine and NewBiom, and by mine.mineNumber in OnMineState, to
    /// pick a mine prefab and its background.
    /// </summary>
    public Mine[] minesArray;

    /// <summary>
    /// Set to 0 on a new game and raised by GoToNewBiom up to minesArray.Length - 1. TeleportPrice
    /// and TeleportMinimumLevel read it.
    /// </summary>
    public int currentBiomID;

    #region TEST_BOT_SPAWN
    /// <summary>
    /// These rarity lists are filled in Awake from every BaseObject asset found under Resources.
    /// </summary>
    public List<BaseObject> _simpleObjects;
    [HideInInspector]
    public List<BaseObject> _rareObjects;
    [HideInInspector]
    public List<BaseObject> _legendaryObjects;
    [HideInInspector]
    public List<BaseObject> _specialObjects;
    /// <summary>
    /// GetRandomGemContainer picks one entry from this list uniformly at random.
    /// </summary>
    public List<PickUpContainer> gemFragments;
    [HideInInspector]
    public int openNumber;
    [HideInInspector]
    public AudioManager audioManager;
    [HideInInspector]
    public AudioSource audioSource;
    #endregion
    public Vector3 playerPos;
    public bool Digging
    {
        get { return digging; }
        // The setter also passes the new value to the local player's HUD, so it needs localPlayer
        // to exist already.
        set
        {
            digging = value;
            localPlayer.PlayerHUD.bonusAbilityScript.DiggingStart(value);
        }
    }

    private bool digging;
    public float timeAfterGameLoad;
    public DateTime lastSwordAddTime;

    public BattlePre battlePreScript;

    public int bonusAbilityStrengthLevel;

    /// <summary>
    /// Caps the frame rate, sorts every BaseObject asset by rarity, and caches the sibling
    /// managers. Each asset is tested against all four rarities with separate checks. An asset with
    /// any other rarity goes into no list.
    /// </summary>
    void Awake()
	{
        Application.targetFrameRate = 200;
        _simpleObjects = new List<BaseObject>();
        _rareObjects = new List<BaseObject>();
        _legendaryObjects = new List<BaseObject>();
        // An empty path makes LoadAll search every Resources folder in the project.
        BaseObject[] _ObjectArray = Resources.LoadAll<BaseObject>(string.Empty);


        for (int i = 0; i < _ObjectArray.Length; i++)
        {
            if (_ObjectArray[i].objectRarity == BaseObject.Rarity.Simple)
            {
                _simpleObjects.Add(_ObjectArray[i]);
            }
            if (_ObjectArray[i].objectRarity == BaseObject.Rarity.Rare)
            {
                _rareObjects.Add(_ObjectArray[i]);
            }
            if (_ObjectArray[i].objectRarity == BaseObject.Rarity.Legendary)
            {
                _legendaryObjects.Add(_ObjectArray[i]);
            }
            if (_ObjectArray[i].objectRarity == BaseObject.Rarity.Special)
            {
                _specialObjects.Add(_ObjectArray[i]);
            }
        }

        // These components must sit on the same GameObject as this manager; otherwise the fields
        // stay null and later calls through them fail.
        combatManager = GetComponent<CombatManager>();
        marketManager = GetComponent<MarketManager>();
        options = GetComponent<OptionsManager>();
    }

    /// <summary>
    /// Set by PlayerReceivedNewLevel and used only on a plain return to the mine (transitionType
    /// 0). OnMineState then shows the level window and clears both values.
    /// </summary>
    bool newLevelReceived;
    int unussedPointsDisplay;

    /// <summary>
    /// Stays true only when BeginGame is called for a new game; any other start type clears it.
    /// </summary>
    bool firstStart = true;

    protected Player localPlayer;

    /// <summary>
    /// Blocks a second save from starting while one is running. The finally block in TryToSaveGame
    /// clears it.
    /// </summary>
    bool alreadySaving;

    /// <summary>
    /// Captured in BeginGame for a new game, then passed to ChangePlayerBalance together with the
    /// starting 50 diamonds.
    /// </summary>
    int playerSavedDiamonds;

    public int possibleBattles = 4;

    /// <summary>
    /// Cleared while a new mine is being generated. When it is false, OnMineState keeps the load
    /// screen in loadScreen instead of destroying it.
    /// </summary>
    public bool generationIsFinished = true;

    // Use this for initialization
    void Start()
    {
        generationIsFinished = true;
        audioManager = GetComponent<AudioManager>();
        audioSource = GetComponent<AudioSource>();
        // Stops the device screen from dimming or locking during play.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        // The manager, the EventSystem and the main camera are made persistent before the first
        // scene change. This needs an EventSystem in the opening scene, because FindObjectOfType
        // would return null without one.
        DontDestroyOnLoad(gameObject);
		DontDestroyOnLoad(FindObjectOfType<UnityEngine.EventSystems.EventSystem>().gameObject);
		DontDestroyOnLoad(Camera.main.gameObject);
        swapCanvas = GameObject.Find("Swap Canvas");
        if (swapCanvas != null)
        {
            DontDestroyOnLoad(swapCanvas);
        }
        // Runs last, so that every persistent object is already marked before the first scene load
        // starts.
        DefineGameStartMethod();
    }

    public Player LocalPlayer
    {
        get { return localPlayer; }
    }

    /// <summary>
    /// Returns the player at the given position among the Player objects that FindObjectsOfType
    /// finds. It returns null when none exist or when index is not below their count.
    /// </summary>
    public Player GetPlayer(int index = 0)
    {
        Player[] players = FindObjectsOfType<Player>();
        if (players.Length > 0 && index < players.Length)
            return (players[index]);
        return (null);
    }

    /// <summary>
    /// Both actions start as empty lambdas, so invoking them works with no subscribers.
    /// onMineTeleported fires after the mining scene loads; onMineLeave fires after the battle or
    /// market scene loads.
    /// </summary>
    public static Action onMineTeleported = () => { };

    public static Action onMineLeave = () => { };

    /// <summary>
    /// Saves only when the state is not Battle, no save is already running, and the mine exists and
    /// has at least one BlockContainer. The mine, player and market saves are combined into one
    /// GameSave, and the save file is overwritten. If any part returns null, it logs an error and
    /// writes nothing.
    /// </summary>
    public void TryToSaveGame()
    {
        bool emptyMine = false;
        if (mine != null)
        {
            GameObject mineObj = mine.gameObject;
            // The true argument also counts inactive children, so a mine that was deactivated for
            // the battle or the market still counts as not empty.
            BlockContainer[] blocks = mineObj.GetComponentsInChildren<BlockContainer>(true);
            if (blocks.Length == 0)
                emptyMine = true;
        }
        else
            emptyMine = true;

        if (State != GameState.Battle)
        {
            if (!alreadySaving && !emptyMine)
            {
                // The flag is set before the try and cleared in finally. An exception from any
                // MakeSaveData call therefore still resets it, although the exception itself still
                // propagates.
                alreadySaving = true;

                try
                {
                    MineSave mineSv = mine.MakeSaveData();
                    PlayerSave plSave = localPlayer.MakePlayerSave();
                    MarketSave mkSave = marketManager.MakeSaveData();

                    if (mineSv != null && plSave != null && mkSave != null)
                    {
                        GameSave gameSave = new GameSave();
                    
                        gameSave.SavedMine = mineSv;
                        gameSave.SavedPlayer = plSave;
                        gameSave.savedMarket = mkSave;

                        if (gameSave != null)
                        {
                            // TryToLoadGame reads the keys SavedMine, SavedPlayer and savedMarket
                            // from this text, so renaming those GameSave members would break
                            // existing save files.
                            string jsonString = JsonUtility.ToJson(gameSave);
                            var N = SimpleJSON.JSON.Parse(jsonString);

                            File.WriteAllText(Application.persistentDataPath + "/MyMineSave.sav", jsonString);

                            Debug.Log("Save complete");
                        }
                    }
                    else
                    {
                        Debug.LogError("No Mine or/and Player save");
                    }
                }
                finally
                {
                    alreadySaving = false;
                }
            }
            else
            {
                Debug.LogWarning("Already Saving");
            }
        }
		else {
            Debug.LogError("Empty mine");
        }
    }

    /// <summary>
    /// Does nothing when there is no mine or no save file. Otherwise each part of the file is
    /// turned back into JSON text and applied in this order: mine, player, market. Exceptions are
    /// not caught here; they reach the catch block in OnMineState.
    /// </summary>
    void TryToLoadGame()
    {
        if (mine != null)
        {
            if (File.Exists(Application.persistentDataPath + "/MyMineSave.sav"))
            {
                string _json = File.ReadAllText(Application.persistentDataPath +
                                            "/MyMineSave.sav");

                var N = SimpleJSON.JSON.Parse(_json);

                // ToString on a SimpleJSON node writes that subtree out as JSON text, which each
                // ApplySave method then parses on its own.
                string saveMine = N["SavedMine"].ToString();
                string savePlayer = N["SavedPlayer"].ToString();
                string saveMarket = N["savedMarket"].ToString();

                mine.ApplySaveData(saveMine);
                localPlayer.ApplySaveGame(savePlayer);
                marketManager.ApplySaveData(saveMarket);
            }
        }
    }

    [SerializeField]
    private MainMenuScript startScript;

    string newPlayerName;

    public string NewPlayerName
    {
        get
        {
            return newPlayerName;
        }

        set
        {
            newPlayerName = value;
        }
    }

    /// <summary>
    /// The existence of the save file alone decides whether to load or to start over. When no save
    /// exists and startScript is unassigned, it only prints a message and no game begins.
    /// </summary>
    public void DefineGameStartMethod()
    {
        if (File.Exists(Application.persistentDataPath + "/MyMineSave.sav"))
        {
            BeginGame((int)startType.Load);
        }
        else
        {
            if (startScript != null)
                startScript.StartEnterNameWindow();
            else
                print("Mistake");
        }
    }

    /// <summary>
    /// The name is stored here and applied to the player and the HUD later, in OnMineState, once
    /// the player exists.
    /// </summary>
    public void AssignNameAndStart(string _name)
    {
        NewPlayerName = _name;
        BeginGame((int)startType.NewGame);
    }

    bool clearSave;

    /// <summary>
    /// Setting clearSave makes OnApplicationQuit delete the save file instead of writing it, so the
    /// next launch goes to name entry.
    /// </summary>
    public void RestartGame()
    {
        clearSave = true;
        Application.Quit();
    }

    /// <summary>
    /// Takes a startType cast to int. Every call creates a new top panel when a prefab is set. The
    /// failed-load path in OnMineState destroys the old panel before calling this again.
    /// </summary>
    public void BeginGame(int gameState)
    {
        if (TopPanelPrefab != null)
        {
            topPanel = Instantiate(TopPanelPrefab);
            DontDestroyOnLoad(topPanel.gameObject);
        }

        if (gameState != (int)startType.NewGame)
        {
            firstStart = false;
        }
        else
            playerSavedDiamonds = GetDiamodBalance();

        StartCoroutine(OnMineState(gameState));
    }

    public GameObject loadScreen;

    /// <summary>
    /// Leaving a battle is allowed only once the combat manager reports the battle finished; from
    /// any other state it always goes ahead. The camera is detached and reset to (0, 1, -10), and
    /// the top panel hidden in BeginNewBattle is shown again. OnMineState runs with type 0, so the
    /// existing mine is reused.
    /// </summary>
    public void GoToMine()
    {
        bool proceed = false;
        audioSource.Stop();
        if (State == GameState.Battle)
            proceed = CombatManager.Instance.isBattleFinished;
        else
            proceed = true;

        // Set whenever the state is Battle, even if the battle is not finished. In that case
        // OnMineState does not run here.
        if (State == GameState.Battle)
            generationIsFinished = true;

        if (proceed)
        {
            Camera.main.transform.SetParent(null);
            Camera.main.transform.position = new Vector3(0, 1f, -10);
            DontDestroyOnLoad(Camera.main);

            topPanel.gameObject.SetActive(true);

            StartCoroutine(OnMineState());
            MarketManager.MarketState = false;
        }
    }

    /// <summary>
    /// A transitionType of 0 means a plain return to the mine; other values are cast from
    /// startType. A mine is created only when none exists and transitionType is positive. Otherwise
    /// the existing persistent mine is reactivated.
    /// </summary>
    IEnumerator OnMineState(int transitionType = 0)
    {

        if (!string.IsNullOrEmpty(MiningScene))
        {
            // This load screen is made persistent so it stays visible across the scene load. It is
            // also kept in loadingScreenObject.
            GameObject _loadScreen = Instantiate(loadingScreenUI);

            loadingScreenObject = _loadScreen;

            _loadScreen.SetActive(true);
            DontDestroyOnLoad(_loadScreen);

            // Yielding the async operation resumes the coroutine only after the mining scene has
            // fully loaded, so everything below runs in the new scene.
            yield return SceneManager.LoadSceneAsync(MiningScene);

            State = GameState.Mine;

            // The player is created only once and then persists. This needs PlayerPrefab to be
            // set, because localPlayer is used right after.
            if (localPlayer == null)
            {
                if (PlayerPrefab != null && localPlayer == null)
                {
                    localPlayer = Instantiate(PlayerPrefab);
                    DontDestroyOnLoad(localPlayer.gameObject);
                }
            }
            if (onMineTeleported != null)
                onMineTeleported();
            localPlayer.OnMineState(transitionType);

            if (mine == null && transitionType > 0)
            {
                if (MinePrefab != null)
                {
                    mine = Instantiate(MinePrefab);
                    DontDestroyOnLoad(mine.gameObject);

                    // A new game marks generation as unfinished and hands the load screen to the
                    // mine's InitMine. The load path applies the save and then removes the load
                    // screen itself.
                    if (transitionType == (int)startType.NewGame)
                    {
                        generationIsFinished = false;
                        mine.InitMine(_loadScreen);
                    }
                    else if (transitionType == (int)startType.Load)
                    {
                        try
                        {
                            TryToLoadGame();

                            DestroyImmediate(_loadScreen);
                        }
                        catch (Exception e)
                        {
                            Debug.LogError(e);
                            DestroyImmediate(_loadScreen);
                            DestroyImmediate(topPanel.gameObject);
                            DestroyImmediate(mine.gameObject);
                            BeginGame((int)startType.NewGame);
                        }
                    }

                }
            }
            else
            {
                // When the mine is reused, the load screen is destroyed if generation is done.
                // Otherwise it is kept in loadScreen, which RegMine and NewBiom pass to InitMine.
                if (generationIsFinished)
                    DestroyImmediate(_loadScreen);
                else
                    loadScreen = _loadScreen;
            }

            if (mine != null)
            {
                mine.gameObject.SetActive(true);

                // A new game starts in biome 0 with 50 diamonds. The last brotherhood item time is
                // set one full interval back from now. For example, MinutesPerItemAdd of 5 gives
                // 300 seconds, so the time becomes now minus 300 seconds.
                if (transitionType == (int)startType.NewGame)
                {
                    currentBiomID = 0;

                    int startDiamonds = 50;
                    localPlayer.ChangePlayerBalance(startDiamonds, playerSavedDiamonds);

                    GetComponent<MarketManager>().StartedNewGame();

                    DateTime timenow = System.DateTime.Now;
                    float secondsPerBuy = MarketManager.Instance.MinutesPerItemAdd * 60;
                    DateTime newDate = timenow.AddSeconds(-1 * secondsPerBuy);

                    MarketManager.Instance.LastBrotherhoodItemAddTime = newDate;
                    MarketManager.Instance.LastItemPickUp = timenow;
                }
                else
                {
                    localPlayer.ChangePlayerBalance(0, 0);
                }

                NetworkManager.Instance.GetDiamonds();

                MarketManager.Instance.MarketState = false;

                Camera.main.GetComponent<CameraController>().State = GameState.Mine;

                if (transitionType == (int)startType.NewGame)
                {
                    localPlayer.PlayerName = newPlayerName;

                    localPlayer.PlayerHUD.AssignPlayerName(newPlayerName);
                }

                localPlayer.TopUIpanelScript.DisplayGreenTray(MarketManager.Instance.PortalIsActivated);

                // The level-up window appears only on a plain return (type 0). The pending values
                // are then cleared so it shows once.
                if (newLevelReceived && transitionType == 0)
                {
                    localPlayer.PlayerHUD.DisplayNewLevelWindow(unussedPointsDisplay);

                    newLevelReceived = false;
                    unussedPointsDisplay = 0;
                }
                // The background prefab is chosen by the mine's own mineNumber, not by
                // currentBiomID.
                CreateBacground(minesArray[mine.mineNumber].Background);
            }

            combatManager.ResetSelectedCamera();
        }
    }

    int GetDiamodBalance()
    {
        int balance = 0;
        Debug.Log("Change logic of restore diamonds on new game/restart");
        NetworkManager.Instance.GetDiamonds();

        return balance;
    }

    /// <summary>
    /// Keeps the new instance in mineBacground, so that a later biome change can destroy it.
    /// </summary>
    void CreateBacground(GameObject bacgroundObject = null)
    {
        mineBacground = Instantiate(bacgroundObject);
    }

    /// <summary>
    /// Works only when the current mine has a nextBiom. currentBiomID stops at the last index; for
    /// example, with 3 mines an ID of 2 stays 2. NewBiom then takes the background from minesArray
    /// at that ID.
    /// </summary>
    public void GoToNewBiom()
    {
        if (mine.nextBiom != null)
        {
            if (mineBacground != null)
                Destroy(mineBacground);

            if (currentBiomID < minesArray.Length - 1)
                currentBiomID++;

            StartCoroutine(NewBiom(mine.nextBiom, false));
        }
        else
        {
            Debug.Log("нет ссылки на следующий биом");
        }
        Camera.main.GetComponent<CameraController>().State = GameState.Mine;
    }

    /// <summary>
    /// Unlike GoToNewBiom, this leaves currentBiomID unchanged, and NewBiom uses the chosen mine's
    /// own Background.
    /// </summary>
    public void GoToChooseBiom(Mine chooseMine)
    {
        if (mineBacground != null)
            Destroy(mineBacground);

        StartCoroutine(NewBiom(chooseMine, true));
    }

    [Header("Block Breaking")]
    [SerializeField]
    protected UnityEngine.ParticleSystem blockBreakPrefab;

    [Header("Options")]
    [SerializeField]
    protected OptionsCanvasController optionsCanvasPrefab;

    protected OptionsManager options;

    protected OptionsCanvasController optionsCanvasInstance;

    public BaseObject artifact;

    [Header("Artifact Settings")]
    int teleportPrice = 50;

    int teleportMinimumLevel = 1;

    [SerializeField]
    protected BaseObject teleportArtifact;

    [SerializeField]
    protected BaseObject teleportActifactPiece;

    [SerializeField]
    protected int teleportActifactPieceCount;

    /// <summary>
    /// Biomes 0, 1 and 2 give 200, 1000 and 5000. Any other ID returns the last stored value, which
    /// starts at 50.
    /// </summary>
    public int TeleportPrice
    {
        get
        {
            switch (currentBiomID)
            {
                case 0:
                    teleportPrice = 200;
                    break;
                case 1:
                    teleportPrice = 1000;
                    break;
                case 2:
                    teleportPrice = 5000;
                    break;
            }
            return teleportPrice;
        }
    }

    /// <summary>
    /// Biomes 0, 1 and 2 need levels 3, 10 and 20. Any other ID returns the last stored value,
    /// which starts at 1.
    /// </summary>
    public int TeleportMinimumLevel
    {
        get
        {
            switch (currentBiomID)
            {
                case 0:
                    teleportMinimumLevel = 3;
                    break;
                case 1:
                    teleportMinimumLevel = 10;
                    break;
                case 2:
                    teleportMinimumLevel = 20;
                    break;
            }
            return teleportMinimumLevel;
        }
    }

    public BaseObject TeleportArtifact
    {
        get { return teleportArtifact; }
    }

    public BaseObject TeleportArtifactPiece
    {
        get { return teleportActifactPiece; }
    }

    public int TeleportActifactPieceCount
    {
        get { return teleportActifactPieceCount; }
    }

    [SerializeField]
    public int[] tutorialStep;

    /// <summary>
    /// Checks both the main inventory and the hot inventory for an item equal to TeleportArtifact.
    /// </summary>
    public bool PlayerHasArtifact
    {
        get
        {
            if (TeleportArtifact != null && LocalPlayer != null)
            {
				bool innventory = Array.Exists (LocalPlayer.Inventory, x => x != null && x.Equals (TeleportArtifact));
				bool hotIntentory = Array.Exists (LocalPlayer.HotInventory, x => x != null && x.Equals (TeleportArtifact));
				if(innventory || hotIntentory)
				return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Counts pieces only in the main inventory. A TeleportActifactPieceCount of 0 makes this true
    /// whenever the piece and the player exist.
    /// </summary>
    public bool PlayerHasArtifactPieces
    {
        get
        {
            if (TeleportArtifactPiece != null && LocalPlayer != null)
            {
				BaseObject[] artifacts = Array.FindAll (LocalPlayer.Inventory, x => x != null && x.Equals (TeleportArtifactPiece));
				if (artifacts.Length >= TeleportActifactPieceCount)
                    return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Takes the whole artifact first and uses the pieces only if no artifact is found. Returns
    /// false and removes nothing when the player has neither.
    /// </summary>
    public bool RemoveArtifactFromPlayer()
    {
        if (PlayerHasArtifact)
        {
            LocalPlayer.RemoveObjectFromPlayer(TeleportArtifact);
            return true;
        }
        else if (PlayerHasArtifactPieces)
        {
            LocalPlayer.RemoveObjectFromPlayer(TeleportArtifactPiece, TeleportActifactPieceCount);
            return true;
        }
        else
            return false;
    }

    [Header("Waiting Screen")]
    [SerializeField]
    public GameObject loadingScreenUI;
    public GameObject loadingScreenObject;

    [Header("Notification Window")]
    [SerializeField]
    NotificationWindow notificationWindowPrefub;

    /// <summary>
    /// Created lazily by ProcessNotification and left inactive; the same instance is reused for
    /// every later notification.
    /// </summary>
    NotificationWindow notifWindow;

    private MarketManager marketManager;

    /// <summary>
    /// Applies the player's regeneration penalty first, then rebuilds the mine from the prefab for
    /// currentBiomID.
    /// </summary>
    public void RegenerateMine()
    {
        localPlayer.ApplyPlayerLoosingDueRegenMine();
        StartCoroutine(RegMine());
    }

    IEnumerator RegMine()
    {
        Debug.Log("Regenerate mine");
        openNumber = 0;
        // DestroyImmediate removes the old mine at once, before the new one is created.
        DestroyImmediate(mine.gameObject);

        mine = Instantiate(minesArray[currentBiomID]);
        DontDestroyOnLoad(mine.gameObject);

        // InitMine runs two frames after the new mine is instantiated.
        yield return null;
        yield return null;

        mine.InitMine(loadScreen);

        CreateBacground(minesArray[currentBiomID].Background);
    }

    /// <summary>
    /// Destroys the current mine, waits one frame, instantiates nextMine, and waits two more frames
    /// before InitMine. choose decides whether the background comes from the new mine itself or
    /// from minesArray at currentBiomID.
    /// </summary>
    IEnumerator NewBiom(Mine nextMine, bool choose = false)
    {
        openNumber = 0;
        DestroyImmediate(mine.gameObject);

        yield return null;
        mine = Instantiate(nextMine);
        DontDestroyOnLoad(mine.gameObject);

        yield return null;
        yield return null;

        mine.InitMine(loadScreen);

        GameObject world;

        if (choose)
            world = mine.Background;
        else
            world = minesArray[currentBiomID].Background;

        CreateBacground(world);
    }

    /// <summary>
    /// The save runs first, while the state is not yet Battle, because TryToSaveGame refuses to
    /// save during a battle. Setting Battle before starting the coroutine makes any repeated call
    /// do nothing.
    /// </summary>
    public void BeginNewBattle()
    {
        TryToSaveGame();

        if (State != GameState.Battle)
        {
            State = GameState.Battle;
            topPanel.gameObject.SetActive(false);
            StartCoroutine(OnBattleState());
            localPlayer.OnBattleState();
        }
    }

    IEnumerator OnBattleState()
    {
        if (!string.IsNullOrEmpty(FightingScene))
        {
            if (mine != null)
                mine.gameObject.SetActive(false);

            State = GameState.Battle;

            GameObject _loadScreen = Instantiate(loadingScreenUI);
            _loadScreen.SetActive(true);

            yield return SceneManager.LoadSceneAsync(FightingScene);

            DestroyImmediate(_loadScreen);
            // Removes only the first child of the swap canvas, such as a block placer left open in
            // the mine.
            if (swapCanvas.transform.childCount > 0)
            {
                DestroyImmediate(swapCanvas.transform.GetChild(0).gameObject);
            }

            combatManager.OnNewBattle();
            Camera.main.GetComponent<CameraController>().State = GameState.Battle;

            if (onMineLeave != null)
                onMineLeave();
        }
    }

    /// <summary>
    /// Static shortcuts that route through Instance to a plain return to the mine, or to
    /// BeginNewBattle.
    /// </summary>
    public static void Mine()
    {
        GameManager.Instance.StartCoroutine(GameManager.Instance.OnMineState());
    }

    public static void Battle()
    {
        GameManager.Instance.BeginNewBattle();
    }

    [Header("Fake Lightig")]
    [SerializeField]
    private Material darkenUnbreakableBlock;

    [SerializeField]
    private Material darkUnbreakableBlock;

    private CombatManager combatManager;

    public CombatManager CombatManager
    {
        get { return combatManager; }
    }

    /// <summary>
    /// The placer is destroyed only when the swap canvas has children, but breaking is turned back
    /// on either way.
    /// </summary>
    public void ResetPlacing()
    {
        if (swapCanvas.transform.childCount > 0)
        {
            DestroyImmediate(placer);
        }
        localPlayer.CanBreak = true;
    }

    /// <summary>
    /// Any existing placer is destroyed and digging stops even when block is null. In that case no
    /// placer is made and CanBreak is left unchanged. The world position is converted to screen
    /// pixels through the main camera before it is assigned to the placer's RectTransform.
    /// </summary>
    public void StartBlockPlacing(BaseBlock block, Vector3 position, BlockContainer _parent)
    {
        if (placer != null)
            Destroy(placer);
        LocalPlayer.MineController.StopDigging();
        if (block != null)
        {
            localPlayer.CanBreak = false;
            BaseBlockPlacer newPlacer = Instantiate(blockPlacerPrefab);
            placer = newPlacer.gameObject;
            newPlacer.Init(block, position, _parent);
            newPlacer.transform.SetParent(swapCanvas.transform, false);
            position = Camera.main.WorldToScreenPoint(position);
            newPlacer.GetComponent<RectTransform>().position = position;
        }
    }

    public Material DarkenMaterial
    {
        get { return darkenUnbreakableBlock; }
    }

    public Material DarkMaterial
    {
        get { return darkUnbreakableBlock; }
    }

    public ParticleSystem BlockBreakPrefab
    {
        get { return blockBreakPrefab; }
    }

    public OptionsCanvasController OptionsCanvasPrefab
    {
        get { return optionsCanvasPrefab; }
    }

    /// <summary>
    /// Gets the OptionsManager lazily, adding one to this GameObject if none exists.
    /// </summary>
    public OptionsManager Options
    {
        get
        {
            if (options == null)
            {
                options = GetComponent<OptionsManager>();
                if (options == null)
                {
                    options = gameObject.AddComponent<OptionsManager>();
                }
            }
            return options;
        }
    }

    public OptionsCanvasController OptionsCanvasInstance
    {
        get { return optionsCanvasInstance; }
    }

    /// <summary>
    /// True when there is no options canvas instance or when that instance is inactive.
    /// </summary>
    public bool OptionsShow
    {
        get
        {
            if (OptionsCanvasInstance != null)
            {
                return !OptionsCanvasInstance.gameObject.activeSelf;
            }
            else
            {
                return (true);
            }
        }
    }

    public void ButtonPlaySound()
    {
        audioSource.clip = audioManager.button;
        audioSource.Play();
    }

    public void ToggleOptions(bool newToggle = true)
    {
        audioSource.clip = audioManager.button;
        audioSource.Play();
    }

    /// <summary>
    /// Chooses between saving and deleting the save file, based on whether RestartGame set
    /// clearSave.
    /// </summary>
    public virtual void OnApplicationQuit()
    {
        if (!clearSave)
        {
            TryToSaveGame();
        }
        else
        {
            File.Delete(Application.persistentDataPath + "/MyMineSave.sav");
        }
    }

    /// <summary>
    /// Losing focus or pausing also saves. The guards in TryToSaveGame still skip the save during a
    /// battle or when the mine is empty.
    /// </summary>
    public virtual void OnApplicationFocus(bool hasFocus)
    {
        if (!hasFocus)
        {
            TryToSaveGame();
        }
    }

    public virtual void OnApplicationPause(bool pauseState)
    {
        if (pauseState)
        {
            TryToSaveGame();
        }
    }

    void Update() {}

    public MarketManager MarketManager
    {
        get { return marketManager; }
    }

    /// <summary>
    /// From a battle, this needs the battle to be finished. From any other state it proceeds unless
    /// already in the market.
    /// </summary>
    public void GoToMarket()
    {
        bool proceed = false;

        if (State == GameState.Battle)
            proceed = CombatManager.Instance.isBattleFinished;
        else
        {
            if (state != GameState.Market)
            {
                proceed = true;
            }
        }

        if (proceed)
        {
            audioSource.Stop();

            StartCoroutine(OnGoToMarket());
            localPlayer.OnMarketState();
        }
    }

    /// <summary>
    /// Hides the persistent mine, loads the market scene, closes the HUD windows and hands the
    /// player to the market. The tutorial check reads index 3, so tutorialStep needs at least four
    /// entries.
    /// </summary>
    protected IEnumerator OnGoToMarket()
    {
        if (!string.IsNullOrEmpty(MarketScene))
        {
            if (mine != null)
                mine.gameObject.SetActive(false);

            GameObject _loadScreen = Instantiate(loadingScreenUI);
            _loadScreen.SetActive(true);

            yield return SceneManager.LoadSceneAsync(MarketScene);

            State = GameState.Market;

            DestroyImmediate(_loadScreen);

            localPlayer.PlayerHUD.DeactivateAllWindows();
            MarketManager.OnNewBattle(localPlayer);

            //activate first tutorial in market
            Camera.main.gameObject.GetComponent<CameraController>().State = GameState.Market;
            if (tutorialStep[3] == 0)
            {
                GetComponent<MarketManager>().firstEnterToMarket = true;
                Camera.main.GetComponent<CameraController>().firstEnterToMarket = true;
                GetComponent<TutorialManager>().ActivateTutorial(3);
            }
            if (onMineLeave != null)
                onMineLeave();
        }
    }

    /// <summary>
    /// Random.Range with ints excludes its upper bound, so the index falls in 0 to Count - 1. An
    /// empty list leaves no valid index.
    /// </summary>
    public PickUpContainer GetRandomGemContainer()
    {
        int randNum = Random.Range(0, gemFragments.Count);
        return gemFragments[randNum];
    }

    public void MineGenerated()
    {
        Debug.Log("Mine generated");
        ActivateTutorialCheck();
    }

    /// <summary>
    /// Tutorial 0 starts only while tutorialStep[0] is 0, and the player then starts counting
    /// traced blocks.
    /// </summary>
    private void ActivateTutorialCheck()
    {
        if (tutorialStep[0] == 0)
        {
            GetComponent<TutorialManager>().ActivateTutorial(0);
            localPlayer.tracingBlocksCount = true;
        }
    }

    /// <summary>
    /// The window is created once, inactive, and every notification goes to that same instance.
    /// </summary>
    public void ProcessNotification(ExpandoObject data)
    {
        if (notifWindow == null)
        {
            notifWindow = Instantiate(notificationWindowPrefub);
            notifWindow.gameObject.SetActive(false);
        }
        notifWindow.NotificationResponseHandler(data);
    }

    /// <summary>
    /// Only records the new level. The window appears on the next plain return to the mine through
    /// OnMineState.
    /// </summary>
    public void PlayerReceivedNewLevel(int _unussedPoints)
    {
        newLevelReceived = true;
        unussedPointsDisplay = _unussedPoints;
    }
}
