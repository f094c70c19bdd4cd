using UnityEngine;
using System;

/// <summary>
/// Craft recipe that contains all the info about craft, if found the required craft recipe,
/// set new object into result cell, else show that's impssible to craft object.
/// </summary>
[Serializable]
public class CraftRecipe : ScriptableObject 
{
	
    #region Fields

    //Id of the recipe
    [SerializeField]
	protected int recipeID;

    //Ingridients what's this recipe sontains
    [SerializeField]
	protected string recipeIngredientsString;

    //The object that have to be crafted
    [SerializeField]
	protected BaseObject objectToCraft;

    //Count of objects(objectToCraft) that will be instantiated.
    [SerializeField]
    protected int countToCraft;


    #endregion //Fields

    #region Properties

    /// <summary>
    /// Gets the recipe I.
    /// </summary>
    /// <value>The I.</value>
    public int RecipeID
    {
        get { return recipeID; }
    }
    
    /// <summary>
    ///  Gets the recipe objects.
    /// </summary>
    /// <value>The objects.</value>
    public string RecipeIngredients
    {
        // Matched by exact, case-sensitive equality against the crafting grid string in
        // CraftRecipesManager, so the grid must be written the same way this asset stores it.
        get { return recipeIngredientsString; }
    }
    
    /// <summary>
    /// Gets the objects to craft.
    /// </summary>
    /// <value>The objects to craft.</value>
    public BaseObject ObjectToCraft
    {
        get { return objectToCraft; }
    }
    
    /// <summary>
    /// Gets the count to craft.
    /// </summary>
    /// <value>The count to craft.</value>
    public int CountToCraft
    {
        // Number of ObjectToCraft items one craft produces.
        get { return countToCraft; }
    }

    #endregion  // Properties

    #region Common 

    /// <summary>
    /// Inits the Objects.
    /// </summary>
    /// <param name="_recipeID">Recipe I.</param>
    /// <param name="_ingredients">Ingredients.</param>
    /// <param name="_objectToCraft">Object to craft.</param>
    /// <param name="_countToCraft">Count to craft.</param>
    public void Init(int _recipeID, string _ingredients, BaseObject _objectToCraft ,int _countToCraft)
    {
        // Overwrites all four serialized fields as given; no value is checked, so a zero or
        // negative count is stored unchanged.
        recipeID = _recipeID;
        recipeIngredientsString = _ingredients;
        objectToCraft = _objectToCraft;
        countToCraft = _countToCraft;
    }

    #endregion //Common methods

    #region ToString

    /// <summary>
    /// Returns a <see cref="System.String"/> that represents the current <see cref="CraftRecipe"/>.
    /// </summary>
    /// <returns>A <see cref="System.String"/> that represents the current <see cref="CraftRecipe"/>.</returns>
    public override string ToString ()
	{
		// Throws when no object to craft is assigned, because ObjectName is read without a null
		// check.
		return string.Format ("Recipe for {0}", ObjectToCraft.ObjectName);
	}

	#endregion ToString


}
