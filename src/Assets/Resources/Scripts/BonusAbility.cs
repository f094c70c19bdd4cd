/*
 * Runs a three-sector bonus meter that fills as blocks are dug, then lets the player pick an
 * ability and place it as a block. DiggedBlock adds a green share for each dug block, FillBlueLine
 * makes a blue line catch up after a delay, and Update drains green while the player is not
 * digging. Each sector that reaches 100 fires a banner trigger and advances step; after the third,
 * AllBannersAreFilled shows the main button. PressedBonusButton and PressedBonusAbility set
 * placingAbility, so that Update's touch raycast hands a new block to GameManager;
 * PlayerPlacedBonusBlock then starts the effect and StartNewFill resets the meter.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class BonusAbility : MonoBehaviour {
	
	/// <summary>
	/// Percent per second: green drains at a fifteenth of this (about 3.3 per second), and blue
	/// rises at 1.5 times it (75 per second).
	/// </summary>
	private float fillSpeed = 50f;
	/// <summary>
	/// Percentages from 0 to 100 of the current sector, divided by 100 whenever they are written to
	/// Image.fillAmount.
	/// </summary>
	private float sectorShareGreen, sectorShareBlue;
	[SerializeField]
	private GameObject[] strengthMarks;
	
	private bool digging;
	/// <summary>
	/// Index of the current sector in both image arrays, from 0 to 2, so each array needs at least
	/// three images.
	/// </summary>
	private int step;
	[SerializeField]
	UnityEngine.UI.Image[] sectorFillImageGreen;
	[SerializeField]
	UnityEngine.UI.Image[] sectorFillImageBlue;
	
	public GameObject BonusButton;
	/// <summary>
	/// True while a FillBlueLine run is pending or active, so that dug blocks do not start a second
	/// one.
	/// </summary>
	private bool alreadyFilling;
	
	private Animator bonusSliderAnimator;
	
	public bool allMarksIsON = false;
	public bool placingAbility = false; 
	public BaseBlock blockToPlace;
	private Camera playerCamera;
	
	/// <summary>
	/// The triggers set in PressedBonusAbility are bomb for 1, light for 2 and radar for 3; resets
	/// set -1.
	/// </summary>
	public int typeOfAbility;
	[SerializeField]
	private Animator bonusButtonsAnimator;
	[SerializeField]
	private GameObject bonusButtonsSet;
	private bool bonusButtonsActive;
	private bool abilitiesDisplayed = false;
	private bool abilityChoosed = false;
	[SerializeField]
	private Animator mainButtonAnimator;
	public Image mainIconImage;
	public Sprite[] mainIconSprites;
	
	// Use this for initialization
	void Start () {
		StartNewFill();
		bonusSliderAnimator = gameObject.GetComponent<Animator>();
		bonusButtonsAnimator = bonusButtonsSet.GetComponent<Animator>();
		playerCamera = Camera.main;
		GameManager.onMineTeleported += ShowMain;
		GameManager.onMineLeave += HideMain;
	}
	
	void OnDestroy() {
		GameManager.onMineTeleported -= ShowMain;
		GameManager.onMineLeave -= HideMain;
	}
	
	// Update is called once per frame
	void Update () {
	
		// While idle and the meter is not complete, green shrinks and blue is pulled down so it
		// never shows more than green.
		if(!digging && !allMarksIsON && sectorShareGreen > 0) {
			sectorShareGreen -= (fillSpeed/15)*Time.deltaTime;
			sectorFillImageGreen[step].fillAmount = sectorShareGreen/100;
			if(sectorShareBlue > sectorShareGreen) {
				sectorShareBlue = sectorShareGreen;
				sectorFillImageBlue[step].fillAmount = sectorShareGreen/100;
			}
		}
		
		if(placingAbility) {
			for(int i = 0; i<Input.touchCount; i++){
				Touch touch = Input.touches[i];
				// Touches over UI elements are ignored, so pressing the bonus buttons does not
				// also place a block.
				if(!EventSystem.current.IsPointerOverGameObject(Input.touches[i].fingerId)){
					if(touch.phase == TouchPhase.Began){
						Ray ray = Camera.main.ScreenPointToRay(touch.position);
						RaycastHit hit;
						if(Physics.Raycast(ray, out hit) && (hit.transform != null) && hit.transform.tag == "Block") {
							// The new block goes one unit back along z from the block that was
							// hit.
							Vector3 pos = hit.transform.position - Vector3.forward;
							GameManager.Instance.StartBlockPlacing(Instantiate(blockToPlace), pos, hit.transform.gameObject.GetComponent<BlockContainer>());
							placingAbility = false;
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// StopAllCoroutines cancels any pending blue fill each time digging starts or stops; clearing
	/// alreadyFilling on stop lets the next dug block start a fresh delayed fill.
	/// </summary>
	public void DiggingStart(bool _diggingStart){
		if(allMarksIsON) return;
		digging = _diggingStart;
		StopAllCoroutines();
		if(digging){
			sectorFillImageBlue[step].gameObject.SetActive(true);
			sectorFillImageGreen[step].color = Color.green;
		}

		else {
		if(!allMarksIsON) sectorFillImageBlue[step].gameObject.SetActive(false);
		alreadyFilling = false;
		if(!allMarksIsON) sectorFillImageGreen[step].color = Color.red;
		}
}
	
	public void DiggedBlock(BaseBlock _block)
	{
		Debug.Log("Digged block");
		if(allMarksIsON) return;
		float resistance = _block.GetResistance(0);
		float sectorLength = 0;
		// Resistance above 10 adds 14.285714, above 7 adds 10, and otherwise 5. For example, with
		// resistance 8 and no draining, nine blocks reach 90 and the tenth reaches 100, which
		// completes the sector.
		if(resistance > 10) {
			sectorLength = 14.285714f;
		}
		else {
			if(resistance > 7)
				sectorLength = 10f;
			else
				sectorLength = 5f;
		}
		sectorShareGreen += sectorLength;
		if(sectorShareGreen < 100) {
			sectorFillImageGreen[step].fillAmount = sectorShareGreen/100;
			if(!alreadyFilling) { 
				StartCoroutine(FillBlueLine());
				alreadyFilling = true;
			}
		}
		else {
			// The sector is complete: the blue fill stops, both images show full, and the shares
			// restart from 0, discarding any overshoot past 100.
			StopAllCoroutines();
			alreadyFilling = false;
			sectorFillImageGreen[step].fillAmount = 1;
			sectorFillImageBlue[step].fillAmount = 1;
			sectorShareGreen = 0;
			sectorShareBlue = 0;
			switch(step) {
				case 0: {
					bonusSliderAnimator.SetTrigger("banner1");
					break;
				}
				case 1: {
					bonusSliderAnimator.SetTrigger("banner2");
					break;
				}
				case 2: {
					bonusSliderAnimator.SetTrigger("banner3");
					break;
				}
				
			}
			// After the third sector, step stays at 2 and the whole meter completes.
			if(step < 2) step++;
			else AllBannersAreFilled();
		}
	}
	
	IEnumerator FillBlueLine() {
		yield return new WaitForSeconds(2); //delay before blue line starts to fill to the green line
		bool inceasing = true;
		while(inceasing) {
			// Blue rises each frame until it reaches green, then snaps to green so it cannot
			// overshoot.
			if(sectorShareBlue < sectorShareGreen) {
				sectorShareBlue += fillSpeed*Time.deltaTime*1.5f;

				sectorFillImageBlue[step].fillAmount = sectorShareBlue/100;
			}
			else {
				sectorShareBlue = sectorShareGreen;
				alreadyFilling = false;
				inceasing = false;
			}
			yield return null;
		}
	}
	
	void AllBannersAreFilled(){
		allMarksIsON = true;
		// The main button is shown once per fill, because bonusButtonsActive stays true until
		// placement or OnDisable.
		if(!bonusButtonsActive) {
			UpdateAbilityStrengthDisplay();
			mainButtonAnimator.SetTrigger("showMain");
			bonusButtonsActive = true;
		}
		abilitiesDisplayed = false;
	}
	
	public void PressedBonusButton() {
		Debug.Log("Pressed Bonus button");
		if(GameManager.Instance.State != GameState.Mine) return;
		if (!GameManager.Instance.LocalPlayer.CanBreak) return;
		// The first press opens the ability buttons and preselects ability 1. A second press
		// cancels the choice and sets digging to true, which stops the green drain until
		// DiggingStart changes it.
		if(!abilitiesDisplayed)
		{
			abilitiesDisplayed = true;
			mainButtonAnimator.SetTrigger("showBonus");
			PressedBonusAbility(1);
		}
		else {
			typeOfAbility = -1;
			digging = true;
			abilitiesDisplayed = false;
			abilityChoosed = false;
			placingAbility = false;
			bonusButtonsAnimator.SetTrigger("unmark");
			mainButtonAnimator.SetTrigger("hideBonus");
		}
	}
	
	private void ShowBonusButtons(bool _show)
	{
		foreach(Transform _child in bonusButtonsSet.transform){
			_child.gameObject.SetActive(_show);
		}
		bonusButtonsActive = _show;
	}
	
	public void PressedBonusAbility(int _abilityType=0)
	{
		Debug.Log("Pressed ability button ="+_abilityType);
		Debug.Log("Previous ability type ="+typeOfAbility);
		// Pressing the ability that is already chosen does nothing.
		if(typeOfAbility == _abilityType) return;
		if (!GameManager.Instance.LocalPlayer.CanBreak) return;
		
		typeOfAbility = _abilityType;
		placingAbility = true; 
		if(!abilityChoosed) {
			abilityChoosed = true;
			switch(_abilityType)
			{
				case 1:{
					bonusButtonsAnimator.SetTrigger("bomb");
					break;
				}
				case 2:{
					bonusButtonsAnimator.SetTrigger("light");
					break;
				}
				case 3:{
					bonusButtonsAnimator.SetTrigger("radar");
					break;
				}
			}
		}
		else {//if one than one button pressed at the same time
			// The previous mark is cleared, and the recursive call then sees abilityChoosed false
			// and takes the first branch. For any type other than 0, it recurses only once.
			bonusButtonsAnimator.SetTrigger("unmark");
			typeOfAbility = 0;
			abilityChoosed = false;
			PressedBonusAbility(_abilityType);
		}
	}
	
	public void PlayerPlacedBonusBlock(BlockContainer _blockContainer, Vector3 _direction) {
		// The container must carry a BonusAbilityEffect. After the effect starts, selection and
		// buttons are reset and a new meter begins.
		_blockContainer.transform.GetComponent<BonusAbilityEffect>().AbilityInit(typeOfAbility, _direction);
		abilityChoosed = false;
		typeOfAbility = -1;
		abilitiesDisplayed = false;
		placingAbility = false;
		bonusButtonsAnimator.SetTrigger("unmark");
		mainButtonAnimator.SetTrigger("hideBonus");
		mainButtonAnimator.SetTrigger("hideMain");
		bonusButtonsActive = false;
		StartNewFill();
	}
	
	public void HideMain() {
		abilityChoosed = false;
		typeOfAbility = -1;
		placingAbility = false;
		// bonusButtonsActive is kept, so ShowMain can show the button again when the player
		// teleports back to the mine.
		if(abilitiesDisplayed) {
			bonusButtonsAnimator.SetTrigger("unmark");
			mainButtonAnimator.SetTrigger("hideBonus");
		}
		if(bonusButtonsActive) {
			mainButtonAnimator.SetTrigger("hideMain");
		}
		abilitiesDisplayed = false;
	}
	
	public void ShowMain() {
		if(bonusButtonsActive) 	mainButtonAnimator.SetTrigger("showMain");
	}
	
	private void StartNewFill() {
		ClearBannersView ();	
		foreach(GameObject strenghtMark in strengthMarks) {
			strenghtMark.SetActive(false);
			}
		alreadyFilling = false;
		placingAbility = false;
		allMarksIsON = false;
	}
	
	public void UpdateAbilityStrengthDisplay() {
		int strengthLevel = GameManager.Instance.bonusAbilityStrengthLevel;
		// Strength levels past the end of the sprite array leave the icon unchanged.
		if(strengthLevel < mainIconSprites.Length) {
		mainIconImage.sprite = mainIconSprites[strengthLevel];
		}
	}
	
	private void ClearBannersView() {
		foreach(Image _image in sectorFillImageGreen){
			_image.fillAmount = 0;
			_image.color = Color.green;
			_image.gameObject.SetActive(true);
		}
		foreach(Image _image in sectorFillImageBlue){
			_image.fillAmount = 0;
			_image.color = Color.blue;
			_image.gameObject.SetActive(true);
		}
		step = 0;
	}
	
	private void OnDisable() {
		bonusButtonsActive = false;
		bonusButtonsAnimator.SetTrigger("unmark");
		mainButtonAnimator.SetTrigger("hideBonus");
		mainButtonAnimator.SetTrigger("hideMain");
	}
	
	private void OnEnable() {
		// A meter that was full before disabling shows its button again, but only in the Mine
		// state.
		if(allMarksIsON && GameManager.Instance.State == GameState.Mine) AllBannersAreFilled();
	}
}
