using UnityEngine;
using UnityEngine.UI;

public class CharacterStatsUpdater : MonoBehaviour 
{
	// === VARIABLES ===
	// === player STATS ===

    private Player player;   // игрок

    private int availableSkillPoints; // количество нераспределенных сил

    // Текстур в которые выводим инфу по еденицам характеристик
    [SerializeField]
    private Text availablePointsText;
    [SerializeField]
    private Text[] skillPointsText;

    // сами кнопки 
    public GameObject[] increaseButtons;
	public GameObject[] decreaseButtons;

	public GameObject AcceptChangesButton;
    public GameObject ResetSkillButton;

    public BaseObject skillResetProduct;

	//=========================================
	// exact class 
	private int[] playerOriginalStats = new int[3];  // reference original stats
	/// <summary>
	/// Points placed in this session for each stat. They are not applied to the player until
	/// accepted, and StartPanel clears them.
	/// </summary>
	private int[] playerModificator = new int[3];    // modificator
	// ==========================================
	// =======METHODS=======
	private void Start()
	{
	}

	public void IncreaseStat(int statID)
	{
	}



	// === CHANGE STATS ===
	// обновляем все что можно обновить при открытии окна
	private void OnEnable()
	{		
		Debug.Log ("Update skills");
		// Runs every time the window opens, so stats are read again and any changes not accepted
		// on an earlier opening are dropped.
		StartPanel();
	}

	// started initiating a panel
	private void StartPanel()
	{

		if (player == null)
		{

			player = GameManager.Instance.LocalPlayer;
		}
		playerOriginalStats[0] = player.Stats.Power;
		playerOriginalStats[1] = player.Stats.Intelligence;
		playerOriginalStats[2] = player.Stats.Dexterity; 
        
		availableSkillPoints = player.UnusedStatPoints;

		// Clearing of the modificators data
		for (int i = 0; i < playerModificator.Length; i++)
		{
			playerModificator[i] = 0;
		}

		// Refresh a display with new values
		RefreshPanelDisplay();
	}

	// pressed Get Point and get a point functions 
	public void PressedIncreaseButton(int buttonID = -1) 
	{
		// IDs outside 0..2, including the default -1, are ignored.
		if (buttonID > -1 && buttonID < 3)
		{
            if (availableSkillPoints > 0)
		    {
			    playerModificator[buttonID]++;
			    availableSkillPoints--;
				RefreshPanelDisplay();
		    }
		}      
	}

    // pressed Decrease Point function
	public void PressedDecreaseButton(int buttonID = -1)
	{
		if (buttonID > -1 && buttonID < 3)
		{
			playerModificator[buttonID]--;
			availableSkillPoints++;
			RefreshPanelDisplay();
		}
	}

	private void RefreshPanelDisplay()
	{ 
		// лимитированное достижение
		availablePointsText.text = string.Empty + availableSkillPoints;
        // Increase buttons are hidden once no points remain, so the UI cannot take the pool below
        // zero.
        if (availableSkillPoints < 1)
        {
            foreach (GameObject go in increaseButtons)
            {
                go.SetActive(false);
            }
        }
        else
        {
            foreach (GameObject go in increaseButtons)
            {
                go.SetActive(true);
            }
        }

		// снимаем лишние очки
		bool decreasableExist = false;   // первоначальное значение false
		// A decrease button shows only for a stat raised in this session, so the UI never lowers a
		// stat below its original value.
		for (int i = 0;i < 3; i++)
		{
			if (playerModificator[i] > 0)
			{
				decreaseButtons[i].SetActive(true);
				decreasableExist = true;
			}
			else
			{
				decreaseButtons[i].SetActive(false);
			}
		}

		// Reset is offered only when nothing is pending: no unused points and no placed points.
		if (availableSkillPoints > 0 || decreasableExist == true)
		{

			AcceptChangesButton.SetActive (true);
            ResetSkillButton.SetActive(false);

			// Green when placed points are waiting to be accepted. Grey when only unused points
			// remain.
			if (decreasableExist == true)
			{
				AcceptChangesButton.GetComponent<Image> ().color = Color.green;
			}
			else
			{
				AcceptChangesButton.GetComponent<Image> ().color = Color.grey;
			}
		}
		else
		{

			AcceptChangesButton.SetActive (false);
            ResetSkillButton.SetActive(true);
		}

		for (int i = 0; i < 3; i++)
		{
			DisplayParam (skillPointsText[i], playerOriginalStats[i], playerModificator[i]);
		}
	}
	
	// нужно поместить текст в нужную клетку, и окрасить ее в зеленый цвет 
	// если есть модификация параметра
	private void DisplayParam (Text _textToDisplay, int _initialParam, int _modificator)
	{
		// Example: an original 10 with a modificator of 2 shows "12" in green.
		int calculatedInfo = _initialParam + _modificator;

        _textToDisplay.text = string.Empty + calculatedInfo;
        
        if (_modificator > 0)
        {
            _textToDisplay.color = Color.green;
        }
        else
        {
            _textToDisplay.color = Color.black;
        }
	}

	public void PressedAcceptButton()
	{

		// The leftover pool is stored first and then the modificators are applied. StartPanel then
		// reads the new stats and zeroes the modificators, so the same points are not applied
		// twice.
		player.AssignUnussedPoints (availableSkillPoints);
		player.Stats.ReceiveStatsUpdater (playerModificator);
		// A CharacterPanel must sit on the same GameObject.
		gameObject.GetComponent<CharacterPanel> ().UpdateCharacterPanel ();
		StartPanel ();
	}

    public void PressedResetSkillsButton()
    {
        GameManager.Instance.LocalPlayer.PlayerHUD.PressedBuyItem(skillResetProduct, this);
    }

	// activated when player confirms the purchase
    public void ResetSkills()
    {
        // ResetPlayerStats returns the points that were spent, and they join the pool. The pool is
        // normally zero here, because the reset button only shows when nothing is pending.
        int skillsBeforeReset = GameManager.Instance.LocalPlayer.Stats.ResetPlayerStats();
        player.AssignUnussedPoints(availableSkillPoints + skillsBeforeReset);
        StartPanel();
    }
}
