using UnityEngine;
using System;

/// <summary>
/// Recipe for small craft.
/// </summary>
[Serializable]
public class ObjectRecipe : ScriptableObject {

    #region Fields

    //Object I.
    [SerializeField]
    protected int recipeID;

    //All cells this recipe contains.
    [SerializeField]
    protected RecipeCell[] recipeGrid;

    //Result cell.
    [SerializeField]
    protected RecipeCell recipeResult;

    #endregion Fields

    #region ToString

    /// <summary>
    /// Returns a <see cref="System.String"/> that represents the current <see cref="ObjectRecipe"/>.
    /// </summary>
    /// <returns>A <see cref="System.String"/> that represents the current <see cref="ObjectRecipe"/>.</returns>
    public override string ToString()
    {
        // Only the id is printed, so recipes with the same id look alike here.
        return string.Format("Recipe id {0}", recipeID);
    }

    #endregion ToString
}

/// <summary>
/// Recipe cell for recipe container
/// </summary>
[Serializable]
public class RecipeCell
{
    //What object this cell contains.
    [SerializeField]
    protected BaseObject objectToCraft;

    //Count of the objectToCraft that this cell must contain
    [SerializeField]
    protected int objectCount;
}
