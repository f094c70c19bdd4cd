/*
 * Turns base stats plus the equipped weapon and armor into the numbers combat uses: health, mana,
 * speed, crit and dodge chances, damage and four resistances. All of the work runs in the
 * constructor. It zeroes the accumulators, then adds item and socketed-stone bonuses into power,
 * intelligence and agility and into the damage and resistance totals. Next it derives capped
 * values from both the base and the boosted stats, converts raw resistances into percentages and
 * finally checks for a complete armor set. Nothing recomputes these values afterwards, so changed
 * stats or equipment need a new instance.
 */
using UnityEngine;

[System.Serializable]
public class PlayerParameters{

	public int resultPower;
	int resultIntelligence;
	int resultAgility;
	public int initialHealth;    //деисключительно целые числа
	public int initialManna;
	public int initialSpeed;
	public float initialChanceOfCritDodge;
	public float resultChanceOfCritDodge;
	float critByWeapon;
	float dodgeByArmor;
	public int initialDamage;
	int damageOfWeapon;
	public float maxHealth;
	public float maxManna;
	public float maxSpeed;
	public float blockChance;
	public int physicalResistance;
	public int physicalDamage;
	public int fireResist;
	public int fireDamage;
	public int coldResist;
	public int coldDamage;
	public int poisonRisist;
	public int poisonDamage;

    public bool setCollected;

	public float totalCritChance;  //здесь дробные до сотых диапазон 0-1
	public float totalDodgeChance;
	
	public float healthRestoreAmount = 0.2f;

	/// <summary>
	/// Flat base damage, added before the power term of the damage formula.
	/// </summary>
	int damageZeroLevel = 4;

	public PlayerParameters(PlayerStats stats,  BaseObject[] _armors, BaseObject _weapon){
		
		// Resistances and elemental damage are summed below with +=, so they must start from zero.
		ClearAllData();

		//расчёты характеристик
		int basePower = stats.Power;
		int baseIntelligence = stats.Intelligence;
		int baseDexterity = stats.Dexterity;

		resultPower = basePower;
		resultAgility = baseDexterity;
		resultIntelligence = baseIntelligence;

		float critByWeapon = 0;
		float critByArmor = 0;

		if (_weapon != null) {

			//joint weapon with player calculations
			resultPower += _weapon.PowerModificator;
			
			resultIntelligence += _weapon.IntelligentModificator;
			resultAgility += _weapon.AgilityModificator;
			// The weapon is cast to BaseWeapon to read Damage. Its elemental damage replaces the
			// cleared values, and stones add on top.
			damageOfWeapon = (_weapon as BaseWeapon).Damage;
			
			fireDamage = _weapon.FireDamage;
			coldDamage = _weapon.ColdDamage;
			poisonDamage = _weapon.PoisonDamage;
			critByWeapon += _weapon.CritAddittive;
			
			//check weapon stones
			if (_weapon.ObjectStonesID.Length > 0)
				for (int i = 0; i < _weapon.SlotsCount; i++) {
					
					// Only the first SlotsCount stone entries are read, and only positive IDs are
					// looked up. An ID that resolves to something other than a BaseStone adds
					// nothing.
					if(_weapon.ObjectStonesID[i] > 0) {
						BaseObject instalStone = BaseObjectResources.GetObjectByID(_weapon.ObjectStonesID[i]);
						
						if (instalStone is BaseStone) {
							
							Debug.Log("Weapon has stone ="+instalStone.ObjectID);
							fireDamage += instalStone.FireDamage;
							coldDamage += instalStone.ColdDamage;
							poisonDamage += instalStone.PoisonDamage;
							critByWeapon += instalStone.CritAddittive;
							
						}
					}
				}
		}

		//if not empty armor
		if (_armors.Length > 0) {

						for (int i = 0; i < _armors.Length; i++) {

								// Empty armor slots are skipped. Each filled slot adds its stat
								// modifiers, its Armor value (read through BaseArmor) to physical
								// resistance, and its elemental resistances.
								if (_armors [i] != null) {

										resultPower += _armors [i].PowerModificator;
					
										resultIntelligence += _armors [i].IntelligentModificator;
										resultAgility += _armors [i].AgilityModificator;
					
										physicalResistance += (_armors [i] as BaseArmor).Armor;
										fireResist += _armors [i].FireResist;
										coldResist += _armors [i].ColdResist;
										poisonRisist += _armors [i].PoisonResist;
					
					
										if (_armors [i].ObjectStonesID.Length > 0) {
												for (int j = 0; j < _armors [i].SlotsCount; j++) {
							
														// Armor stones add resistances, and their crit bonus
														// goes into the dodge total, not the crit total.
														if (_armors [i].ObjectStonesID [j] > 0) {
																BaseObject instalStone = BaseObjectResources.GetObjectByID (_armors [i].ObjectStonesID [j]);
																fireResist += instalStone.FireResist;
																coldResist += instalStone.ColdResist;
																poisonRisist += instalStone.PoisonResist;
																critByArmor += instalStone.CritAddittive;
														}
												}
										}
								}
						}	     
		}


		//Vitality modifications
		initialHealth = 100 + 20 * (basePower - 1);
		// Base health uses unboosted power, and the boosted value is clamped so items never drop
		// it below base. Base power 3 gives 140; boosted power 5 gives 180, which lies inside
		// 140..1500, so maxHealth is 180.
		int healthWithItems = 100 + 20 * (resultPower - 1);
		maxHealth = Mathf.Clamp (healthWithItems, initialHealth, 1500);
		

		//Mental modifications
		initialManna = 10 + 10 * (baseIntelligence - 1);	
		// Same pattern as health: 10 per point above 1, capped at 1000. Intelligence 4 gives 40.
		float mannaWithItems = 10 + 10 * (resultIntelligence - 1);
		maxManna = Mathf.Clamp (mannaWithItems, initialManna, 1000f);
		


		//agility modifications
		initialSpeed = 450 + 20 * (baseDexterity - 1);
	
		// 450 plus 20 per point above 1, capped at 1500. Dexterity 1 gives 450.
		float speedWithItems = 450 + 20 * (resultAgility - 1);
		maxSpeed = Mathf.Clamp (speedWithItems, initialSpeed, 1500f);
		


		// 2% per agility point above 1, starting from a 10% floor and capped at 80%. Agility 6
		// gives 0.1 + 5 × 0.02 = 0.2.
		initialChanceOfCritDodge = Mathf.Clamp (0.1f + (baseDexterity - 1) * 0.02f, 0.1f, 0.8f);
		resultChanceOfCritDodge = Mathf.Clamp (0.1f + (resultAgility - 1) * 0.02f, 0.1f, 0.8f); 
		

		//calculation of crit Chance
		totalCritChance = Mathf.Clamp (resultChanceOfCritDodge + critByWeapon, 0.1f, 0.85f);
		
		// Crit and dodge start from the same agility chance. Weapon and weapon-stone bonuses raise
		// crit, armor-stone bonuses raise dodge, and both cap at 0.85. For example, 0.2 plus a 0.1
		// bonus gives 0.3.
		totalDodgeChance = Mathf.Clamp (resultChanceOfCritDodge + critByArmor, 0.1f, 0.85f);
		

		//calculations of damage

		initialDamage = damageZeroLevel+Mathf.RoundToInt(resultPower*0.5f);
	
		// Unlike health, damage uses boosted power. Power 6 gives 4 + 3 = 7, and a weapon with
		// Damage 10 makes physicalDamage 17, kept within 7..300.
		int damageWithWeapon = initialDamage + damageOfWeapon;
		physicalDamage = Mathf.Clamp(damageWithWeapon, initialDamage, 300);
		

		//calculations of resistances


		fireResist = ResistanceCalculation(fireResist);
		coldResist = ResistanceCalculation(coldResist);
		poisonRisist = ResistanceCalculation(poisonRisist);
		
		physicalResistance = ResistanceCalculation(physicalResistance);

       if (ReturnSetAssemblyInfo(_armors))
        {
            Debug.Log("На игроке полный сет брони");
            setCollected = true;
        }
    }

    public int ResultIntelligence{
		get{
			return resultIntelligence;
		}
	}
	


	/// <summary>
	/// Clamps the raw resistance to 0..100 and maps it onto a curve with diminishing returns. An
	/// input of 50 gives (1 − 100/150) × 100 ≈ 33, and 100 gives 50, so the result never exceeds
	/// 50.
	/// </summary>
	int ResistanceCalculation(int _resistance){
		float resistLevel = Mathf.Clamp(_resistance,0,100);

		float resistCalc = (1-(100f/(resistLevel+100f)))*100f;
		return Mathf.RoundToInt(resistCalc);

	}



	/// <summary>
	/// Zeroes every accumulator the constructor adds into and resets healthRestoreAmount to 0.2.
	/// The initial* and chance fields are skipped because the constructor assigns them outright.
	/// </summary>
	void ClearAllData(){
		resultPower =0;
		resultIntelligence = 0;
		resultAgility =0;
		maxHealth =0;
		maxManna = 0;
		blockChance = 0;
		healthRestoreAmount =  0.2f;
		physicalResistance =0;
		physicalDamage = 0;
		damageOfWeapon = 0;

		fireResist =0;
		fireDamage = 0;

		coldResist =0;
		coldDamage = 0;

		poisonRisist =0;
		poisonDamage = 0;

		

	}

    /// <summary>
    /// True only when every slot is filled and the IDs run in sequence from slot 1. If slot 1 holds
    /// 200, slots 0, 2 and 3 must hold 201, 202 and 203. Indexes 0 to 3 are read, so the array
    /// needs at least four elements.
    /// </summary>
    bool ReturnSetAssemblyInfo(BaseObject[] _armors)
    {

		bool valid = true;

		// Set peace
		for (int i = 0; i < _armors.Length; i++) {
			if (_armors[i] == null)
				return false;
		}

		int objectIdTemplate = _armors[1].ObjectID;
		if (_armors[0] == null || (_armors[0].ObjectID != objectIdTemplate + 1)) valid = false;
		if (_armors[2] == null || (_armors[2].ObjectID != objectIdTemplate + 2)) valid = false;
		if(_armors[3] == null || (_armors[3].ObjectID != objectIdTemplate + 3)) valid = false;

		return valid;
	}
}
