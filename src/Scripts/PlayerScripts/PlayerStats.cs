/*
 * Holds the player's core attributes and the values derived from them, and runs health and mana
 * regeneration. Setting Power, Dexterity or Intelligence through its property recomputes the
 * linked values at once, and setting Power also refills health. Load instead writes the backing
 * fields straight from JSON and skips that recomputation. MaxHealth, MaxMana, Speed and CritChance
 * recompute from their attribute on every read. Health and mana are clamped to the current maximum
 * on each write through their properties.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using SimpleJSON;

[System.Serializable]
public class PlayerStats {

	/// <summary>
	/// These defaults match attribute level 1 for health, mana, speed and chances.
	/// healthRestoreAmount and attackSpeed differ from what the setters give at level 1 (1 and
	/// 1.95).
	/// </summary>
	[SerializeField]
	private int power = 1;
	[SerializeField]
	private float health = 100f;
	[SerializeField]
	private float maxHealth = 100f;
	[SerializeField]
	private float healthRestoreAmount = 0.2f;
	[SerializeField]
	private float blockChance = 0.1f;
	[SerializeField]
    private List<HealthRestore> healthRestoreMods = new List<HealthRestore>();
	[SerializeField]
	private int dexterity = 1;
	[SerializeField]
	private float attackSpeed = 2f;
	[SerializeField]
	private float dodgeChance = 0.1f;
	[SerializeField]
	private float critChance = 0.1f;
	[SerializeField]
	private float moveSpeed = 450f;
	[SerializeField]
	private int intelligence = 1;
	[SerializeField]
	private float mana = 10f;
	[SerializeField]
	private float maxMana = 10f;
	[SerializeField]
	private float manaRestore;
	[SerializeField]
	private float magicAttackMulti = 1f;

	[SerializeField]
	private int goldBalance;
	[SerializeField]
	private int diomondBalance;
	
	public PlayerStats(){}
	
	/// <summary>
	/// MemberwiseClone is shallow, so the copy shares the original's healthRestoreMods list and
	/// topPanelScript reference.
	/// </summary>
	public PlayerStats Clone(){
		return (PlayerStats)this.MemberwiseClone();
	}



	[NonSerialized]
	public TopPanelUI topPanelScript;
    int lastDisplayedHealth;

	public int Power {
		get {
			return power;
		}
		set {
			power = value;

			// Power 5 gives maxHealth 180, health refilled to 180, regeneration 3 per unit of time
			// and block chance 0.3. Block chance reaches its 0.7 cap at power 13.
			maxHealth = 100+20*(value-1);
			health = maxHealth;
			healthRestoreAmount = 1 + 0.5f*(value-1); 
			blockChance = Mathf.Clamp(0.1f + 0.05f*(value-1), 0.1f, 0.7f); 
		}
	}

	public float Health {
		get{
			return health;
		}

		set{
			// Clamps against the stored maxHealth field. A write right after Load therefore uses
			// the loaded maximum, not one derived from power.
			health = Mathf.Clamp (value, 0, maxHealth);
		}
	}

	public float MaxHealth{
		get {
			// Reading MaxHealth rewrites the field from power and replaces any loaded maxHealth.
			maxHealth = 100+20*(power-1);
			return maxHealth;
		}
	}

	public float HealthRestoreAmount {
		get{
			return healthRestoreAmount;
		}
	}

	public float BlockChance {
		get {
			return blockChance;
		}
	}

	public List<HealthRestore> HealthRestoreMods{
		get {
			return healthRestoreMods;
		}
	}

	public void RestoreHealth(float timeDelta = 1f){
        
		// At or above the cap, health is snapped to it and nothing else runs. Mods are not applied
		// and spent mods are not removed until health drops.
		if(Health >= maxHealth){
			Health = maxHealth;
			return;
		}

		// Base regeneration scales with timeDelta: 3 per unit over 0.5 adds 1.5. The Health setter
		// clamps each addition, so mods cannot push health past the maximum.
		Health += HealthRestoreAmount * timeDelta;
		for (int i = 0; i < HealthRestoreMods.Count; i++) {
			if(HealthRestoreMods[i] != null)
				Health += HealthRestoreMods[i].GetHealthRestorePerTime(timeDelta);
		}

		// Removal runs after the applying loop, so a mod already flagged ShouldDestroy still adds
		// its amount once in this call.
		if(HealthRestoreMods.Count > 0)
			HealthRestoreMods.RemoveAll(x => x == null || x.ShouldDestroy == true );

		DisplayHealth ();
    }

    /// <summary>
    /// Writes the field directly from the stored maxHealth, without clamping or recomputing.
    /// </summary>
    public void RestoreFullHealth(){
		health = maxHealth;
	}

	/// <summary>
	/// Goes through the Health setter, so health never goes below zero; a negative amount heals, up
	/// to the maximum.
	/// </summary>
	public void ApplyDamage(float damageAmount){
		Health -= damageAmount;
	}

	public void ApplyHealthRestoreMod(HealthRestore newMod){
		if(newMod != null) {
			Debug.Log("Applaying health restore amount = " + newMod.RestoreAmount);
			HealthRestoreMods.Add(newMod);
		}
	}


	//Stats System implementation here



	

	public void ReceiveStatsUpdater(int[] _modificators){
		// Expects at least three entries, in the order power, intelligence, dexterity. Each goes
		// through its setter, so the Power step refills health even when its entry is zero.
		Power += _modificators [0];
		Intelligence += _modificators [1];
		Dexterity += _modificators [2];
		
	}

	public int ResetPlayerStats(){

		// Returns the points above the base of 1 in each attribute, then resets all three to 1
		// through their setters. Power 4, intelligence 2 and dexterity 3 return 3 + 1 + 2 = 6.
		int returnStatsValue = power-1+intelligence-1+dexterity-1;
		Power = 1; Dexterity = 1; Intelligence = 1;
		return returnStatsValue;
	}
	 
	// Implementation of Power stack

	//moved to upper section

	// Implementation of Dexterity stack

	public int Dexterity {
		get {
			return dexterity;
		}
		set {
			dexterity = value;
			// Dexterity 5 gives attack speed 1.75, dodge and crit 0.3 and move speed 530. Both
			// chances reach their 0.7 cap at dexterity 13.
			attackSpeed = 2f - value * 0.05f;
			dodgeChance = Mathf.Clamp(0.1f + (value-1) * 0.05f, 0.1f, 0.7f);
			critChance = Mathf.Clamp(0.1f + (value-1) * 0.05f, 0.1f, 0.7f);
			moveSpeed = 450 + 20 * (value-1);
		}
	}

	public float Speed{
		get {
			moveSpeed = 450 + 20 * (dexterity-1);
			return moveSpeed;
		}
	}

	public float AttackSpeed{
		get {
			return attackSpeed;
		}
	}

	public float DodgeChance {
		get{
			return dodgeChance;
		}
	}

	public float CritChance {
		get{
			critChance = Mathf.Clamp (0.1f + (dexterity-1) * 0.05f, 0.1f, 0.7f);
			return critChance;
		}
	}

	// Implementation of Intelligence stack

	public int Intelligence{
		get{
			return intelligence;
		}
		set {
			intelligence = value;
			// Intelligence 4 gives max mana 40, regeneration 3 and a magic multiplier of 1.6. At
			// intelligence 1, regeneration is 0, so RestoreMana adds nothing.
			maxMana = 10 + 10 * (value-1);
			manaRestore = (value-1);
			magicAttackMulti = 1 + 0.2f * (value-1);
		}
	}

	public float Mana {
		get{
			return mana;
		}
		private set {
			// Clamps against MaxMana, which recomputes from intelligence on each read.
			mana = Mathf.Clamp (value, 0, MaxMana);
		}
	}

	public float MaxMana {
		get{
			maxMana = 10 + 10 * (intelligence-1);
			return maxMana;
		}
	}

	public float ManaRestore {
		get {
			return manaRestore;
		}
	}

	public float MagicAttackMultiply {
		get {
			return magicAttackMulti;
		}
	}

	public void RestoreMana(float timeDelta = 1f){
		// This check uses the stored maxMana field, while the setter clamps to the recomputed
		// value.
		if(Mana < maxMana)
			Mana += ManaRestore * timeDelta;
	}

	public void RestoreFullMana(){
		mana = maxMana;
	}

	
	/// <summary>
	/// The integer overload of Range excludes its upper bound, so each attribute lands in
	/// 1..maxStatLevel. The initializer runs the setters in the order Power, Dexterity,
	/// Intelligence, which fills in the derived values.
	/// </summary>
	public static PlayerStats GetRandomStats(int maxStatLevel = 5){
		
		return new PlayerStats{
			Power = UnityEngine.Random.Range(1, maxStatLevel + 1),
			Dexterity = UnityEngine.Random.Range(1, maxStatLevel + 1),
			Intelligence = UnityEngine.Random.Range(1, maxStatLevel + 1)
		};
	}

	public override string ToString ()
	{
		return string.Format ("Power = {0}, Dexterity = {1}, Intelligence = {2}", Power, Dexterity, Intelligence);
	}

	//Making Statistic calculation article
	
	public float ReturnHealth(int _power){
		// These helpers compute values for a given attribute level without reading or changing
		// this object. ReturnHealth(0) yields 80, raised to the 100 floor, and ReturnCrit(20)
		// yields 1.05, capped at 0.7.
		float healthAtLevel = 100 + 20 * (_power-1);
        
        return Mathf.Clamp(healthAtLevel, 100f, 1500f);
	}

	public float ReturnManna(int _intelligence){
		float mannaAtLevel = 10 + 10 * (_intelligence-1);

        return Mathf.Clamp(mannaAtLevel, 10f, 1000f);
	}

	public float ReturnSpeed(int _dexterity){
		float speedAtLevel = 450 + 20 * (_dexterity-1);

        return Mathf.Clamp(speedAtLevel, 400f, 1500f);
	}

	public float ReturnCrit(int _dexterity){
		return Mathf.Clamp(0.1f + (_dexterity-1) * 0.05f, 0.1f, 0.7f);
	}

    public int GoldBalance
    {
        get { return goldBalance; }
        set { goldBalance = value; }
    }

    public int DiomondBalance
    {
        get { return diomondBalance; }
        set { diomondBalance = value; }
    }

    public void Load(string save)
    {
        // Fields are written directly and bypass the setters, so derived values come from the save
        // exactly as stored. A missing key, or a string that does not parse, leaves the current
        // value in place.
        JSONNode node = JSON.Parse(save);
        if (node != null)
        {
            if (node["power"] != null)
            {
                this.power = node["power"].AsInt;
            }

            if (node["health"] != null)
            {
                this.health = node["health"].AsFloat;
            }

            if (node["maxHealth"] != null)
            {
                this.maxHealth = node["maxHealth"].AsInt;
            }

            if (node["healthRestoreAmount"] != null)
            {
                this.healthRestoreAmount = node["healthRestoreAmount"].AsFloat;
            }

            if (node["blockChance"] != null)
            {
                this.blockChance = node["blockChance"].AsFloat;
            }


            if (node["dexterity"] != null)
            {
                this.dexterity = node["dexterity"].AsInt;
            }

            if (node["attackSpeed"] != null)
            {
                this.attackSpeed = node["attackSpeed"].AsFloat;
            }

            if (node["dodgeChance"] != null)
            {
                this.dodgeChance = node["dodgeChance"].AsFloat;
            }

            if (node["critChance"] != null)
            {
                this.critChance = node["critChance"].AsFloat;
            }

            if (node["moveSpeed"] != null)
            {
                this.moveSpeed = node["moveSpeed"].AsFloat;
            }

            if (node["intelligence"] != null)
            {
                this.intelligence = node["intelligence"].AsInt;
            }

            if (node["mana"] != null)
            {
                this.mana = node["mana"].AsFloat;
            }

            if (node["maxMana"] != null)
            {
                this.maxMana = node["maxMana"].AsInt;
            }

            if (node["manaRestore"] != null)
            {
                this.manaRestore = node["manaRestore"].AsFloat;
            }

            if (node["magicAttackMulti"] != null)
            {
                this.magicAttackMulti = node["magicAttackMulti"].AsFloat;
            }

            if (node["goldBalance"] != null)
            {
                this.goldBalance = node["goldBalance"].AsInt;
            }

            if (node["diomondBalance"] != null)
            {
                this.diomondBalance = node["diomondBalance"].AsInt;
            }
        }
    }


    /// <summary>
    /// Applies only base regeneration over the elapsed time, without the timed mods. The Health
    /// setter caps the result at the stored maxHealth.
    /// </summary>
    public void RestoreHealthAfterGameLoad(float passedTime) 
    {
        Health += HealthRestoreAmount * passedTime;
        DisplayHealth();
    }

    public void DisplayHealth(int condition = 1)
    {
    }
}
