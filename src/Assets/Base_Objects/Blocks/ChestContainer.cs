/*
 * A chest block that opens a menu instead of being mined. Awake fills five slots by rolling a
 * rarity tier for each slot and cloning a random object from the matching tier list held by
 * GameManager, with a random stack size or zero. Each visible hit while no menu is open increments
 * the game-wide openNumber, may put the artifact into a slot, and spawns the chest menu.
 * Destroying a chest relights its axis neighbours directly instead of going through the base
 * destruction path.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ChestContainer : BlockContainer
{
  public bool isBounsChest;
  private float stackSizeRarity;

  private List<BaseObject> objects;
  private List<BaseObject> simpleObjects;
  private List<BaseObject> rareObjects;
  private List<BaseObject> legendaryObjects;
  private BaseObject artifact;


  protected BaseObject[] chestItems;
  /// <summary>
  /// Values of GameManager.openNumber on which a non-bonus chest receives the artifact.
  /// </summary>
  private int[] artifactOpenNumbers = new int[3] { 1, 3, 6 };
  public readonly int chestSize = 5;
  public int simpleObject = 80;
  public int rareObject = 98;
  public int legendaryObject = 100;


  [SerializeField]
  protected System.Random randomStream;

  [SerializeField]
  protected ChestMenu chestMenuPrefab;

  protected ChestMenu spawnedChestMenu;
  private GameManager gameManager;

  public BaseObject[] ChestItems
  {
    get
    {
      return this.chestItems;
    }
  }

  #region UnityMethods

  public override void Awake()
  {
    base.Awake();
    gameManager = GameManager.Instance;
    artifact = GameManager.Instance.artifact;
    this.objects = new List<BaseObject>();
    this.simpleObjects = new List<BaseObject>();
    this.rareObjects = new List<BaseObject>();
    this.legendaryObjects = new List<BaseObject>();
    simpleObjects = GameManager.Instance._simpleObjects;
    rareObjects =  GameManager.Instance._rareObjects;
    legendaryObjects =  GameManager.Instance._legendaryObjects;


    this.chestItems = new BaseObject[chestSize];
    for (int i = 0; i < chestSize; ++i)
    {
      this.PickRarity();

        this.chestItems[i] = Instantiate<BaseObject>(objects[UnityEngine.Random.Range(0, objects.Count)]);
      // Range(0,100) > 50 gives a stack to 49 of 100 slots, sized 1 up to
      // MaxStackSize*stackSizeRarity rounded up, e.g. up to 32 for 64 at 0.5.
      if (UnityEngine.Random.Range(0, 100) > 50)
      {
        this.chestItems[i].StackSize = Mathf.CeilToInt(UnityEngine.Random.Range(1f, this.chestItems[i].MaxStackSize * stackSizeRarity));
      }
      else
      {
        this.chestItems[i].StackSize = 0;
      }
    }
  }

  public override void Start()
  {
    base.Start();
  }

  /// <summary>
  /// Rolls 1 to 100: 1 to 79 is simple (stack factor 0.5 to 1.0), 80 to 97 rare (0.1 to 0.5), 98 to
  /// 100 legendary (0.1 to 0.2).
  /// </summary>
  private void PickRarity()
  {
    int randomPercent = UnityEngine.Random.Range(1, 101);
    if (randomPercent < simpleObject)
    {
      objects = simpleObjects;
      stackSizeRarity = UnityEngine.Random.Range(5, 11) / 10f;
      
    }
    else if (randomPercent < rareObject)
    {
      objects = rareObjects;
      stackSizeRarity = UnityEngine.Random.Range(1, 6) / 10f;
    }
    else
    {
      objects = legendaryObjects;
      stackSizeRarity = UnityEngine.Random.Range(1, 3) / 10f;
    }
  }

  /// <summary>
  /// When openNumber equals one of artifactOpenNumbers, the item in a random slot is destroyed and
  /// replaced with an artifact clone.
  /// </summary>
  public void GiveArtifact()
  {
    for (int i = 0; i < artifactOpenNumbers.Length; i++ )
    {
      if (gameManager.openNumber == artifactOpenNumbers[i])
      {
        int randomSlot = UnityEngine.Random.Range(0, chestSize);

        if (chestItems[randomSlot] != null)
        {
          DestroyImmediate(chestItems[randomSlot]);
        }

        chestItems[randomSlot] = Instantiate<BaseObject>(artifact);
      }
    }
  }

  /// <summary>
  /// Never breaks the chest; no second menu is created while spawnedChestMenu exists, and true
  /// tells the caller the hit was used.
  /// </summary>
  public override bool TakeDamage(BaseTool damageCauser)
  {
    if (this.Visibility > 0.0f && this.spawnedChestMenu == null && this.chestMenuPrefab != null)
    {
      gameManager.openNumber ++;
      Debug.Log (gameManager.openNumber);

      if (!isBounsChest) {
        GiveArtifact();
      }
      

      this.spawnedChestMenu = Instantiate<ChestMenu>(this.chestMenuPrefab);
      this.spawnedChestMenu.Init(this);

      return true;
    }
    return false;
  }

  public void Destroy_Notify()
  {
    this.DestroyContainer();
  }

  #endregion

  #region BaseBlockImpl

  public override void InitVisibility()
  {
    base.InitVisibility();
  }

  public override void UpdateVisibility()
  {
    base.UpdateVisibility();
  }

  /// <summary>
  /// Skips the base drops, sounds and torch handling; the collider goes first so the neighbours'
  /// own raycasts see the gap when they recompute visibility.
  /// </summary>
  public override void DestroyContainer(bool byTNT = false)
  {
    Mine.Instance.LightCheckDistance = Mathf.Abs(this.transform.position.y - 1.0f);

    DestroyImmediate(this.blockCollider);
    for (int i = 0; i < BlockContainer.dirs.Length; ++i)
    {
      RaycastHit hit;
      if (Physics.Raycast(this.transform.position, BlockContainer.dirs[i], out hit, Mathf.Infinity, BLOCK_MASK))
      {
        BlockContainer blockContainer = hit.transform.GetComponent<BlockContainer>();
        if(blockContainer)
        {
          blockContainer.UpdateVisibility();
        }       
      }
    }
    DestroyImmediate(this.gameObject);
  }

  #endregion
}
