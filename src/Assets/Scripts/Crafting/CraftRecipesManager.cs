using UnityEngine;

/// <summary>
/// Searches for all recipes, if find required returns.
/// </summary>
public class CraftRecipesManager : MonoBehaviour 
{

	#region Fields

	//Instance of the recipe Manager.
	protected static CraftRecipesManager _instance;

	//Count of the all recipes.
	public int RecipesCount
	{
		get{return RecipesPool.Length;}
	}

	//Array of the all recipes
	protected CraftRecipe[] _recipesPool;

	#endregion //Fields

	#region Properties

	/// <summary>
	/// Gets the instance.
	/// </summary>
	/// <value>The instance.</value>
	public static CraftRecipesManager Instance
	{
		get
		{
			// Creates the manager lazily on the Player's GameObject when none has woken yet;
			// returns null if the scene has no Player.
			if((_instance) == null)
			{
				Player p = GameObject.FindObjectOfType<Player>();
				
				if(p)
				{
					// AddComponent runs Awake at once, which also assigns _instance.
					_instance = p.gameObject.AddComponent<CraftRecipesManager>();
				}
			}
			
			return _instance;
		}
	}

	#endregion //Properties

	#region Unity methods

	/// <summary>
	/// Awake this instance.
	/// </summary>
	void Awake () 
	{
		_instance = this;
	}

	#endregion //Unity methods

	#region Public methods

	/// <summary>
	/// Finds the craft recipe.
	/// </summary>
	/// <returns>The craft recipe.</returns>
	/// <param name="objectGrid">Object grid.</param>
	public CraftRecipe FindCraftRecipe(string objectGrid)
	{
		// First recipe whose ingredient string equals the grid exactly, or null; a recipe with
		// null ingredients throws here.
		return System.Array.Find(RecipesPool, x => x.RecipeIngredients.Equals (objectGrid));
	}

	/// <summary>
	/// Searches the recomended recipe for selected object
	/// </summary>
	/// <returns>The craft recipe.</returns>
	/// <param name="_object">Object.</param>
	public CraftRecipe FindCraftRecipe(BaseObject _object)
	{
		// The scan keeps going, so when several recipes craft the same object the last one in the
		// pool wins; null if none does.
		CraftRecipe rec = null;

		for(int i = 0 ; i<RecipesPool.Length ; i++ )
		{
			if(RecipesPool[i].ObjectToCraft == _object)
			{
				rec = RecipesPool[i];
			}
		}

		return rec;
			
	}


	#endregion //Public methods

	#region public Properties

	/// <summary>
	/// Gets the recipes pool.
	/// </summary>
	/// <value>The recipes pool.</value>
	private CraftRecipe[] RecipesPool
	{
		get
		{
			if(_recipesPool ==null)
			{
				// Loaded once on first use and cached; assets added later are not seen.
				_recipesPool = Resources.LoadAll<CraftRecipe>(string.Empty);
			}
			
			return _recipesPool;
		}
	}

	#endregion //Methods
}
