/*
 * Runs a furnace block: hitting it opens a furnace UI, and setting its resource or fuel looks up a
 * furnace recipe by the two object IDs and bakes in a coroutine. Each bake waits the recipe's
 * BakeTime, adds ObjectCount items to the result stack and spends one resource and one fuel. It
 * then calls CheckRecipe again, so baking repeats until either input stack runs out or the result
 * has no room. Update adds to workTime while working, so Progress rises from 0 to 1 over one bake.
 * ReceivedDataOnGameLoad replays the bakes that fit into saved seconds of work before resuming.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Furnace container
/// </summary>
[System.Serializable]
public class FurnaceContainer : BlockContainer
{

	#region Fields

	public static FurnaceContainer LastSelectedFurnace
	{
		get
		{
			return lastSelectedFurnace;
		}
		set
		{
			// Passing null closes the UI: the selected furnace's canvas is destroyed before the
			// static reference is dropped.
			if (value ==null)
			{
				if (lastSelectedFurnace.currentCanvas !=null)
					DestroyImmediate(lastSelectedFurnace.currentCanvas.gameObject);
				
				lastSelectedFurnace = null;
			}
			else
			{
				lastSelectedFurnace = value;
				
				// A canvas is built only when a prefab is assigned; it is initialised with the
				// selected furnace, and the HUD panel switches only in that case.
				if (lastSelectedFurnace.furnaceCanvasPrefab != null)
				{
					lastSelectedFurnace.currentCanvas = Instantiate(lastSelectedFurnace.furnaceCanvasPrefab);
					
					lastSelectedFurnace.currentCanvas.Init(lastSelectedFurnace);

                    GameManager.Instance.LocalPlayer.PlayerHUD.DisplayPanels(17);
                }

			}
		}
	}

	//Resource of furnace
	public BaseObject Resource
	{
		get { return resource; }
		// Setting the resource or fuel re-runs CheckRecipe, which cancels any bake in progress and
		// starts over with a fresh timer.
		set
		{
			resource = value;				
			CheckRecipe();
		}
	}

	//Fuel of furnace
	public BaseObject Fuel
	{
		get { return fuel; }
		set
		{ 
			fuel = value;
			CheckRecipe();
		}
	}

	//Result of furnace
	public BaseObject Result
	{
		get { return result; }
		set 
		{
			result = value;
		}
	}
	

	//Canvas prefab to instantiate.
	[UnityEngine.SerializeField]
	protected FurnaceCanvasController furnaceCanvasPrefab;

	//Current canvas
	protected FurnaceCanvasController currentCanvas;

    //Current resource
    protected BaseObject resource;

    //Current fuel
    protected BaseObject fuel;

    //Result 
    protected BaseObject result;

	//Last recipe to maintain.
	protected FurnaceRecipe lastFoundRecipe;

	//If furnace is in work state.
	private bool isWorking;

	//Works time.
	private float workTime;

	//End time.
	private float targetTime;

	[SerializeField]
	protected Texture burningTexture;

	[SerializeField]
	protected Texture defaultTexture;

	//Last selected furnace.
	protected static FurnaceContainer lastSelectedFurnace;

	#endregion //Fields

	#region Unity methods

	/// <summary>
	/// Wake up MonoBehaviour
	/// </summary>
	public override void Awake()
    {
        base.Awake();
    }

    /// <summary>
    /// Updates the visibility.
    /// </summary>
    public override void UpdateVisibility()
    {
        base.UpdateVisibility();
    }

	/// <summary>
	/// Overriden method for visibility loading. 
	/// </summary>
	public override void LoadVisibility(float newVisiblity,bool alreadyUpdated)
	{
		base.LoadVisibility(newVisiblity,alreadyUpdated);
	}

	/// <summary>
	/// Update MonoBehaviour.
	/// </summary>
	void Update()
	{
		if(isWorking)
		{
			workTime+=Time.deltaTime;
		}
	}

    #endregion //Unity methods

    #region Common methods

    /// <summary>
    /// Takes the damage.
    /// </summary>
	public override bool TakeDamage(BaseTool damageCauser)
	{
		// Hitting a furnace opens it instead of breaking it. When no furnace is selected, this one
		// becomes selected, breaking is turned off for the local player and true is returned; if a
		// furnace is already open, the hit returns false.
		if(LastSelectedFurnace ==null)
		{
			LastSelectedFurnace = this;
            GameManager.Instance.LocalPlayer.CanBreak = false;
            return true;
		}

        return false;
	}

	/// <summary>
	/// Checks furnace result.
	/// </summary>
	public void CheckRecipe()
	{
		// While a bake is running, the else branch stops it and re-enters once; StopBake clears
		// IsWorking, so the second call takes this branch.
		if(!IsWorking)
		{
			// Cancels any pending BakeObject coroutine so only one bake timer runs at a time.
			StopAllCoroutines();
			bool bakes = true;

			if(resource == null)
				bakes = false;
			else if(resource.StackSize == 0)
				bakes = false;

			if(fuel == null)
				bakes = false;
			else if (fuel.StackSize == 0)
				bakes = false;
			
			if(bakes)
			{			
				Debug.Log("Resource size =" + this.resource.StackSize);
				Debug.Log("Fuel size = " + this.fuel.StackSize);

				this.lastFoundRecipe = FurnaceRecipeManager.Instance.FindRecipe(resource.ObjectID, fuel.ObjectID) ;

				if(lastFoundRecipe!=null)
				{
					StartCoroutine(BakeObject(this.lastFoundRecipe));
				}
			}
			else
			{
				StopBake();
			}
		}
        else
        {
           StopBake();
           CheckRecipe();
        }

    }

	/// <summary>
	/// Bakes the received object.
	/// </summary>
	/// <returns>The object.</returns>
	/// <param name="recipe">Recipe.</param>
	public IEnumerator BakeObject(FurnaceRecipe recipe)
	{
		// A bake starts only if the result slot is empty or already holds the recipe's product
		// with room for ObjectCount more; for example, a stack with RemainPlace 3 refuses a recipe
		// making 4.
		if(result == null || (recipe.ResultID == this.result.ObjectID && this.result.RemainPlace>=recipe.ObjectCount))
		{
			IsWorking = true;
			// Setting Progress stores BakeTime as the target and zeroes workTime, so the getter
			// reads workTime / BakeTime; 1.5 s into a 3 s bake gives 0.5.
			Progress = recipe.BakeTime;
			yield return new WaitForSeconds(recipe.BakeTime);

			if(result==null)
            {
				this.result = Instantiate(BaseObjectResources.GetObjectByID(recipe.ResultID));

				if(result!=null)
				{
					result.StackSize = recipe.ObjectCount;
				}
			}
			else if(this.result!=null && this.result.ObjectID == recipe.ResultID)
			{
				this.result.StackSize += recipe.ObjectCount;
			}

			if(currentCanvas!=null)
				currentCanvas.UpdateResult();
			
			// One resource and one fuel are spent per bake. When a stack is on its last item,
			// StopBake runs first, and the following CheckRecipe sees the zero size and stays
			// stopped.
			if(resource!=null)
			{
				if(this.resource.StackSize==1)
					StopBake();
				this.resource.StackSize--;
			}
			else
			{
				isWorking = false;
			}
			
			if(fuel!=null)
			{
				if(this.fuel.StackSize == 1)
				   StopBake();
				this.fuel.StackSize--;
			}
			else
			{
				isWorking = false;
			}

			// Clearing IsWorking before CheckRecipe makes it take the idle branch, which starts
			// the next bake at once if the stacks allow.
			IsWorking =false;
			CheckRecipe();
		}
		else
		{
			IsWorking = false;
			Progress = 0f;
		}
	}

	#endregion //Common methods
	
	#region Properties

	/// <summary>
	/// Gets or sets a value indicating whether this <see cref="FurnaceContainer"/> is working.
	/// </summary>
	/// <value><c>true</c> if is working; otherwise, <c>false</c>.</value>
	public bool IsWorking
	{
		get { return isWorking; }

		protected set	
		{
			isWorking = value;

			if(render !=null)
			{
				if(value == true)
				{
					if(burningTexture!=null)
					{
						render.material.SetTexture("_MainTex", burningTexture);
					}
				}
				else
				{
					if(defaultTexture!=null)
					{
						render.material.SetTexture("_MainTex", defaultTexture);
					}
				}
			}
		}
	}

	public float WorkTime
	{
		set	{workTime = value;}
	}

	/// <summary>
	/// Gets the progress.
	/// </summary>
	/// <value>The progress.</value>
	public float Progress
	{
		get { return workTime/targetTime; }
		set
		{
			targetTime = value;
			workTime = 0f;
		}
	}

	#endregion //Properties

	#region Data load methods

	public void EmptyResult()
	{
		result = null;
	}

	
	/// <summary>
	/// Receives the data on game load.
	/// </summary>
	/// <param name="_resource">Resource.</param>
	/// <param name="_fuel">Fuel.</param>
	/// <param name="_result">Result.</param>
	/// <param name="_secondsOfWork">Seconds of furnace work.</param>
	public void ReceivedDataOnGameLoad(BaseObject _resource, BaseObject _fuel, BaseObject _result,int _secondsOfWork)
	{
		if(_resource!=null && _fuel!=null)
		{
			FurnaceRecipe recipe = FurnaceRecipeManager.Instance.FindRecipe(_resource.ObjectID, _fuel.ObjectID);

			if(recipe!=null)
			{
				// Bakes are counted by rounding: 11 saved seconds with a 4 s BakeTime gives 2.75,
				// rounded to 3.
				int numberOfBakes = Mathf.RoundToInt(_secondsOfWork / recipe.BakeTime) ;
				bool canBake = true;

				if(numberOfBakes<1)
				{
					Debug.Log("Not enourth time to craft something");
					this.workTime = _secondsOfWork;
				}
				else
				{
					Debug.Log("Number of fossible bakes = " + numberOfBakes);

					if(_result !=null)
					{
						if(_result.ObjectID == recipe.ResultID && _result.RemainPlace >= recipe.ObjectCount)
						{
							// Each replayed bake adds ObjectCount to the saved result and takes
							// one fuel and one resource. It stops when bakes run out, either input
							// reaches zero or the result lacks room for another batch.
							while(numberOfBakes>0 && canBake)
							{
								numberOfBakes-=1;
								_result.StackSize+=recipe.ObjectCount;
								_fuel.StackSize-=1;
								_resource.StackSize-=1;
							
								if(_fuel.StackSize<=0 || _resource.StackSize<=0 || _result.RemainPlace<recipe.ObjectCount)
								{
									canBake = false;
								}
							}
						}
					}
					else
					{
						Debug.Log("Creating some result");
						this.result = Instantiate(BaseObjectResources.GetObjectByID(recipe.ResultID));
						
						if(result!=null)
						{
							Debug.LogFormat("Remain: fuel amount ={0}, resource amount = {1}, number of possible bakes {2}",
							              _fuel.StackSize, _resource.StackSize, numberOfBakes);
							
							bool keepBaking =true;
							
							// The loop runs at least once, because numberOfBakes is at least 1
							// here. It ends on the first of: result room at or below one batch, an
							// empty input, or no bakes left.
							while(keepBaking)
							{
								numberOfBakes-=1;
								result.StackSize+=recipe.ObjectCount;
								_fuel.StackSize-=1;
								_resource.StackSize-=1;
								
								if(result.RemainPlace <= recipe.ObjectCount ||_fuel.StackSize ==0 || _resource.StackSize ==0 || numberOfBakes ==0)
								{
									keepBaking =false;
								}
							}
							result.StackSize -= 1;
						}
					}
				}
			}
		}

		// Assigning through Fuel and Resource triggers CheckRecipe for each, and the final call
		// starts a bake from the restored state.
		if(_fuel !=null)
		{
			Fuel = _fuel;
		}

		if(_resource!=null)
		{
			Resource	= _resource;
		}

		if(_result!=null)
		{
			Result = _result;
		}

		CheckRecipe();
	}

	#endregion //Data load methods


	#region Common methods

	/// <summary>
	/// Stops the bake.
	/// </summary>
	private void StopBake()
	{
		IsWorking = false;
		Progress =0;
		workTime =0;
	}

	#endregion Common methods

}
