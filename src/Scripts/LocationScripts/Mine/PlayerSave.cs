/*
 * Holds the player's saved progress and the per-item record used for inventory entries. PlayerSave
 * carries stats, level, name, equipment and three inventories. Each inventory is kept both as
 * int-keyed lists of SerializedBaseObject and as a live Inventory list. SerializedBaseObject can
 * fill itself from a JSON string and takes only the keys that are present.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using SimpleJSON;

[System.Serializable]
public class PlayerSave {

	[UnityEngine.SerializeField]
	public PlayerStats SavedPlayerStats; 
	[UnityEngine.SerializeField]
	public int SavedPlayerExperience;
	[UnityEngine.SerializeField]
	public int SavedPlayerLevel;
	[UnityEngine.SerializeField]
	public int SavedBonusStrength;
	[UnityEngine.SerializeField]
	public string SavedPlayerName;
	[UnityEngine.SerializeField]
	public int SavedPlayerUnusedStatPoints;
	[UnityEngine.SerializeField]
	public Dictionary<int, List<SerializedBaseObject>> SavedInventory;
	[UnityEngine.SerializeField]
	public Dictionary<int, List<SerializedBaseObject>> SavedHotInventory;

	/// <summary>
	/// The constructor makes these three empty, while the Saved* dictionaries start null.
	/// </summary>
	public List<Inventory> inventory;
	public List<Inventory> hotInventory;
	public List<Inventory> craftInventory;

	[UnityEngine.SerializeField]
	public Dictionary<int, List<SerializedBaseObject>> SavedCraftInventory;
	
	
	[UnityEngine.SerializeField]
	public SerializedBaseObject[] SavedArmors;
	[UnityEngine.SerializeField]
	public SerializedBaseObject SavedWeapon;
	/// <summary>
	/// Fixed-length defaults: four scroll IDs and six tutorial step values, all zero until set.
	/// </summary>
	[UnityEngine.SerializeField]
	public int[] scrolsID = new int[4];
	[UnityEngine.SerializeField]
	public int[] TutorialStep = new int[6];
	[UnityEngine.SerializeField]
	public int countOfArtifacts;
    
    /// <summary>
    /// Stored both as a DateTime and as a string; nothing here keeps the two in step.
    /// </summary>
    [UnityEngine.SerializeField]
    public DateTime swordAddTime;

    [UnityEngine.SerializeField]
    public string swordAddTimeString;

    [UnityEngine.SerializeField]
    public int possibleBattles;

	public PlayerSave()
	{
		inventory = new List<Inventory>();
		hotInventory = new List<Inventory>();
		craftInventory = new List<Inventory>();
	}
}

/// <summary>
/// One item as stored: its slot index, stack and durability data, its damage and the IDs of the
/// stones set in it.
/// </summary>
[System.Serializable]
public class SerializedBaseObject{

	[UnityEngine.SerializeField]
	public int positionIndex;
	[UnityEngine.SerializeField]
	public bool isStackable;
	[UnityEngine.SerializeField]
	public int stackSize;
	[UnityEngine.SerializeField]
	public bool isBreakable;
	[UnityEngine.SerializeField]
	public int strength;
	[UnityEngine.SerializeField]
	public int damage;
	[UnityEngine.SerializeField]
	public int[] installedStones;

    public void Load(string save)
    {
        // If the string does not parse, node is null and every field keeps its current value.
        JSONNode node = JSON.Parse(save);
        if (node != null)
        {
            // A key missing from the JSON fails its != null check and leaves that field as it was,
            // so a partial save only overwrites the fields it names.
            if (node["positionIndex"] != null)
            {
                this.positionIndex = node["positionIndex"].AsInt;
            }

            if (node["isStackable"] != null)
            {
                this.isStackable = node["isStackable"].AsBool;
            }

            if (node["stackSize"] != null)
            {
                this.stackSize = node["stackSize"].AsInt;
            }

            if (node["isBreakable"] != null)
            {
                this.isBreakable = node["isBreakable"].AsBool;
            }

            if (node["strength"] != null)
            {
                this.strength = node["strength"].AsInt;
            }

            if (node["damage"] != null)
            {
                this.damage = node["damage"].AsInt;
            }
            if (node["installedStones"] != null)
            {
                // The stone array is replaced, not merged. A JSON array [5, 0] yields a new
                // two-element array holding 5 and 0, whatever the old length was.
                installedStones = new int[node["installedStones"].Count];
                for (int i = 0; i < node["installedStones"].Count; i++)
                {
                    installedStones[i] = node["installedStones"][i].AsInt;
                }
            }
        }
    }
}
