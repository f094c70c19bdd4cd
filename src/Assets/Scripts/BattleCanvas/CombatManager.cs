/*
 * Runs one battle between the local player on the left and either a bot clone or a rival rebuilt
 * from save data on the right. OnNewBattle places the camera, spawns both pawns, builds each
 * side's PlayerParameters and resets health, then starts the BattleAction coroutine, which waits
 * out a countdown before linking and starting the pawns. During the fight, pawn hits arrive
 * through HitDone and scroll casts through ScrollDamage; both lower the shared attackerHealth and
 * defenderHealth fields through ReduceHealth, which also redraws the health bars. While
 * battleState is InProgress, Update keeps the camera between the pawns, applies proximity damage
 * from defence scrolls and calls FinishBattle once either health reaches zero. FinishBattle awards
 * experience, wears down equipment, destroys the player clones and saves.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using CyroNor.MessageServer;
using CyroNor;
using UnityEngine.Advertisements;
using UnityEngine.Networking;
using System;

public class CombatManager : MonoBehaviour {

	/// <summary>
	/// Backing field for the singleton. Awake overwrites it, so the component that woke most
	/// recently is the one returned.
	/// </summary>
	protected static CombatManager _instance;

	/// <summary>
	/// Resolves lazily: an existing scene component found by type is reused, otherwise a new
	/// GameObject named "Combat Manager" is created with this component added, so the getter does
	/// not return null.
	/// </summary>
	public static CombatManager Instance {
		get {
			if (_instance == null) {
				CombatManager instance = FindObjectOfType ( typeof ( CombatManager ) ) as CombatManager;

				if (instance != null) {
					_instance = instance;
				}else {
					GameObject newInstance = new GameObject ();
					newInstance.name = "Combat Manager";
					_instance = newInstance.AddComponent<CombatManager>();
				}
			}

			return _instance;
		}
	}

	/// <summary>
	/// Registers a component placed in the scene as soon as it wakes, even if the getter has
	/// already returned a different instance.
	/// </summary>
	void Awake()    {

		// set the _instance of this class to this instance.
		// this is how we implment the singleton pattern
		_instance = this;
	}



	/// <summary>
	/// Combat numbers for the local player's side. In a bot battle enemyParams is assigned this
	/// same object.
	/// </summary>
	private PlayerParameters playerParams;
	private PlayerParameters enemyParams;



	#region Public

	public GameObject MainBattleCanvas;

	/// <summary>
	/// battleWithBot must be set before OnNewBattle, which uses it to choose between a random-stat
	/// bot and a rival loaded from BattlePre.Instance.RivalData.
	/// </summary>
	public bool battleWithBot, playerCanFight, enemyCanFight = false;
	public UnityEngine.UI.Text enemyName;

	public bool battleStart = false;

	#endregion


	private GameObject arena;
	private GameObject leftPlayerStart;
	private GameObject rightPlayerStart;

	[SerializeField]
	private CombatPawn PawnPrefab;
	[SerializeField]
	private Slider HealthBarPrefab;
	[SerializeField]
	private BattleResult battleResultPrefab;
	[SerializeField]
	private RectTransform battleStartPrefab;
	[SerializeField]
	internal BattlePre battlePrePrefab;
	[SerializeField]
	private GameObject noEnemyWindowPrefab;

	/// <summary>
	/// AssignScrollsToBattle replaces this whole array rather than filling its slots.
	/// </summary>
	public BaseScroll[] scrollsArray = new BaseScroll[3];

	private Slider attackerHealthBar;
	private Slider defenderHealthBar;



	[SerializeField]
	private GameObject attackerStatus;
	[SerializeField]
	private GameObject defenderStatus;

	private CombatPawn attackerPawn;
	private CombatPawn defenderPawn;

	private Player botPlayer;
	private Player attacker;
	private Player defender;

	[SerializeField]
	private GameObject[] cameraViews;
	/// <summary>
	/// A value of -1 means no view is selected. FindCameraViews stores a random index here while
	/// still placing the camera on the first view.
	/// </summary>
	int lastSelected = -1;
	public UnityEngine.UI.Image attackerHealthImage;
	public UnityEngine.UI.Image defenderHealthImage;
	public UnityEngine.UI.Image attackerMannaImage;

	/// <summary>
	/// Maximums are set once per battle and serve as divisors for the bar fill. The current values
	/// are lowered by ReduceHealth and checked against zero in Update.
	/// </summary>
	private float attackerHealthMax;
	private float defenderHealthMax;

	private float attackerHealth;
	private float defenderHealth;

	public GameObject damageNumbersPrefab, damageNumbersPrefabEnemy;

	/// <summary>
	/// Outside bot battles, victory gives 20 × 1.5 = 30 experience and defeat gives 20 × -1 = -20
	/// (see FinishBattle).
	/// </summary>
	int defaultExperience = 20;
	float defaultVictoryMultiplier = 1.5f;
	float defaultDefeatMultiplier = -1f;

	protected Coroutine attackCoroutine;
	protected Coroutine defenderCoroutine;

	/// <summary>
	/// BattleTimer sets this to InProgress when the countdown ends, and FinishBattle sets it to
	/// Finished. Update, BattleActionSound and isBattleFinished read it.
	/// </summary>
	[SerializeField]
	private BattleState battleState;

	/// <summary>
	/// SkyScrollEffect writes these as a falling effect nears its target. BattleActionSound plays
	/// clips only while distValue is under 7, and the field starts at 0 until a sky effect runs.
	/// </summary>
	private Vector3 dist;
	float distValue;

	private float xPos;
	private Vector3 cameraPos;

	bool cameraRight = true, cameraIsMoving = false;
	bool battleWindowWasCalledOnce;

	/// <summary>
	/// Slot 0 holds the defence scroll active for the local player and slot 1 the enemy's. Each
	/// slot is emptied by its own timed coroutine. Update throttles slot 0's proximity hits with
	/// nextScrollHitTime[1], and slot 1's with nextScrollHitTime[0].
	/// </summary>
	BaseScroll[] activeDefenceScroll = new BaseScroll[2];
	float[] nextScrollHitTime = new float[2];

	[SerializeField]
	private float mobileTurnTreshold = 25f;

	[SerializeField]
	private BattlePre battlePre;
	public void ResetSelectedCamera ()
	{
		lastSelected = -1;
	}
	/// <summary>
	/// Parents the main camera to the "slot/camSlot" child of the first tagged view and copies that
	/// child's pose. Camera actions are disabled even when no view is found, but Update later reads
	/// cameraViews[0], so a running battle needs at least one view tagged "CameraView".
	/// </summary>
	private void FindCameraViews()
	{
		cameraViews = GameObject.FindGameObjectsWithTag ( "CameraView" );
		if (cameraViews.Length > 0) {
			lastSelected = UnityEngine.Random.Range ( 0, cameraViews.Length );
			Transform thisTransform = cameraViews[0].transform;
			//Start a battle with default camera view
			Camera.main.transform.SetParent( thisTransform.FindChild("slot").FindChild("camSlot") );
			Camera.main.transform.position = thisTransform.FindChild("slot").FindChild("camSlot").position;
			Camera.main.transform.rotation = thisTransform.FindChild("slot").FindChild("camSlot").rotation;
			Camera.main.fieldOfView = 90.0f;
		}
		Camera.main.GetComponent<CameraController> ().AllowCameraActions ( false );
	}

	/// <summary>
	/// The left label always shows the local player's name. The right label shows enemyName.text,
	/// or a fixed label in bot battles, so battleWithBot must already be set.
	/// </summary>
	private void FindStatusText()
	{
		attackerStatus = MainCanvasObjects.Instance.statusTexts[0];
		defenderStatus = MainCanvasObjects.Instance.statusTexts[1];

		MainCanvasObjects.Instance.nameTexts[0].text = GameManager.Instance.LocalPlayer.PlayerName;
		if (!battleWithBot)
		{
			MainCanvasObjects.Instance.nameTexts[1].text = enemyName.text;
		}
		else
		{
			MainCanvasObjects.Instance.nameTexts[1].text = "Тренер";
		}
	}

	/// <summary>
	/// Fill is current divided by max, so 45 of 60 gives 0.75. A null image is skipped.
	/// </summary>
	private void SetHealBarSlots( float attackerHealth, float attackerMaxHealth, float defenderHeath, float defenderMaxHealth)
	{
		if (attackerHealthImage != null)
		{
			attackerHealthImage.fillAmount = attackerHealth / attackerMaxHealth;
		}
		if (defenderHealthImage != null)
		{
			defenderHealthImage.fillAmount = defenderHealth / defenderMaxHealth;
		}
	}

	public void AssignScrollsToBattle( BaseScroll[] _scrolls )
	{
		scrollsArray = _scrolls;
	}

	/// <summary>
	/// The order matters: camera and labels first, then pawns and parameters, then the health
	/// images, and only then the battle start and scroll modifiers. The scroll modifiers read
	/// playerParams and enemyParams, which the spawn loop fills.
	/// </summary>
	public void OnNewBattle( )
	{
		Debug.Log ( "Battle with bot =" + battleWithBot );
		FindCameraViews( );

		FindStatusText(); //return status and name texts

		cameraIsMoving = false;

		//define battle field
		arena = GameObject.FindGameObjectWithTag("FightArena");

		GameObject[] spawnStart = GameObject.FindGameObjectsWithTag("PlayerStart");



		// The scene object named "Dummy Bot" is the template cloned as the defender. FinishBattle
		// destroys it.
		botPlayer = GameObject.Find("Dummy Bot").GetComponent<Player>();

		PlayerSave enemySave = null;

		if ( !battleWithBot )
		{
			// enemySave is loaded only for rival battles and stays null in bot battles. The rival
			// branch below reads it without a null check.
			enemySave = SaveLoad_Data<PlayerSave>.Load ( BattlePre.Instance.RivalData );
		}


		// Spawn points are matched by name. Only "Left Start" and "Right Start" are used, and any
		// other PlayerStart object is ignored.
		for (int i = 0; i < spawnStart.Length; i++)
		{

			//attaker settings
			if (spawnStart[i].name.Equals("Left Start"))
			{
				leftPlayerStart = spawnStart[i];
				// attack player will be on left start
				attackerPawn = Instantiate( PawnPrefab, leftPlayerStart.transform.position, leftPlayerStart.transform.rotation ); // attack player will be on left start
				attackerPawn.battleResultPrefab = battleResultPrefab;




				// The battle works on a clone, so FinishBattle can destroy it while the original
				// LocalPlayer survives. Stats and equipment are still read from the original.
				attacker = Instantiate(GameManager.Instance.LocalPlayer);
				playerParams = new PlayerParameters( GameManager.Instance.LocalPlayer.Stats, GameManager.Instance.LocalPlayer.Armors, GameManager.Instance.LocalPlayer.Weapon );


				attackerPawn.EquipArmor( GameManager.Instance.LocalPlayer.Armors );
				attackerPawn.EquipWeapon( GameManager.Instance.LocalPlayer.Weapon);

				// Pawn speed comes from ReturnSpeed, which maps max speed to a multiplier between
				// about 0.8 and 1.7.
				attackerPawn.SetSpeed( ReturnSpeed( playerParams.maxSpeed ) );


				attackerHealthMax = playerParams.maxHealth;
				attackerHealth = attackerHealthMax;

			}
			//defender setting
			else if (spawnStart[i].name.Equals("Right Start"))
			{
				rightPlayerStart = spawnStart[i];
				defenderPawn = Instantiate( PawnPrefab, rightPlayerStart.transform.position, rightPlayerStart.transform.rotation ); // defend player will be on right start
				defenderPawn.battleResultPrefab = battleResultPrefab;
				// Setting dummy player	
				defender = Instantiate(botPlayer); // Создали клона ботика для атаки, лол 
				#region #Bot player

				// Setting player param
				if ( battleWithBot )
				{
					// Combat maths for a bot battle uses playerParams on both sides (set after the
					// loop), so these random stats affect the defender Player object only.
					defender.InitRandomStats( 7 );
				}
				else
				{
					bool isMe = true;
					if ( isMe )
					{
						// Rival armor is rebuilt slot by slot. Each saved entry's positionIndex is
						// looked up as an asset, cloned, given its saved stone IDs, and placed at
						// the same index on the defender and in enemyArmors. The pawn re-equips
						// the growing array after each piece.
						BaseArmor[] enemyArmors = new BaseArmor[ 4 ];
						for (int i2 = 0; i2 < enemySave.SavedArmors.Length; i2++)
						{
							if ( enemySave.SavedArmors[ i2 ] != null )
							{
								BaseArmor armorAsset = ( BaseObjectResources.GetObjectByID( enemySave.SavedArmors[ i2 ].positionIndex ) ) as BaseArmor;
								SerializedBaseObject savedArmor = enemySave.SavedArmors[ i2 ];
								if (armorAsset != null)
								{
									BaseArmor armor = Instantiate<BaseArmor>( armorAsset );
									if ( savedArmor.installedStones != null && savedArmor.installedStones.Length > 0 )
									{
										armor.ObjectStonesID = new int [ armor.SlotsCount ];
										armor.ObjectStonesID = savedArmor.installedStones;

									}
									defender.armors[ i2 ] = armor; //Setting armors for enemy player
									enemyArmors[ i2 ] = armor;
									defenderPawn.EquipArmor( enemyArmors );
								}
							}
						}

						if ( enemySave.SavedWeapon != null )
						{
							// The saved weapon is rebuilt the same way as the armor. A missing
							// asset leaves the defender without a weapon.
							BaseWeapon weaponAsset = ( BaseObjectResources.GetObjectByID( enemySave.SavedWeapon.positionIndex ) ) as BaseWeapon;
							SerializedBaseObject savedWeapon = enemySave.SavedWeapon;
							Debug.Log ( "serialedObject strength =" + savedWeapon.strength );
							if (weaponAsset != null)
							{
								BaseWeapon wp = Instantiate<BaseWeapon>( weaponAsset );
								if ( savedWeapon.installedStones != null && savedWeapon.installedStones.Length > 0 )
								{
									wp.ObjectStonesID = new int [ wp.SlotsCount ];
									wp.ObjectStonesID = savedWeapon.installedStones;

								}
								defender.Weapon = wp; //Setting weapon for enemy player
								defenderPawn.EquipWeapon( wp );
							}
						}
					}
					defender.InitStatsForEnemy( enemySave.SavedPlayerStats );

				}

				#endregion
				if ( !battleWithBot )
				{



					// Computed after the equipment block, because the rival's parameters depend on
					// the armors and weapon rebuilt above.
					enemyParams = new PlayerParameters( enemySave.SavedPlayerStats, defender.Armors, defender.Weapon );

					defenderHealthMax = enemyParams.maxHealth;
					defenderHealth = defenderHealthMax;

					defenderPawn.SetSpeed( ReturnSpeed( enemyParams.maxSpeed ) );
				}


			}
		}




		// In a bot battle the defender mirrors the local player's parameters, health, speed and
		// equipment visuals.
		if ( battleWithBot )
		{
			enemyParams = playerParams;

			defenderHealthMax = playerParams.maxHealth;
			defenderHealth = defenderHealthMax;

			defenderPawn.SetSpeed( ReturnSpeed( playerParams.maxSpeed ) );

			defenderPawn.EquipArmor( GameManager.Instance.LocalPlayer.Armors );
			defenderPawn.EquipWeapon( GameManager.Instance.LocalPlayer.Weapon );

		}


		attackerHealthImage = MainCanvasObjects.Instance.healthImages [ 0 ];
		defenderHealthImage = MainCanvasObjects.Instance.healthImages [ 1 ];
		attackerMannaImage = MainCanvasObjects.Instance.mannaImage;


		// Both bars and the mana bar start full for every new battle.
		attackerHealthImage.fillAmount = 1f;
		defenderHealthImage.fillAmount = 1f;
		attackerMannaImage.fillAmount = 1f;


		// Starts the battle coroutine at once. The visible countdown runs inside BattleTimer.
		PreBattleCountdown();



		// Passes each side's intelligence to ScrollsManager, the local player first and the enemy
		// second.
		ScrollsManager.Instance.SetMagicModificators ( playerParams.ResultIntelligence, enemyParams.ResultIntelligence );


		MainBattleCanvas = GameObject.Find ( "MainBattleCanvas" );

	}

	/// <summary>
	/// Maps max speed to a multiplier. At 450 or below, upSpeed clamps to 1, giving 0.8 + 0.9 ×
	/// 1/580 ≈ 0.80. At 740, 290/580 = 0.5 gives 0.8 + 0.45 = 1.25. At 1030 or above, the result is
	/// 1.7.
	/// </summary>
	float ReturnSpeed( float _playersSpeed ) // return speedMod value
	{
		float upSpeed = Mathf.Clamp( _playersSpeed - 450f, 1f, 580f );
		float leverage = upSpeed / 580f;

		float speedPercenter = 0.9f * leverage; // 0.9f is max speed addition ( bearable 0.8f - max 0.9f )
		float result = 0.8f + speedPercenter;

		return result;
	}

	public BattleState _battleState
	{
		get { return battleState; }
	}

	public void PreBattleCountdown( )
	{
		StartBattle();
	}

	/// <summary>
	/// Passes the current field values. The coroutine keeps these references for its whole run.
	/// </summary>
	public void StartBattle()
	{
		StartCoroutine( BattleAction( attacker, attackerPawn, defender, defenderPawn ) );
	}
	/// <summary>
	/// Shows a three-second countdown as the ceiling of the remaining time, so 2.4 seconds left
	/// displays "3". It needs a child Text named "Timer". Only after the loop does the state become
	/// InProgress, which enables Update's combat checks and health checks.
	/// </summary>
	private IEnumerator BattleTimer()
	{
		battleStart = false;
		RectTransform newStartTimer = Instantiate(battleStartPrefab);
		Text timerText = null;
		float timer = 3;
		Text[] texts = newStartTimer.GetComponentsInChildren<Text>();
		for (int i = 0; i < texts.Length; i++)
		{
			if (texts[i].transform.name.Equals("Timer"))
			{
				timerText = texts[i];
			}
		}

		while (timer > 0)
		{
			yield return null;

			timer -= Time.deltaTime;
			timerText.text = Mathf.Ceil (timer).ToString ();
		}

		Destroy(newStartTimer.gameObject);

		battleStart = true;
		battleState = BattleState.InProgress;
		Debug.Log ( "Enemy health" + defenderHealth );
		yield break;

	}
	/// <summary>
	/// While the battle runs, this plays a random action clip and waits for its length whenever
	/// distValue is below 7. Otherwise it re-checks every frame. It ends once the state leaves
	/// InProgress.
	/// </summary>
	public IEnumerator BattleActionSound ()
	{
		AudioClip[] battleAction = GameManager.Instance.audioManager. battleAction;
		while (battleState == BattleState.InProgress)
		{
			if (distValue < 7f)
			{
				AudioClip clip = battleAction [UnityEngine.Random.Range (0, battleAction.Length)];
				MainCanvasObjects.Instance.battleSoound.clip = clip;
				MainCanvasObjects.Instance.battleSoound.Play ();

				yield return new WaitForSeconds ( clip.length );
			}
			yield return null;
		}

	}
	/// <summary>
	/// Waits for the countdown, then points each pawn at the other as its defender before starting
	/// either pawn. Enemy scroll use and the sound loop begin only after that.
	/// </summary>
	private IEnumerator BattleAction(Player attacker, CombatPawn attackerPawn, Player defender, CombatPawn defenderPawn)
	{
		yield return StartCoroutine(BattleTimer());
		attackerPawn.defender = defenderPawn;
		defenderPawn.defender = attackerPawn;
		attackerPawn.StartPawn();
		defenderPawn.StartPawn();
		ScrollsManager.Instance.StartEnemyUseScrolls( );
		StartCoroutine ( BattleActionSound ());

	}

	private void Damage(GameObject defenderStatus, GameObject attakerStatus)
	{

	}

	/// <summary>
	/// isAttaker true means the enemy side is casting: enemyParams supply the intelligence and the
	/// damage goes to attackerHealth. A non-feedback defence scroll deals no damage. It replaces
	/// the caster's active defence slot and restarts that slot's clear timer by name.
	/// </summary>
	public void ScrollDamage( bool isAttaker, BaseScroll _scroll, bool _feedback = false)
	{
		if ( _scroll.typeScroll == BaseScroll.Type.Def && !_feedback )
		{
			if ( isAttaker )
			{
				//instant
				StopCoroutine( "ClearEnemyDefScroll" );
				activeDefenceScroll[ 1 ] = _scroll;
				StartCoroutine( "ClearEnemyDefScroll", _scroll.activeTime );
			}
			else
			{
				StopCoroutine( "ClearPlayersDefScroll" );
				activeDefenceScroll[ 0 ] = _scroll;
				StartCoroutine( "ClearPlayersDefScroll", _scroll.activeTime );
			}
			return;
		}

		PlayerParameters attakerStats = isAttaker ? enemyParams : playerParams;
		PlayerParameters defenderStats = isAttaker ? playerParams : enemyParams;

		int damageType = -1;
		// Intelligence scales scroll damage. For example, scrollDamage 20 with intelligence 5
		// gives 20 × 1.5 = 30. For IDs 358 or 359 against fireResist 25, it becomes 30 × 0.75 =
		// 22.5. Unlisted IDs keep multiplier 1 and damageType -1.
		float damage = _scroll.scrollDamage * ( 1f + attakerStats.ResultIntelligence / 10f);
		float damageResistanceMultiplyer = 1f;

		switch (_scroll.ObjectID)
		{
			case 358:
			case 359: // fireball
				damageType = 10;
				damageResistanceMultiplyer = (100f - defenderStats.fireResist) / 100f;
				break;
			case 351: //icicle
			case 361: // icicle aoe
				damageType = 11;
				damageResistanceMultiplyer = (100f - defenderStats.coldResist) / 100f;
				break;
			case 354: // flower
			case 350: // petal storm
				damageType = 12;
				damageResistanceMultiplyer = (100f - defenderStats.poisonRisist) / 100f;
				break;
		}

		Debug.Log ( "Defender resistance = " + damageResistanceMultiplyer );

		damage *= damageResistanceMultiplyer;

		// One-time scrolls and feedback hits apply at once. Any other scroll spreads the same
		// per-tick damage over PermanentDamage.
		if (_scroll.typeDamage == BaseScroll.TypeDamage.OneTime || _feedback)
		{
			ReduceHealth( !isAttaker, damage, damageType );
		}
		else
		{
			StartCoroutine( PermanentDamage(isAttaker, _scroll, damage, damageType ) );
		}
	}


	/// <summary>
	/// Ticks round(activeTime / coolDown) times, so 6 / 2 gives 3 ticks. The first tick is
	/// immediate and each later one follows a coolDown wait. A tick taken while either pawn is null
	/// deals no damage but still counts.
	/// </summary>
	IEnumerator PermanentDamage( bool _isAttaker, BaseScroll _scroll, float _dmg, int _id)
	{
		int progres = 0;
		float effectDuration = _scroll.activeTime;
		float coolDown = _scroll.coolDown;

		int numberOfCast = Mathf.RoundToInt ( _scroll.activeTime / coolDown );

		while (progres < numberOfCast)
		{
			if ( attackerPawn != null && defenderPawn != null )
			{
				Debug.Log ( "Making permanent attack" );
				ReduceHealth( !_isAttaker, _dmg, _id);

			} else
			{
				StopCoroutine ( "PermanentDamage" );
			}
			progres++;
			yield return new WaitForSeconds ( coolDown );
		}

		yield return null;
	}

	/// <summary>
	/// Applies damage to the Player's own Stats rather than to the health fields the battle checks.
	/// It ticks every coolDown seconds until progres reaches activeTime or the player becomes null.
	/// </summary>
	IEnumerator RepeatedlyDamage(Player pawn, GameObject status, float amount, float activeTime, float coolDown)
	{
		CombatPawn combatPawn;

		if (pawn == attacker)
		{
			combatPawn = attackerPawn;
		}
		else
		{
			combatPawn = defenderPawn;
		}

		float progres = 0.0f;

		combatPawn.StartSetText( status, 0.2f, 0.05f );

		while (progres < activeTime)
		{
			if (pawn != null)
			{
				pawn.Stats.ApplyDamage( amount );

				Debug.LogFormat("Player <b><color=white>{0}</color></b> DAMAGED by <b><color=red>{1}</color></b>, Health = <b><color=green>{2}</color></b>", pawn.PlayerName, amount, pawn.Stats.Health);

				progres += Time.deltaTime;

				yield return new WaitForSeconds(coolDown);
			}
			else
			{
				break;
			}
		}
	}

	/// <summary>
	/// sky effects fall from above the target. Other effects attach to the pawn and may stun it.
	/// </summary>
	public void StartScrollEffect( GameObject fx, GameObject endfx, float activeTime, BaseScroll.Type typeScroll, bool skyEffect, float stan)
	{
		if (!skyEffect)
		{
			StartCoroutine(ScrollEffect(fx, activeTime, typeScroll, stan));
		}
		else
		{
			StartCoroutine(SkyScrollEffect(fx, endfx, activeTime, typeScroll));
		}
	}

	/// <summary>
	/// Defence effects go on the local player's pawn, and any other type on the enemy's. The effect
	/// is parented to the pawn so it follows it, a non-zero stan stuns the pawn, and the effect is
	/// destroyed after activeTime.
	/// </summary>
	public IEnumerator ScrollEffect( GameObject fx, float activeTime, BaseScroll.Type typeScroll, float stan )
	{
		CombatPawn pawn;

		if (typeScroll == BaseScroll.Type.Def)
		{
			pawn = attackerPawn;
		}
		else
		{
			pawn = defenderPawn;
		}

		GameObject FX;

		if (pawn != null)
		{
			FX = Instantiate( fx, pawn.transform.position, pawn.transform.rotation );
			FX.transform.SetParent( pawn.transform );

			if ( stan != 0 )
			{
				pawn.StartStan( stan );
			}
		}
		else
		{
			yield break;
		}

		yield return new WaitForSeconds( activeTime );

		Destroy( FX );
	}

	/// <summary>
	/// Moves the effect from skyStartPos toward skyEndPos with a per-frame lerp factor of deltaTime
	/// × 3. Each frame closes a fraction of the gap, and the loop ends within 3 units. The impact
	/// effect then pushes the pawn, shakes the camera and is removed after one second.
	/// </summary>
	public IEnumerator SkyScrollEffect( GameObject fx, GameObject endfx, float activeTime, BaseScroll.Type typeScroll )
	{
		CombatPawn pawn;
		if (typeScroll == BaseScroll.Type.Def)
		{
			pawn = attackerPawn;
		}
		else
		{
			pawn = defenderPawn;
		}

		if (pawn != null)
		{
			GameObject FX = Instantiate (fx, pawn.skyStartPos.position, pawn.skyStartPos.rotation) as GameObject;

			dist = FX.transform.position - pawn.skyEndPos.position;
			distValue = dist.magnitude;

			while (distValue > 3f)
			{

				if ( pawn == null )
				{
					break;
				}
				dist = FX.transform.position - pawn.skyEndPos.position;
				distValue = dist.magnitude;

				FX.transform.position = Vector3.Lerp( FX.transform.position, pawn.skyEndPos.position, Time.deltaTime * 3f );

				yield return null;
			}

			Destroy(FX);

			if (pawn != null)
			{
				GameObject endFX = Instantiate(endfx, pawn.skyEndPos.position, pawn.skyEndPos.rotation) as GameObject;
				pawn.AddForce();
				StartCoroutine(CameraNoise(0.3f, 0.01f));
				yield return new WaitForSeconds(1f);
				Destroy(endFX);
			}
			else
			{
				yield break;
			}
		}
	}

	/// <summary>
	/// Jitters each component of the original rotation by up to ±0.2 × intensity. It loses decay
	/// every frame, so 0.3 and 0.01 give about 30 frames before the original rotation is restored.
	/// </summary>
	public IEnumerator CameraNoise( float shake_intensity, float shake_decay )
	{
		Vector3 originPosition = Camera.main.transform.position;
		Quaternion originRotation = Camera.main.transform.rotation;
		while ( shake_intensity > 0f )
		{
			Camera.main.transform.rotation = new Quaternion(originRotation.x + UnityEngine.Random.Range(-shake_intensity, shake_intensity) * 0.2f,
															originRotation.y + UnityEngine.Random.Range(-shake_intensity, shake_intensity) * 0.2f,
															originRotation.z + UnityEngine.Random.Range(-shake_intensity, shake_intensity) * 0.2f,
															originRotation.w + UnityEngine.Random.Range(-shake_intensity, shake_intensity) * 0.2f);
			shake_intensity -= shake_decay;

			yield return null;
		}
		Camera.main.transform.rotation = originRotation;
		yield return null;
	}

	/// <summary>
	/// Started by string name so that ScrollDamage can stop a pending clear when a new defence
	/// scroll replaces the old one.
	/// </summary>
	private IEnumerator ClearPlayersDefScroll( float _duration )
	{
		yield return new WaitForSeconds( _duration );

		activeDefenceScroll[ 0 ] = null;
	}

	private IEnumerator ClearEnemyDefScroll( float _duration )
	{
		yield return new WaitForSeconds( _duration );

		activeDefenceScroll[ 1 ] = null;
	}

	public bool isBattleFinished
	{
		get 
		{
			return battleState == BattleState.Finished;
		}
	}

	// Update is called once per frame
	void Update() {
		// Runs only during the fight. It re-centres the first camera view on the x midpoint of the
		// pawns, then checks health. The attacker is checked first, so if both reach zero in the
		// same frame the player loses.
		if (battleState == BattleState.InProgress)
		{
			xPos = (  attackerPawn.transform.position.x + defenderPawn.transform.position.x ) / 2;
			cameraPos = cameraViews[ 0 ].transform.position;

			cameraPos.x = xPos;

			cameraViews[0].transform.position = cameraPos;

			if (attackerHealth <= 0f)
			{
				FinishBattle( false );
			} else if (defenderHealth <= 0f)
			{
				FinishBattle( true );
			}
			else
			{

				// While the player's active defence scroll has ID 350 and the pawns are within 10
				// units, the enemy takes a feedback scroll hit at most every 0.6 seconds.
				if (activeDefenceScroll[ 0 ] != null && activeDefenceScroll[0].ObjectID == 350 && attackerPawn != null && defenderPawn != null)
				{
					float dist = Vector3.Distance( attackerPawn.transform.position, defenderPawn.transform.position );
					if ( dist < 10f )
					{
						if (Time.time > nextScrollHitTime[ 1 ])
						{
							nextScrollHitTime[ 1 ] = Time.time + 0.6f;
							ScrollDamage( false, activeDefenceScroll[0], true );
						}
					}
				}

				// Mirror case: the enemy's ID 350 defence scroll damages the player under the same
				// distance and timing rules.
				if (activeDefenceScroll[ 1 ] != null && activeDefenceScroll[1].ObjectID == 350 && attackerPawn != null && defenderPawn != null)
				{
					float dist = Vector3.Distance( attackerPawn.transform.position, defenderPawn.transform.position );
					if ( dist < 10f )
					{
						if ( Time.time > nextScrollHitTime [ 0 ] )
						{
							nextScrollHitTime [ 0 ] = Time.time + 0.6f;
							ScrollDamage ( true, activeDefenceScroll[1], true );
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Setting Finished stops Update from calling this again. Equipment wear applies whatever the
	/// result, and experience is zero in bot battles.
	/// </summary>
	private void FinishBattle( bool attackVictory )
	{
		
		ReduceEquipmentStrengthByBattle ( );

		if (attackerPawn != null)
		{
			attackerPawn.StopPawn();
		}
		if (defenderPawn != null)
		{
			defenderPawn.StopPawn();
		}

		battleState = BattleState.Finished;

		// The winner's name is read before the Player clones are destroyed below.
		Debug.LogFormat("Winner is = <b><color={1}>{0}</color></b>", attackVictory ? attacker.PlayerName : defender.PlayerName, attackVictory ? "blue" : "red");


		int victoryExp, defeatExp;
		if (!battleWithBot)
		{
			victoryExp = Mathf.RoundToInt(defaultExperience * defaultVictoryMultiplier);
			defeatExp = Mathf.RoundToInt(defaultExperience * defaultDefeatMultiplier);
		}
		else
		{
			victoryExp = 0;
			defeatExp = 0;
		}

		if (attackVictory)
		{
			if ( !battleWithBot )
			{
				GameManager.Instance.LocalPlayer.ApplyExperience ( victoryExp );
			}
			// Victory plays the death sequence through the attacker's pawn, and defeat through the
			// defender's.
			attackerPawn.Death(defenderPawn, victoryExp, attackVictory);
		}
		else if (!attackVictory)
		{
			
			if ( !battleWithBot )
			{
				GameManager.Instance.LocalPlayer.ApplyExperience(defeatExp);
			}
			if (attackerPawn != null)
			{
				defenderPawn.Death( attackerPawn, defeatExp, attackVictory );
				
			}
		}

		// Destroys both clones and the bot template. A later OnNewBattle therefore needs another
		// object named "Dummy Bot" in the scene.
		Destroy( attacker.gameObject );
		Destroy( defender.gameObject );
		attacker = null;
		defender = null;

		Camera.main.GetComponent<CameraController>().AllowCameraActions(true);
		// Saves after the experience and equipment strength have changed.
		NetworkManager.Instance.SavePlayerData();
		if (botPlayer != null)
		{
			Destroy(botPlayer.gameObject);
		}
	}



	// Use this for initialization
	void Start () {
	}

	/// <summary>
	/// Hooked to the back button. Immediate destruction makes battlePre compare equal to null, so
	/// the next rival response creates a fresh window.
	/// </summary>
	void KillBattlePre()
	{
		DestroyImmediate( battlePre.gameObject );
	}
	/// <summary>
	/// The first response creates a hidden BattlePre window, hides the player's window and may
	/// trigger tutorial step 4, but only once per manager. An errorCode of "ok", compared without
	/// case, shows the rival; any other code opens the no-enemy window.
	/// </summary>
	public void FindRivalResponseHandler( ExpandoObject data )
	{
		if (battlePre == null)
		{
			battlePre = Instantiate<BattlePre>( battlePrePrefab ); //call first component
			battlePre.gameObject.SetActive( false ); //let waiting free search window to be activated
			battlePre.onBackButtonPressed += KillBattlePre;
			GameManager.Instance.LocalPlayer.OnShowWindowState( false );
			if ( !battleWindowWasCalledOnce )
			{
				battleWindowWasCalledOnce = true;
				if ( GameManager.Instance.tutorialStep [ 4 ] == 0 )
				{
					GameManager.Instance.gameObject.GetComponent<TutorialManager> ().ActivateTutorial ( 4 );
				}
			}
		}

		string errorCode = string.Empty;
		data.TryGetMember<string> ( "errorCode", out errorCode );
		if (errorCode.ToLower () == "ok")
		{
			battlePre.ShowMessage ( data );
		} else
		{
			ActivateNoEnemyMenu ( );
			Debug.Log ( "Enemy not found" );
		}
	}
	void ActivateNoEnemyMenu ()
	{
		GameManager.Instance.LocalPlayer.PlayerHUD.GeneralConfirmationWindow( 5, null );
	}

	/// <summary>
	/// Negative values become 0, so -20 gives 0 and 15 stays 15.
	/// </summary>
	public int ZeroClamp( int value )
	{
		if ( value < 0 )
		{
			return 0;
		} else
		{
			return value;
		}
	}

	// REDUSING ARMORS AFTER BATTLE	
	void ReduceEquipmentStrengthByBattle ()
	{
		// Runs at the start of every FinishBattle. Each non-null armor piece and the weapon of the
		// local player is told to lose strength.
		Debug.Log ( "Redusing strength" );
		Player mePlayer = GameManager.Instance.LocalPlayer;
		if (mePlayer != null)
		{

			foreach (BaseArmor item in mePlayer.Armors)
			{
				if ( item != null )
				{
					item.NotifyLoseStrength ( );
				}
			}
			if ( mePlayer.Weapon != null )
			{
				mePlayer.Weapon.NotifyLoseStrength ( );
			}
		}
	}

	/// <summary>
	/// HitDone counts these: hits by each side, and swings made from more than 7.5 units apart.
	/// </summary>
	int hitsByPlayer, hitsByEnemy, missings;
	/// <summary>
	/// A pawn reports a swing here. If the opponent has an active defence scroll other than ID 350,
	/// which Update handles, that scroll strikes back at the hitter as feedback damage. ID 361 also
	/// slows the hitter for 2.
	/// </summary>
	public void HitDone( CombatPawn _pawn )
	{
		if (attackerPawn == null || defenderPawn == null)
		{
			return;
		}
		float distance = Vector3.Distance( attackerPawn.gameObject.transform.position, defenderPawn.gameObject.transform.position );
		if ( distance > 7.5f )
		{
			missings++;
			return;
		}

		BaseScroll specialScroll = null;
		bool weAttacking = false;

		if (_pawn == attackerPawn)
		{
			hitsByPlayer++;
			PawnMakesHit( true );
			weAttacking = true;
			specialScroll = activeDefenceScroll[ 1 ];
		}else if (_pawn == defenderPawn)
		{
			hitsByEnemy++;
			PawnMakesHit(false);
			weAttacking = false;
			specialScroll = activeDefenceScroll[ 0 ];
		}


		if (specialScroll != null && specialScroll.ObjectID != 350)
		{
			ScrollDamage( weAttacking, specialScroll, true);

			if ( specialScroll.ObjectID == 361 )
			{
				_pawn.SlowDownPawn ( 2f );
			}
		}
	}

	/// <summary>
	/// Works out one melee hit. A dodge roll succeeds when dodge chance ≥ Random.value and cancels
	/// the hit. Then physical damage 40 against resistance 25 rounds to 30, a second dodge roll can
	/// halve it to 15, and a crit multiplies it by 1.5 to 22.5.
	/// </summary>
	private void PawnMakesHit(bool weAttacking)
	{
		PlayerParameters attackerP = weAttacking ? playerParams : enemyParams;
		PlayerParameters defenderP = weAttacking ? enemyParams : playerParams;



		//EVADE
		float dodgeChance = defenderP.totalDodgeChance;
		bool evadeAttack = dodgeChance >= UnityEngine.Random.value;
		if ( evadeAttack )
		{
			//MISS
			return;
		}

		if (attackerP != null && defenderP != null && attacker != null && defender != null)
		{
			float physicalDmg = 0f;
			float physicalBlock = defenderP.physicalResistance;

			float tempDamage = Mathf.Round( attackerP.physicalDamage * ( 1f - physicalBlock / 100f ) ); //divide to 100 and transfer from int to float
			physicalDmg = tempDamage;

			bool halfDmg = defenderP.totalDodgeChance > UnityEngine.Random.value;
			tempDamage = halfDmg ? physicalDmg / 2f : physicalDmg; //DMG still can be halfed

			physicalDmg = tempDamage;
			bool critDmg = attackerP.totalCritChance > UnityEngine.Random.value;
			tempDamage = critDmg ? physicalDmg * 1.5f : physicalDmg;

			// Each element is reduced by its resistance and clamped to 0–500. For example,
			// fireDamage 10 against fireResist 50 adds 5, so the example hit totals 27.5.
			float fireResist = ( 100f - defenderP.fireResist ) / 100f;
			float coldResist = ( 100f - defenderP.coldResist ) / 100f;
			float poisonResist = ( 100f - defenderP.poisonRisist ) / 100f;

			float coldDamage = Mathf.Clamp( attackerP.coldDamage * coldResist, 0, 500 );
			float fireDamage = Mathf.Clamp( attackerP.fireDamage * fireResist, 0, 500 );
			float poisonDamage = Mathf.Clamp( attackerP.poisonDamage * poisonResist, 0, 500 );

			float manaDamage = coldDamage + fireDamage + poisonDamage;

			float dmgResult = tempDamage + manaDamage;



			CombatPawn targetPawn = weAttacking ? defenderPawn : attackerPawn;

			float randomHitAngle = UnityEngine.Random.Range( 0.65f, 0.85f );

			float jumpForce = randomHitAngle + attackerP.resultPower / 50;
			// A critical hit raises the knockback jump by 1 over the random 0.65–0.85 base.
			float overrideEffect = critDmg ? randomHitAngle + 1f : randomHitAngle;

			#region CRIT = INCREASE EFFECT

			targetPawn.MakeJump( overrideEffect );
			int damageType = 0;
			if ( halfDmg )
			{
				damageType = 1;
			}
			// A halved hit is tagged as type 1. When weAttacking is true, the local player hit and
			// defenderHealth falls.
			ReduceHealth( weAttacking, dmgResult, damageType );
			#endregion
		}

	}

	/// <summary>
	/// Health is not clamped and can drop below zero. Update treats zero or less as a loss.
	/// </summary>
	private void ReduceHealth( bool _weAttack, float _dmg, int _dmgType = 0/*1 = miss, 2 = dodge, 10 = fire, 11 = cold, 12 = psn*/)
	{
		if (_weAttack)
		{
			defenderHealth -= _dmg;
		} else
		{
			attackerHealth -= _dmg;
		}

		SetHealBarSlots(attackerHealth, attackerHealthMax, defenderHealth, defenderHealthMax);
	}

	/// <summary>
	/// Shows the damage as negative truncated text, so 22.7 becomes "-22". The damage type sets the
	/// colour, and the number is parented to MainBattleCanvas as its last child so it draws on top.
	/// </summary>
	private void DisplayDamage( float _damage, bool _playerDamaged, int _typeOfDamage = 0 /*1 = miss, 2 = dodge, 10 = fire, 11 = cold, 12 = psn*/)
	{
		int rounded = -1 * (int)_damage;

		GameObject prefab = _playerDamaged ? damageNumbersPrefab : damageNumbersPrefabEnemy;

		GameObject damageUI =  Instantiate( prefab );

		damageUI.GetComponent<Text>().text = string.Empty + rounded;

		switch ( _typeOfDamage )
		{
			case 1:
				//miss
				damageUI.GetComponent<Text>().text = "Miss";
				damageUI.GetComponent<Text>().color = Color.white;
				break;
			case 2:
				//partial damage
				damageUI.GetComponent<Text>().color = Color.grey;
				break;
			case 10://fire damage
				damageUI.GetComponent<Text>().color = Color.yellow;
				break;
			case 11://cold damage
				damageUI.GetComponent<Text>().color = Color.blue;
				break;
			case 12://poison damage 
				damageUI.GetComponent<Text>().color = Color.green;
				break;
			default:
				damageUI.GetComponent<Text>().color = Color.red;
				break;
		}
		damageUI.transform.SetParent(MainBattleCanvas.transform);
		damageUI.transform.SetAsLastSibling();
	}
}
