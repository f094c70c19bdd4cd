using UnityEngine;

/// <summary>
/// Recipe fir furnace.
/// </summary>
public class FurnaceRecipe : ScriptableObject
{
	#region Fields

	/// <summary>
	/// One recipe per resource and fuel ID pair; the result is looked up by ID and objectCount
	/// items are added per bake.
	/// </summary>
	[SerializeField]
	protected int resourceID;

	[SerializeField]
	protected int fuelID;

	[SerializeField]
	protected int resultID;


	[SerializeField]
	protected int objectCount;

	/// <summary>
	/// Seconds per bake; each bake uses one resource and one fuel.
	/// </summary>
	[SerializeField]
	protected float bakeTime;

	#endregion //Fields

	#region Properties

	/// <summary>
	/// Gets the resource I.
	/// </summary>
	/// <value>The resource I.</value>
	public int ResourceID
	{
		get{ return resourceID;}
	}

	/// <summary>
	/// Gets the fuel I.
	/// </summary>
	/// <value>The fuel I.</value>
	public int FuelID
	{
		get{ return fuelID;}
	}

	/// <summary>
	/// Gets the result I.
	/// </summary>
	/// <value>The result I.</value>
	public int ResultID
	{
		get{ return resultID;}
	}

	/// <summary>
	/// Gets the  object count.
	/// </summary>
	/// <value>The  object count.</value>
	public int ObjectCount
	{
		get{return objectCount;}
	}

	/// <summary>
	/// Gets the bake time.
	/// </summary>
	/// <value>The bake time.</value>
	public float BakeTime
	{
		get{ return bakeTime;}
	}

	#endregion //Properties
}
