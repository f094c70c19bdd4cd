/*
 * Lights a torch block: it keeps itself fully visible and asks the blocks within TorchRadius to
 * recompute visibility when started, placed, updated or destroyed. Shortly after Start, it
 * registers itself with the block beneath it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class TorchContainer : BlockContainer {

    public static readonly float TorchRadius = 5f;

	public static float MinTorchVisibility
	{
		// With a radius of 5 this is 0.2.
		get{return 1f/TorchRadius;}
	}


	#region Fields

	#endregion Fields

	#region Unity methods
	
	/// <summary>
	/// Awake this instance.
	/// </summary>
	public override void Awake()
	{
		base.Awake();
	}

    /// <summary>
    /// Start this instance.
    /// </summary>
    public override void Start() {
        // base.Start is not called here; visibility is forced to full, and attachment is left to
        // the coroutine.
        Visibility = 1f;
        StartCoroutine(AttachToParent());
    }
	
	#endregion Unity methods

	#region Container methods

	/// <summary>
	/// Updates the visibility.
	/// </summary>
	public override void UpdateVisibility() 
	{
        Visibility = 1f;
        UpdateSurroundBlocks();
	}

    /// <summary>
	/// Handles container destroy.
	/// </summary>
	/// <param name="byTNT">Is destroyed by tnt?.</param>
    public override void DestroyContainer(bool byTNT=false) {
        // The collider is removed and neighbours are refreshed before the object is destroyed, and
        // a pickup is dropped at the torch's position when its block defines one.
        Mine.Instance.LightCheckDistance = Mathf.Abs(transform.position.y - 1);
        gameObject.name = string.Format("{0}_{1}", gameObject.name, "Pending Destroy");
        DestroyImmediate(blockCollider);
        UpdateSurroundBlocks();

        if (block != null && block.PickupContainerPrefab != null) {
            Instantiate(block.PickupContainerPrefab, this.transform.position, Quaternion.identity);
        }

        DestroyImmediate(this.gameObject);

    }

    public override void OnPlace()
    {
        UpdateSurroundBlocks();
    }

	/// <summary>
	/// Places the magic torch.
	/// </summary>
	/// <param name="_strength">Strength.</param>
	public void PlaceMagicTorch(int _strength)
	{
		// The radius is 1 plus strength, so strength 3 lights a radius of 4.
		float _radius = TorchRadius-4+_strength;
		
		BlockContainer[] surroundCells = GetSurroundBlocks(BLOCK_MASK, _radius, false);
		
		if(surroundCells != null)
		{
			for(int i=0; i<surroundCells.Length; i++) 
			{
				surroundCells[i].UpdateVisabilityByMagicTorch();
			}
		} 
	}

    public override void UpdateSurroundBlocks() {
        BlockContainer[] surroundCells = GetSurroundBlocks(BLOCK_MASK, TorchRadius, true);

        if (surroundCells != null) {
            for (int i = 0; i < surroundCells.Length; i++) {
               surroundCells[i].UpdateVisibility();
            }
		} 
	}

    #endregion Container methods

    #region Common methods

    private IEnumerator AttachToParent()
    {
        yield return new WaitForSeconds(0.25f);
        UpdateSurroundBlocks();
        Vector3 downDir = transform.TransformDirection(Vector3.down);
        RaycastHit objectHit;

        // Registration needs a hit within 1.1 units below on an object tagged Block, and the torch
        // itself must carry a tag. The torch takes the first empty slot among indices 0 to 4 and
        // is not recorded if all are taken.
        if (Physics.Raycast(transform.position, downDir, out objectHit, 1.1f) && objectHit.transform.gameObject.tag == "Block" && transform.tag != "Untagged") {
            BlockContainer container = objectHit.transform.gameObject.GetComponent<BlockContainer>();

            for (int i = 0; i < 5; i++) {
                if (container.attachedTourches[i] == null) {
                    container.attachedTourches[i] = this;
                    break;
                }
            }
        }
    }

	#endregion Common methods
}
