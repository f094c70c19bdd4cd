/*
 * Defines the shapes a saved game takes: a root object that holds the mine, the player and the
 * market, plus small structs that copy Unity vectors, rotations and block state into plain fields.
 * Nothing here reads or writes storage. The classes only carry values, and the conversion structs
 * copy Unity types to plain floats and back. Constructors only create empty collections and a
 * seeded random stream, so every other reference field stays null until a caller sets it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Root of a save. Nothing here creates the three parts, so each stays null until assigned.
/// </summary>
[System.Serializable]
public class GameSave {

	[UnityEngine.SerializeField]
	public MineSave SavedMine; 
	
	[UnityEngine.SerializeField]
	public PlayerSave SavedPlayer; 

    [UnityEngine.SerializeField]
    public MarketSave savedMarket;
}

/// <summary>
/// Market state: two timestamps, a shop level, three item collections, a portal flag and a slot
/// count. Each timestamp is stored both as a DateTime and as a string, and nothing here keeps the
/// two in step.
/// </summary>
[System.Serializable]
public class MarketSave
{
    [UnityEngine.SerializeField]
    public DateTime lastWoodPuckUpTime;

    [UnityEngine.SerializeField]
    public string lastWoodPuckUpTimeString;

    [UnityEngine.SerializeField]
    public DateTime lastLowItemAddTime;

    [UnityEngine.SerializeField]
    public string lastLowItemAddTimeString;

    [UnityEngine.SerializeField]
    public int woodshopLevel;

    /// <summary>
    /// Each item collection is held twice: as int-keyed lists of SerializedBaseObject here, and as
    /// the live Inventory lists below. The dictionaries start null.
    /// </summary>
    [UnityEngine.SerializeField]
    public Dictionary<int, List<SerializedBaseObject>> SavedBrotherhood;

    [UnityEngine.SerializeField]
    public Dictionary<int, List<SerializedBaseObject>> SavedChest;

    [UnityEngine.SerializeField]
    public Dictionary<int, List<SerializedBaseObject>> SavedSharpenshop;

    /// <summary>
    /// The constructor makes these empty, so callers can add to them without a null check.
    /// </summary>
    public List<Inventory> brotherhood;
    public List<Inventory> chest;
    public List<Inventory> sharpenshop;

    [UnityEngine.SerializeField]
    public bool portalIsActive;

    [UnityEngine.SerializeField]
    public int activeMarketSlotsCount;



    public MarketSave()
    {
        brotherhood = new List<Inventory>();
        chest = new List<Inventory>();
        sharpenshop = new List<Inventory>();
    }
}

/// <summary>
/// Mine state: biome, layer count, mine number, row width, the chunk array, per-block parameters
/// and a random stream.
/// </summary>
[Serializable]
public class MineSave {

	[UnityEngine.SerializeField]
	public DateTime gameSaveTime; 
    [UnityEngine.SerializeField]
    public string gameSaveTimeString; 
	[UnityEngine.SerializeField]
	public int currentBiomID;
	[UnityEngine.SerializeField]
	public int layersCount;
	[UnityEngine.SerializeField]
	public int mineNumber;
	[UnityEngine.SerializeField]
	public int rowWidth;
	[UnityEngine.SerializeField]
	public MineChunk[] chunks;
	
	[UnityEngine.SerializeField]
	public System.Random randomStream;

	[UnityEngine.SerializeField]
	public int openNum;

	/// <summary>
	/// Block state grouped by an int key. The list field blockParams is a separate collection,
	/// which the constructor also creates empty.
	/// </summary>
	[UnityEngine.SerializeField]
	public Dictionary<int, List<BlockContainerParams>> BlockParams;

	public MineSave(){
		BlockParams = new Dictionary<int, List<BlockContainerParams>>();
		blockParams = new List<Params>();

		// The seed is the hash of the current time, so each new MineSave gets a time-dependent
		// sequence. Two saves built at the same clock reading get the same seed.
		randomStream = new System.Random(DateTime.Now.GetHashCode());
	}
	
	public List<Params> blockParams; 
}

//Helper serializable structures
[System.Serializable]
public struct SerializedVector{
	/// <summary>
	/// Plain float copy of a Vector3. ToVector3 builds a new vector on each read.
	/// </summary>
	[UnityEngine.SerializeField]
	public float x;
	[UnityEngine.SerializeField]
	public float y;
	[UnityEngine.SerializeField]
	public float z;

	public SerializedVector(Vector3 vector)
	{
		this.x = vector.x;
		this.y = vector.y;
		this.z = vector.z;
	}

	public Vector3 ToVector3{
		get{
			return new Vector3(x, y, z); 
		}
	}
}

/// <summary>
/// Stores the four raw components exactly as given, with no normalizing, so ToQuaternion returns
/// what was stored.
/// </summary>
[System.Serializable]
public struct SerializedQuaternion{
	[UnityEngine.SerializeField]
	public float x;
	[UnityEngine.SerializeField]
	public float y;
	[UnityEngine.SerializeField]
	public float z;
	[UnityEngine.SerializeField]
	public float w;

	public SerializedQuaternion(Quaternion quaternion)
	{
		this.x = quaternion.x;
		this.y = quaternion.y;
		this.z = quaternion.z;
		this.w = quaternion.w;
	}

	public Quaternion ToQuaternion{
		get{
			return new Quaternion(x, y, z, w); 
		}
	}
}
	
/// <summary>
/// Snapshot of one block container: its visibility, an update flag, its transform, and three item
/// slots (fuel, resource, product), each an ID with a stack size.
/// </summary>
[System.Serializable]
public struct BlockContainerParams{
	[UnityEngine.SerializeField]
	public float visibility;
	[UnityEngine.SerializeField]
	public bool alreadyUpdated;
	[UnityEngine.SerializeField]
	public SerializedVector position;
	[UnityEngine.SerializeField]
	public SerializedQuaternion rotation;
	[UnityEngine.SerializeField]
	public int fuelID;
	[UnityEngine.SerializeField]
	public int fuelStackSize;
	[UnityEngine.SerializeField]
	public int resourceID;
	[UnityEngine.SerializeField]
	public int resourceStackSize;
	[UnityEngine.SerializeField]
	public int productID;
	[UnityEngine.SerializeField]
	public int productStackSize;

	public BlockContainerParams(float _visibility, bool _alreadyUpdated, Vector3 _position, Quaternion _rotation, 
	                            int _fuelID, int _fuelStackSize, int _resourceID, int _resourceStackSize, 
	                            int _productID, int _productStackSize)
	{
		this.visibility = _visibility;
		this.alreadyUpdated = _alreadyUpdated;
		// Position and rotation are converted into the float structs here, so the struct holds no
		// Unity types.
		this.position = new SerializedVector(_position);
		this.rotation = new SerializedQuaternion(_rotation);
		this.fuelID = _fuelID;
		this.fuelStackSize = _fuelStackSize;
		this.resourceID = _resourceID;
		this.resourceStackSize = _resourceStackSize;
		this.productID = _productID;
		this.productStackSize = _productStackSize;
	}
}
