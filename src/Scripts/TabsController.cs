using UnityEngine;

public partial class TabsController : MonoBehaviour
{
	[SerializeField] private GameObject bigButtonPanel;
	private CanvasController canvasControllerScript;
	[SerializeField] private UnityEngine.UI.Text tabText;
	[SerializeField] private GameObject leftTab;
	private UnityEngine.UI.Text leftTabText;
	int leftTabID;
	[SerializeField] private GameObject rightTab;
	private UnityEngine.UI.Text rightTabText;
	int rightTabID;

	bool displayPanel;
	bool displayTabs;

	CanvasController CanvasControllerScript
	{
		get
		{
			if (this.canvasControllerScript == null)
			{
				this.canvasControllerScript = GameManager.Instance.LocalPlayer.PlayerHUD;
			}


			return this.canvasControllerScript;
		}

	}


	// Use this for initialization
	void Start ()
	{
		leftTab.GetComponent<UnityEngine.UI.Image>().color = Color.white;
		rightTab.GetComponent<UnityEngine.UI.Image>().color = Color.grey;
		bigButtonPanel.SetActive (false);
		leftTab.SetActive (false);
		rightTab.SetActive (false);
		leftTabText = leftTab.gameObject.transform.Find ("Name").GetComponent<UnityEngine.UI.Text>();
		rightTabText = rightTab.gameObject.transform.Find ("Name").GetComponent<UnityEngine.UI.Text>();
		if (leftTabText == null || rightTabText == null)
		{
			Debug.Log ("Mistake");
		}

	}

	// Update is called once per frame
	void Update ()
	{
		
	}

	public void PressedWindow(int _windowIndex = -1)
	{
		string tabText1 = string.Empty;
		string tabText2 = string.Empty;
		string tabText3 = string.Empty;

		displayPanel = true;
		displayTabs = true;

		switch(_windowIndex)
		{
		case -1:
			leftTab.GetComponent<UnityEngine.UI.Image>().color = Color.white;
			rightTab.GetComponent<UnityEngine.UI.Image>().color = Color.grey;
			displayPanel = false;
			displayTabs = false;
			break;
		//Character Stat Table
		case 0:
			tabText1 = "Персонаж";
			tabText2 = "Крафт";
			tabText3 = "Персонаж";
			leftTabID = 0;
			rightTabID = 1;

			break;
		//Crafting Table
		case 1:
			tabText1 = "Персонаж";
			tabText2 = "Крафт";
			tabText3 = "Персонаж";
			leftTabID = 0;
			rightTabID = 1;


			break;
		//Tradesman
		case 2:
			tabText1 = "Продавец";
			tabText2 = "Магазин";
			tabText3 = "Черный рынок";
			leftTabID = 2;
			rightTabID = 3;

			break;
		//Shop
		case 3:
			tabText1 = "Продавец";
			tabText2 = "Магазин";
			tabText3 = "Черный рынок";
			leftTabID = 2;
			rightTabID = 3;

			break;
		//Guild
		case 4:
			tabText1 = "Братство";
			tabText2 = "Гильдия";
			tabText3 = "Склад";
			leftTabID = 4;
			rightTabID = 5;

			break;
		//Guild 2
		case 5:
			tabText1 = "Братство";
			tabText2 = "Гильдия";
			tabText3 = "Склад";
			leftTabID = 4;
			rightTabID = 5;

			break;
		//SharpenShop Spells
		case 6:
			tabText1 = "Кузнец";
			tabText2 = "Заточить";
			tabText3 = "Заклинания";
			leftTabID = 7;
			rightTabID = 6;

			break;

			//SharpenShop
		case 7:
			tabText2 = "Заточить";
			tabText3 = "Заклинания";
			tabText1 = "Кузнец";
			leftTabID = 7;
			rightTabID = 6;


			break;
		//Chest
		case 9:
			tabText2 = "Волшебный сундук";
			tabText3 = "Тайник";
			tabText1 = "Хранилище";
			leftTabID = 9;
			rightTabID = 9;

			break;
			
		//Teleport
		case 10:
			tabText2 = "Телепорт";
			tabText3 = "Обновить";
			tabText1 = "Проводник";
			leftTabID = 10;
			rightTabID = 11;
			break;
		case 11:
			tabText2 = "Телепорт";
			tabText3 = "Обновить";
			tabText1 = "Проводник";
			leftTabID = 10;
			rightTabID = 11;
			break;
			//Confirmation,
		case 12:
			displayPanel = false;
			displayTabs = false;
			break;
			//Exchange
		case 14:
			displayPanel = false;
			displayTabs = false;
			break;
			//Setting, Control, Author
		case 15:
			tabText2 = "Управление";
			tabText3 = "Авторы";
			tabText1 = "Настройки";
			leftTabID = 15;
			rightTabID = 16;

			break;
		case 16:
			tabText2 = "Управление";
			tabText3 = "Авторы";
			tabText1 = "Настройки";
			leftTabID = 15;
			rightTabID = 16;
			break;
		//RewardWindow
		case 17:
			displayTabs = false;
			break;
	

		default:
			Debug.Log ("Pressed window with index =" + _windowIndex);
			leftTabID = -10;
			rightTabID = -10;
			break;
		}

		if (displayPanel) 
		{
			this.tabText.text = tabText1;
		}

		bigButtonPanel.SetActive (displayPanel);

		if (displayTabs) 
		{
			this.leftTabText.text = tabText2;
			this.rightTabText.text = tabText3;
		}
		this.leftTab.SetActive (displayTabs);
		this.rightTab.SetActive (displayTabs);

		if (_windowIndex == 9) {
			rightTab.SetActive (false);
		}


	}


	public void PressedBigButton()
	{
		leftTabID = -1;
		rightTabID = -1;

		leftTabText.text = string.Empty;
		rightTabText.text = string.Empty;

		leftTab.GetComponent<UnityEngine.UI.Image>().color = Color.white;
		rightTab.GetComponent<UnityEngine.UI.Image>().color = Color.grey;


		bigButtonPanel.SetActive (false);
		if (CanvasControllerScript != null)
		{
			CanvasControllerScript.DeactivateAllWindows ();
		}
		else 
		{
			Debug.Log ("Mistake");
		}
	}

	public void PressedLeftTab()
	{
		CanvasControllerScript.DisplayPanels (leftTabID);

		leftTab.GetComponent<UnityEngine.UI.Image>().color = Color.white;
		rightTab.GetComponent<UnityEngine.UI.Image>().color = Color.grey;

	}

	public void PressedRightTab()
	{
		if (NetworkManager.IsConected || (rightTabID != 3 && rightTabID != 6))
		{
			CanvasControllerScript.DisplayPanels (rightTabID);

			leftTab.GetComponent<UnityEngine.UI.Image>().color = Color.grey;
			rightTab.GetComponent<UnityEngine.UI.Image>().color = Color.white;
		} 
		else
		{
			Debug.Log ("Needed no internet noifiation");
			CanvasControllerScript.GeneralConfirmationWindow (4);

		}
	}
}
