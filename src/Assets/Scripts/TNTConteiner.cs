/*
 * Turns a block into a timed explosive. Two seconds after Start, it destroys each surrounding
 * block within ExplosionRadius except ones named "Unbreakable" and chests, plays the explosion
 * clip through the GameManager audio source and removes itself.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Class. That destroyes all that.
/// </summary>
public class TNTConteiner : BlockContainer{

	#region Fields
	
	public static readonly float ExplosionRadius = 2f;


	#endregion Fields
	
	#region Unity methods
	
	/// <summary>
	/// Start this instance.
	/// </summary>
	public override void Start()
	{
		base.Start();
		StartCoroutine(Explosion());
	}

	void Update()
	{

	}

	#endregion Unity methods

	#region Common methods

	/// <summary>
	/// Updates the explosion blocks.
	/// </summary>
	public void UpdateExplosionBlocks() 
	{
		BlockContainer[] surroundCells = GetSurroundBlocks(BLOCK_MASK, ExplosionRadius, true);
		
		if(surroundCells != null)
		{
			for(int i=0; i<surroundCells.Length; i++)
			{
			// Remaining blocks are destroyed with the byTNT flag set to true.
			if (surroundCells[i].Block.ObjectName != "Unbreakable" &&  !(surroundCells[i] is ChestContainer)){
					surroundCells[i].DestroyContainer(true);
			}
            }
        } 
	}


    /// <summary>
    /// Explosion this instance.
    /// </summary>
    private IEnumerator Explosion()
    {
		yield return new WaitForSeconds(2);
        Debug.Log("Explosion");
        UpdateExplosionBlocks();
        GameManager.Instance.audioSource.clip = GameManager.Instance.audioManager.explosion;
        GameManager.Instance.audioSource.Play();
        Destroy(gameObject);
	}

	#endregion Common methods

}
