/*
 * Wraps a single mine block as a scene object: it tracks mining progress, fades the block's
 * lighting, and handles destruction and the relighting of neighbours that follows. TakeDamage is
 * called repeatedly while a tool is applied, and each call adds one frame's deltaTime toward a
 * resistance-based TargetCrashTime. A restartable Cooldown coroutine resets progress through
 * DiscardDamage if calls stop for maxDamageCooldown seconds. UpdateVisibility takes the brighter
 * of depth light and the nearest reachable torch, then the Visibility setter eases toward it in
 * SmoothVisibility, which also swaps dark and default materials. DestroyContainer removes the
 * collider before UpdateSurroundBlocks so that neighbour raycasts no longer hit this cell.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class BlockContainer : MonoBehaviour, IDamagable
{
  [SerializeField]
  protected BaseBlock block;

  protected Renderer render;
  protected Collider blockCollider;

  protected bool isBreaking;
  protected float breakCooldown;

  protected float currentCrashTime;
  public Material FxMaterial;
  protected float targetCrashTime;

  [SerializeField]
  private float visibility;

  private float loadedFurnaceVisibility;

  /// <summary>
  /// Six axis directions in a fixed order; UpdateVisibility starts at index 2 to skip down and up
  /// and test only the four sideways neighbours, so reordering changes which cells it checks.
  /// </summary>
  protected static readonly Vector3[] dirs = new Vector3[6]
  {
    Vector3.down,
    Vector3.up,
    Vector3.left,
    Vector3.right,
    Vector3.back,
    Vector3.forward
  };

  protected Material defaultMaterial;
  public BlockContainer[] attachedTourches;
  private Vector3 originalPos;
  private Quaternion originalRot;
  private float shakeAmount = 0.025f;
  private bool magicLight;

  [SerializeField]
  protected bool hasFirstUpdate;

  /// <summary>
  /// Layer bitmasks filled in Awake from layer names; IGNORE_PICKUP is every layer except PickUp,
  /// and CHECK_MASK lets sight lines stop on either blocks or torches.
  /// </summary>
  protected int IGNORE_PICKUP;
  protected int BLOCK_MASK;
  protected int TORCH_MASK;
  protected int CHECK_MASK;

  protected readonly float LIGHT_PART = 0.2f;

  protected const float LIGHT_DIST = 5.0f;
  private GameManager gameManager;
  private BaseTool lastBreakTool;
  [SerializeField]
  protected float maxDamageCooldown = 1.0f;

  private Coroutine cooldownCoroutine;
  private Coroutine visibilityCoroutine;

  [SerializeField]
  private TorchContainer lastTouchedTorch;

  public BaseBlock Block
  {
    get
    {
      return this.block;
    }
  }

  public float CurrentCrashTime
  {
    get
    {
      return this.currentCrashTime;
    }
    // Sends progress to the shader's _Break property as a ratio, e.g. 0.6 of a 1.2 target gives
    // 0.5; negative values are stored but not sent, so the -deltaTime reset leaves the shader
    // value as it was.
    protected set
    {
      this.currentCrashTime = value;

      if (this.render.material.HasProperty("_Break"))
      {
        if (this.currentCrashTime >= 0.0f)
          this.render.material.SetFloat("_Break", this.CurrentCrashTime / this.TargetCrashTime);
      }

    }
  }

  public float TargetCrashTime
  {
    get
    {
      return this.targetCrashTime;
    }
    // A positive target starts a break session and spawns a progress bar, while zero or negative
    // (DiscardDamage passes -1) ends it. Progress starts at -deltaTime so the first TakeDamage
    // increment in the same frame brings it to exactly zero.
    protected set
    {
      if (value > 0.0f)
      {
        this.isBreaking = true;
        BreakProgressBar.CreateBreakBar(this);
      }
      else
      {
        this.isBreaking = false;
      }
      this.targetCrashTime = value;
      this.CurrentCrashTime = -Time.deltaTime;
    }
  }

  /// <summary>
  /// Returns -1 when no session is running, so callers can tell "not breaking" apart from zero
  /// progress.
  /// </summary>
  public float BreakProgress
  {
    get
    {
      if (this.isBreaking)
      {
        return this.CurrentCrashTime / TargetCrashTime;
      }
      return -1.0f;
    }
  }

  public float Visibility
  {
    get
    {
      return this.visibility;
    }
    // The stored value is not written here: it is clamped, then approached over several frames by
    // SmoothVisibility, restarting any fade already running. The cap falls linearly with z across
    // the mine's layers, so z at half of LayersCount caps visibility at 0.85.
    set
    {
      float maxVisibilityByDepth = Mathf.Lerp(1.0f, 0.7f, transform.position.z / Mine.Instance.LayersCount);
      float clampedVisibility = Mathf.Clamp(value, 0.0f, maxVisibilityByDepth);

      if (this.visibilityCoroutine != null)
      {
        this.StopCoroutine(this.visibilityCoroutine);
      }
      this.visibilityCoroutine = StartCoroutine(SmoothVisibility(clampedVisibility));
    }
  }



  /// <summary>
  /// Each frame moves visibility by 7.5*deltaTime of the remaining gap and snaps once within that
  /// amount; at 60 fps the step is 0.125 of the gap and the snap window is 0.125.
  /// </summary>
  private IEnumerator SmoothVisibility(float target)
  {
    bool finished = false;
    while (!finished)
    {

      this.visibility = Mathf.Lerp(this.visibility, target, 7.5f * Time.deltaTime);
      if (Mathf.Abs(target - this.visibility) < 7.5f * Time.deltaTime)
      {
        this.visibility = target;
        finished = true;
      }
      if (this.render != null)
      {
        // At zero, the per-instance material is destroyed and a shared one assigned instead, the
        // darken variant for blocks past their first update and the fully dark one otherwise;
        // nothing changes unless both are set.
        if (this.Visibility == 0)
        {

          if (GameManager.Instance.DarkMaterial != null && GameManager.Instance.DarkenMaterial != null)
          {
            DestroyImmediate(this.render.material);
            this.render.sharedMaterial = hasFirstUpdate ?  GameManager.Instance.DarkenMaterial : GameManager.Instance.DarkMaterial;

          }
        }
        else if (this.visibility > 0)
        {
          // Restores the default material first so that the _Illumination write below goes to a
          // copy of it rather than a copy of a dark material.
          if (this.render.sharedMaterial == GameManager.Instance.DarkMaterial || this.render.sharedMaterial == GameManager.Instance.DarkenMaterial)
			    {
            this.render.material = this.defaultMaterial;
				  }

          if (this.visibility != 1.0f)
          {
            if (this.render.material.HasProperty("_Illumination"))
            {

              // For ObjectID 7, a value saved by LoadVisibility replaces the fade value once and
              // is then cleared.
              if (this.block.ObjectID == 7 && this.loadedFurnaceVisibility != 0) {

                this.visibility = this.loadedFurnaceVisibility;
                this.loadedFurnaceVisibility = 0;
              }
             
              
              this.render.material.SetFloat("_Illumination", this.visibility);
            }
          }
          else
          {
            // Full visibility uses the default material with no illumination value.
            this.render.material = this.defaultMaterial;
          }
            
          
          
        }
      }
      yield return null;
   
    }
  }

  /// <summary>
  /// One-way latch: after it becomes true, later sets are ignored, so _LowLimit ends at 0.20 once
  /// the block has had its first update and 0.075 before.
  /// </summary>
  public bool HasFirstUpdate
  {
    get
    {
      return this.hasFirstUpdate;
    }
    protected set
    {
      if (!this.hasFirstUpdate)
      {
        this.hasFirstUpdate = value;

        if (this.render != null && this.render.material.HasProperty("_LowLimit"))
          this.render.material.SetFloat("_LowLimit", this.hasFirstUpdate ? 0.20f : 0.075f);
      }
    }
  }

  /// <summary>
  /// Used as the depth input to the mine's depth illumination.
  /// </summary>
  public float BlockDepth
  {
    get
    {
      return Mathf.Abs(this.transform.position.y);
    }
  }
  #region UnityMethods

  public virtual void Awake()
  {
    render = GetComponent<Renderer>();
    blockCollider = GetComponent<Collider>();

    IGNORE_PICKUP = ~(1 << LayerMask.NameToLayer("PickUp"));
    BLOCK_MASK = 1 << LayerMask.NameToLayer("Block");
    TORCH_MASK = 1 << LayerMask.NameToLayer("Torch");
    CHECK_MASK = BLOCK_MASK | TORCH_MASK;

    // This shared material is what SmoothVisibility restores when the block leaves the dark state
    // or reaches full visibility.
    if (this.render != null)
    {
      this.defaultMaterial = this.render.sharedMaterial;
    }
  }

  public virtual void Start()
  {
    gameManager = GameManager.Instance;
    // Torches attached to this block; DestroyContainer destroys any non-null entries along with
    // the block.
    this.attachedTourches = new BlockContainer[5];
    this.originalPos = this.transform.position;
    this.originalRot = this.transform.rotation;
  }

  /// <summary>
  /// Returns true when the call counts as mining progress, which needs a breakable, visible block.
  /// Any change of tool, including a switch between a tool and bare hands (null), ends the current
  /// session so that resistance is recomputed for the new tool.
  /// </summary>
  public virtual bool TakeDamage(BaseTool damageCauser)
  {
    if (this.block != null && this.block.CouldBreak && Visibility > 0.0f)
    {
      if ((this.lastBreakTool == null && damageCauser != null) || (this.lastBreakTool != null && damageCauser == null))
      {
        this.isBreaking = false;
      }
      else if (this.lastBreakTool != null && damageCauser != null)
      {
        if (this.lastBreakTool.Type != damageCauser.Type
            || this.lastBreakTool.Material != damageCauser.Material)
        {
          this.isBreaking = false;
        }
      }

      // A new session uses the material resistance only when the tool type matches the block's
      // BreakTool; a wrong tool or none uses GetResistance(0). For example, a resistance of 1.5
      // takes about 90 calls at 60 fps.
      if (!this.isBreaking)
      {
        if (damageCauser != null)
        {
          if (damageCauser.Type == this.block.BreakTool)
          {
						this.TargetCrashTime = this.block.GetResistance(damageCauser.Material);
						this.lastBreakTool = damageCauser;
					} else
          {
            this.TargetCrashTime = this.block.GetResistance(0);
            this.lastBreakTool = damageCauser;
          }
        }
        else
        {
          this.TargetCrashTime = this.block.GetResistance(0);
          this.lastBreakTool = null;
        }
      }

      if (this.isBreaking)
      {
        float maxBreakAngle = 0.07f;
        Quaternion newRotation = this.transform.rotation;

        // Nudges the rotation's y component by up to ±0.014 per hit as shake; DiscardDamage
        // restores the original rotation.
        this.transform.rotation = new Quaternion(newRotation.x, newRotation.y + UnityEngine.Random.Range(-maxBreakAngle, maxBreakAngle) * 0.2f, newRotation.z, newRotation.w);

        this.breakCooldown = 0.0f;
        this.CurrentCrashTime += Time.deltaTime;
        if (this.CurrentCrashTime >= this.TargetCrashTime)
				  {
					  if (damageCauser != null)
					  {
						  damageCauser.NotifyLoseStrength();
					  }
					  this.DestroyContainer();
				  } else
          {
            // Each hit restarts the cooldown, so progress is discarded only after
            // maxDamageCooldown seconds with no TakeDamage calls.
            if (this.cooldownCoroutine != null)
            {
                this.StopCoroutine(cooldownCoroutine);
            }
            this.cooldownCoroutine = StartCoroutine(Cooldown(maxDamageCooldown));

          }

        return true;
      }
    }
    return false;
  }

  private IEnumerator Cooldown(float cooldownTime)
  {
    yield return new WaitForSeconds(cooldownTime);

    DiscardDamage();
  }

  /// <summary>
  /// TargetCrashTime -1 clears isBreaking, and setting CurrentCrashTime to 0 afterwards writes a
  /// zero break value to the shader.
  /// </summary>
  public virtual void DiscardDamage()
  {

    this.transform.position = this.originalPos;
    this.transform.rotation = this.originalRot;
    this.TargetCrashTime = -1.0f;
    this.CurrentCrashTime = 0.0f;
    this.lastBreakTool = null;

  }

  /// <summary>
  /// byTNT changes two things: a pickup still drops when CanDropPickUp rejects the last tool, and
  /// the bonus-ability dig counter is not fed.
  /// </summary>
  public virtual void DestroyContainer(bool byTNT = false)
  {
    foreach (var t in attachedTourches)
    {
      if (t != null)
      {
        t.DestroyContainer();
      }
    }

    ParticleSystem destroyFX;
		destroyFX = ParticleSystem.Instantiate<ParticleSystem>(Resources.Load<ParticleSystem>("FX/DestroyFX"), this.transform.position, Quaternion.identity);

    destroyFX.GetComponent<Renderer>().material = this.FxMaterial;

    // These four named block types play the dirt sound, and every other block plays the stone
    // sound.
    string blockName = this.block.ObjectName;
    if (blockName == "DirtBlock" || blockName == "GrassBlock" || blockName == "RootBlock" || blockName == "SnowBlock")
    {
      gameManager.audioSource.clip = gameManager.audioManager.dirtDestroy;
      gameManager.audioSource.Play();
    } else
    {
      gameManager.audioSource.clip = gameManager.audioManager.stoneDestroy;
      gameManager.audioSource.Play();
    }




      // Sets how far below y=1 the downward relight rays in CheckVisibilityFromAbove reach; a
      // block at y=-10 gives 11.
      Mine.Instance.LightCheckDistance = Mathf.Abs(this.transform.position.y - 1.0f);

    this.gameObject.name = string.Format("{0}_{1}", this.gameObject.name, "Pending Destroy");


    if (this.block != null && this.block.PickupContainerPrefab != null && this.block.CanDropPickUp(this.lastBreakTool))
    {
      Instantiate(this.block.PickupContainerPrefab, this.transform.position, Quaternion.identity);
    }
    else if (this.block != null && this.block.PickupContainerPrefab != null && byTNT)
    {
      Instantiate(this.block.PickupContainerPrefab, this.transform.position, Quaternion.identity);
    }

    if (!byTNT)
    {
      gameManager.LocalPlayer.PlayerHUD.bonusAbilityScript.DiggedBlock(Block);
    }

    // Range(0,100) returns 0 to 99, so only 91 to 99 pass, a 9 in 100 chance of a gem fragment.
    if ((UnityEngine.Random.Range(0, 100) > 90)) {
      SpawnGemFragment();
    }


    // Removed immediately, not at the end of the frame, so the neighbour raycasts and sphere
    // checks in UpdateSurroundBlocks already see this cell as open.
    DestroyImmediate(this.blockCollider);

    this.UpdateSurroundBlocks();

    UnityEngine.Object.Destroy(this.gameObject);
  }

  

  /// <summary>
  /// Blocks at the start height begin lit (3 is clamped down to the depth cap) and all others start
  /// dark; setting the latch to false has no effect if it is already true.
  /// </summary>
  public virtual void InitVisibility()
  {
    if (this.transform.position.y != Mine.Instance.StartHeight)
    {
      this.Visibility = 0.0f;
    }
    else
    {
      this.Visibility = 3.0f;
    }
    this.HasFirstUpdate = false;
  }

  /// <summary>
  /// magicLight makes UpdateVisibility find torches without a sight check and use a random
  /// brightness, and it is reverted after 4.5 to 6 seconds.
  /// </summary>
  public void UpdateVisabilityByMagicTorch()
  {
    this.magicLight = true;
    this.UpdateVisibility();
  }

  public virtual void UpdateVisibility()
  {
    bool alreadyUpdated = this.HasFirstUpdate;

    float visibilityByTorch = 0.0f;

    float visibilityByDepth = 0.0f;

      // A block with nothing above it on the block layer gets depth light directly. Otherwise any
      // open side neighbour marks the first update, and depth light applies only if that open cell
      // has clear sky above.
      if (!Physics.Raycast(this.transform.position, Vector3.up, Mathf.Infinity, BLOCK_MASK))
    {
      visibilityByDepth = Mine.Instance.GetDepthIllumination(this.BlockDepth);
      if (!alreadyUpdated)
      alreadyUpdated = true;
    }
    else
    {
      for (int i = 2; i < BlockContainer.dirs.Length; ++i)
      {
        if (this.transform.position.z == Mine.Instance.StartLayer && BlockContainer.dirs[i] == Vector3.back)
          continue;

        if (!Physics.CheckSphere(this.transform.position + BlockContainer.dirs[i], 0.1f, BLOCK_MASK))
        {
          if (!alreadyUpdated)
          alreadyUpdated = true;
          if (!Physics.Raycast(this.transform.position + BlockContainer.dirs[i], Vector3.up, Mathf.Infinity, BLOCK_MASK))
          {
            visibilityByDepth = Mine.Instance.GetDepthIllumination(this.BlockDepth);
            break;
          }
        }
      }
    }

    float value = 0.0f;
    int index = -1;

    // With magicLight the sight check is skipped, so torches within TorchRadius count even through
    // walls.
    BlockContainer[] torches = this.GetSurroundBlocks(TORCH_MASK, TorchContainer.TorchRadius, magicLight);
    if (torches.Length > 0)
    {
      float minDist = Mathf.Infinity;
      for (int t = 0; t < torches.Length; ++t)
      {
        float dist = Vector3.Distance(this.transform.position, torches[t].transform.position);
        if (dist < minDist)
        {
          index = t;
          minDist = dist;
        }
      }

      // Only the nearest torch counts, and its light falls linearly to zero at TorchRadius; with a
      // radius of 5, a torch 2 units away gives 0.6.
      value = Mathf.Lerp(1.0f, 0.0f, minDist / TorchContainer.TorchRadius);
    }
    // The brighter source wins, and lastTouchedTorch is kept only when a torch wins;
    // UpdateSurroundBlocks uses it to choose which neighbours to relight.
    if (value > visibilityByDepth)
    {
      visibilityByTorch = value;
      this.lastTouchedTorch = torches[index].transform.GetComponent<TorchContainer>();
    }
    else
    {
      visibilityByTorch = visibilityByDepth;
      this.lastTouchedTorch = null;
    }


    if (alreadyUpdated && !this.HasFirstUpdate)
    {
      this.HasFirstUpdate = true;
    }

    // Magic light overrides both sources with a random 0.5 to 0.7 and schedules a normal
    // recalculation afterwards.
    if (magicLight)
    {
        visibilityByTorch = 0.3f + UnityEngine.Random.Range(0.2f, 0.4f);
        StartCoroutine(RefreshMagicLightVisability());
    }
    

    this.Visibility = visibilityByTorch;
  }

  IEnumerator RefreshMagicLightVisability()
  {
    yield return new WaitForSeconds(UnityEngine.Random.Range(4.5f, 6.0f));
    this.magicLight = false;
    this.UpdateVisibility();
  }

	/// <summary>
	/// Initial visibility is set at once, and the neighbour refresh and full recalculation wait one
	/// frame.
	/// </summary>
	public virtual void OnPlace()
  {
    this.StartCoroutine(this.BlockVisibility());
  }

  private IEnumerator BlockVisibility()
  {
    this.InitVisibility();

    yield return null;

    this.UpdateSurroundBlocks();
    this.UpdateVisibility();
    
  }

  #endregion

  #region Helpers

  /// <summary>
  /// Casts along all six axes and collects the first hit block in each, up to six. Hit
  /// EmptyBlockContainer instances are relit in place instead of being returned.
  /// </summary>
  public virtual BlockContainer[] GetCrossedBlocks()
  {
    List<BlockContainer> blocks = new List<BlockContainer>();

    for (int i = 0; i < BlockContainer.dirs.Length; ++i)
    {
      RaycastHit hit;
      if (Physics.Raycast(this.transform.position, BlockContainer.dirs[i], out hit, Mathf.Infinity, BLOCK_MASK))
      {
        if (hit.transform != null && hit.transform != this.transform)
        {
          BlockContainer blockContainer = hit.transform.GetComponent<BlockContainer>();
          if (blockContainer != null)
            {
            if (blockContainer.GetType() == typeof(EmptyBlockContainer))
            {
              if (blockContainer != this)
                blockContainer.UpdateVisibility();
            }
            else if (blockContainer != this)
            {
              blocks.Add(blockContainer);
            }
            }
        }
      }
    }

    return blocks.ToArray();
  }

  /// <summary>
  /// Finds containers on layerMask within radius using a zero-length sphere cast. With sightCheck,
  /// only those that CanSeeBlock confirms are kept, including empty ones; without it, empty
  /// containers are relit and left out.
  /// </summary>
  public virtual BlockContainer[] GetSurroundBlocks(int layerMask, float radius = 5.0f, bool sightCheck = true)
  {
    List<BlockContainer> blocks = new List<BlockContainer>();

    RaycastHit[] hits = Physics.SphereCastAll(this.transform.position, radius, Vector3.forward, 0, layerMask);
    for (int i = 0; i < hits.Length; ++i)
    {
      if (hits[i].transform != null)
      {
        BlockContainer blockContainer = hits[i].transform.GetComponent<BlockContainer>();
        if (blockContainer != null)
        {
          if (sightCheck)
          {
            if (this.CanSeeBlock(blockContainer))
            {
                blocks.Add(blockContainer);
            }
          }
          else
          {
            if (blockContainer.GetType() == typeof(EmptyBlockContainer))
            {
              blockContainer.UpdateVisibility();
            }
            else
            {
              blocks.Add(blockContainer);
            }
          }
        }
      }
    }

    return blocks.ToArray();
  }

  /// <summary>
  /// Tries a direct line first. If that fails, it starts half a step toward the target along each
  /// axis whose neighbour cell is open, and then also ends half a step back from the target along
  /// axes whose cell next to the target is open. A line succeeds only when the first block or torch
  /// it hits is the target.
  /// </summary>
  public bool CanSeeBlock(BlockContainer target, bool showDebug = false, float time = 5.0f)
  {
    if (target != null)
    {
      RaycastHit hitInfo;
      Vector3 startPoint = this.transform.position;
      Vector3 endPoint = target.transform.position;

      if (Physics.Linecast(startPoint, endPoint, out hitInfo, CHECK_MASK))
      {
        if (hitInfo.transform.GetInstanceID() == target.transform.GetInstanceID())
          return true;
      }

      // Reduced to per-axis signs, e.g. (3,-2,0) becomes (1,-1,0), so each axis gives a unit step
      // toward the target.
      Vector3 sightDir = target.transform.position - this.transform.position;
      for (int i = 0; i < 3; ++i)
      {
        if (sightDir[i] != 0)
          sightDir[i] = Mathf.Sign(sightDir[i]);
      }

      sightDir.x = sightDir.x != 0 ? Mathf.Sign(sightDir.x) : 0.0f;
      sightDir.y = sightDir.y != 0 ? Mathf.Sign(sightDir.y) : 0.0f;
      sightDir.z = sightDir.z != 0 ? Mathf.Sign(sightDir.z) : 0.0f;

      for (int i = 0; i < 3; ++i)
      {
        if (sightDir[i] != 0)
        {
          Vector3 direction = Vector3.zero;
          direction[i] = sightDir[i];
          if (!Physics.CheckSphere(startPoint + direction, 0.1f, BLOCK_MASK))
          {
            direction *= 0.5f;
            if (Physics.Linecast(startPoint + direction, endPoint, out hitInfo, CHECK_MASK))
            {
              if (hitInfo.transform.GetInstanceID() == target.transform.GetInstanceID())
                return true;
            }

            for (int j = 0; j < 3; ++j)
            {
              if (sightDir[j] != 0)
              {
                Vector3 pDir = Vector3.zero;
                pDir[j] = -sightDir[j];
                if (!Physics.CheckSphere(target.transform.position + pDir, 0.1f, BLOCK_MASK))
                {
                  pDir *= 0.5f;
                  if (Physics.Linecast(startPoint + direction, endPoint + pDir, out hitInfo, CHECK_MASK))
                  {
                    if (hitInfo.transform.GetInstanceID() == target.transform.GetInstanceID())
                      return true;
                  }
                }
              }
            }
          }
        }
      }
    }

    return false;
  }

  /// <summary>
  /// Relights every block in the column at this x and z, from y=1 down to LightCheckDistance+1,
  /// using the distance DestroyContainer set from the removed block's height.
  /// </summary>
  public static void CheckVisibilityFromAbove(Vector3 position)
  {
    position.y = 1.0f;
    RaycastHit[] hits = Physics.RaycastAll(position, Vector3.down, Mine.Instance.LightCheckDistance + 1.0f, 1 << LayerMask.NameToLayer("Block"));
    for (int i = 0; i < hits.Length; ++i)
    {
      if (hits[i].transform != null)
      {
        BlockContainer blockContainer = hits[i].transform.GetComponent<BlockContainer>();
        if (blockContainer != null)
        {
          blockContainer.UpdateVisibility();
        }
      }
    }
  }

  /// <summary>
  /// Without a lighting torch, relights the whole column of each block in line with this one; with
  /// one, relights the visible blocks within TorchRadius.
  /// </summary>
  public virtual void UpdateSurroundBlocks()
  {
    if (lastTouchedTorch == null)
    {
      BlockContainer[] crossed = this.GetCrossedBlocks();
      if (crossed != null)
      {
        for (int i = 0; i < crossed.Length; ++i)
        {
          if (crossed[i].transform != null)
          {
            BlockContainer.CheckVisibilityFromAbove(crossed[i].transform.position);
          }
        }
      }
    }
    else
    {
      BlockContainer[] surroundBlocks = this.GetSurroundBlocks(BLOCK_MASK, TorchContainer.TorchRadius);
      if (surroundBlocks != null)
      {
          for (int i = 0; i < surroundBlocks.Length; ++i)
          {
            if (surroundBlocks[i].transform != null)
            {
              surroundBlocks[i].UpdateVisibility();
            }
        }
      }
    }
  }

  #endregion

  /// <summary>
  /// Restores saved lighting at once, bypassing the fade and depth clamp of the Visibility setter;
  /// for ObjectID 7 the value is also kept so that the next fade step applies it once more.
  /// </summary>
  public virtual void LoadVisibility(float newVisiblity, bool alreadyUpdated) {
    if (this.block.ObjectID == 7) {
      Debug.Log("Furnace recived visability =" + newVisiblity);
      Debug.Log("visability =" + visibility);

      loadedFurnaceVisibility = newVisiblity;
      Debug.Log("New value init = " + loadedFurnaceVisibility);
    } 

      visibility = newVisiblity;
    this.render.material.SetFloat("_Illumination", this.visibility);
    this.HasFirstUpdate = alreadyUpdated;
  }


  /// <summary>
  /// Looks for free cells among the four in-plane neighbours (a collider on any layer counts as
  /// occupied, and the point must be inside the mine). A gem spawns at this block and moves to a
  /// random free cell; nothing spawns when all four are taken.
  /// </summary>
  private void SpawnGemFragment() {
    Vector3[] dirs = new Vector3[]{ Vector3.up, Vector3.right, Vector3.down, Vector3.left};

    Vector3[] points = new Vector3[5];

    List<Vector3> posList = new List<Vector3>();

    points[0] = this.transform.position;
    for (int i = 0; i < dirs.Length; ++i)
    {
      points[i+1] = points[0] + dirs[i];


      if (!Physics.CheckSphere(points[i+1], 0.1f) && Mine.Instance.IsPointInRange(points[i+1]))
      {
        Vector3 point = points[0] + dirs[i];
        posList.Add(point);
      }
    }

    if (posList.Count > 0)
    {
      int randomIndex = UnityEngine.Random.Range(0, posList.Count);
      Vector3 randPos =  posList[randomIndex];
      var gemPrefab = GameManager.Instance.GetRandomGemContainer();
      GameObject newGem = Instantiate(gemPrefab.gameObject, this.transform.position, Quaternion.identity);
      newGem.GetComponent<PickUpContainer>().MoveToEmptyPos(randPos);
      gameManager.audioSource.clip = gameManager.audioManager.addFragment;
      gameManager.audioSource.Play();
    }
  }
}
