using UnityEngine;

/// <summary>
/// Furnace recipe manager.
/// </summary>
public class FurnaceRecipeManager : MonoBehaviour {

	#region Fields
	
	//Instance of the recipe Manager.
	protected static FurnaceRecipeManager _instance;
	
	//Array of the all recipes
	private FurnaceRecipe[] recipePool;

	#endregion //Fields

	#region Properties

	public static FurnaceRecipeManager Instance
	{
		// Null until this component's Awake has run; nothing creates it on demand.
		get{return _instance;}
	}

	public FurnaceRecipe[] RecipePool
	{
		get
		{
			if(recipePool == null)
			{
				// Loaded once on first access and cached.
				recipePool = Resources.LoadAll<FurnaceRecipe>(string.Empty);
			}
			
			return recipePool;
		}
		
	}

	#endregion //Methods

	#region Unity methods

	void Awake()
	{
		_instance = this;
	}

	#endregion //Unity methods

	#region Common methods

	/// <summary>
	/// Finds the recipe.
	/// </summary>
	/// <returns>The recipe.</returns>
	/// <param name="resourceID">Resource I.</param>
	/// <param name="fuelID">Fuel I.</param>
	public FurnaceRecipe FindRecipe(int resourceID, int fuelID)
	{
		// First recipe matching both IDs, or null; both comparisons are always evaluated.
		return System.Array.Find(RecipePool ,x=>x.ResourceID == resourceID & x.FuelID ==fuelID );
	}

	#endregion //Common methods
}
