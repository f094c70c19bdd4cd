/*
 * Manages the shared header of the game's windows: a title bar with a big button and two tabs.
 * PressedWindow maps a window index to a title, two tab labels and the panel IDs those tabs open,
 * then shows or hides the bar and tabs. The tab and big-button handlers later pass the stored IDs
 * to the player's CanvasController, taken from the HUD on first use. Start must run before
 * PressedWindow because it looks up the tab label texts.
 */
using UnityEngine;

public partial class TabsController : MonoBehaviour
{
	[SerializeField] private GameObject bigButtonPanel;
	private CanvasController canvasControllerScript;
	[SerializeField] private UnityEngine.UI.Text tabText;
	[SerializeField] private GameObject leftTab;
	private UnityEngine.UI.Text leftTabText;
	/// <summary>
	/// Panel ID opened by the left tab. PressedWindow sets it, PressedBigButton sets -1 and unknown
	/// indices set -10.
	/// </summary>
	int leftTabID;
	[SerializeField] private GameObject rightTab;
	private UnityEngine.UI.Text rightTabText;
	int rightTabID;

	bool displayPanel;
	bool displayTabs;

	/// <summary>
	/// Caches the HUD on first access, so the local player must exist by then.
	/// </summary>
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
		// Each tab's label is the Text on its child named Name.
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
		string panelTitle = string.Empty;
		string leftTabTitle = string.Empty;
		string rightTabTitle = string.Empty;

		displayPanel = true;
		displayTabs = true;

		// Paired indices (0/1, 2/3, 4/5, 6/7, 10/11, 15/16) share one layout, so either index of a
		// pair sets the same labels and IDs. Example: index 3 shows the trader title and wires the
		// tabs to panels 2 and 3.
		switch(_windowIndex)
		{
		// -1, the default argument, hides the bar and tabs and resets the tab colours.
		case -1:
			leftTab.GetComponent<UnityEngine.UI.Image>().color = Color.white;
			rightTab.GetComponent<UnityEngine.UI.Image>().color = Color.grey;
			displayPanel = false;
			displayTabs = false;
			break;
		//Character Stat Table
		case 0:
			panelTitle = "Персонаж";
			leftTabTitle = "Крафт";
			rightTabTitle = "Персонаж";
			leftTabID = 0;
			rightTabID = 1;

			break;
		//Crafting Table
		case 1:
			panelTitle = "Персонаж";
			leftTabTitle = "Крафт";
			rightTabTitle = "Персонаж";
			leftTabID = 0;
			rightTabID = 1;


			break;
		//Tradesman
		case 2:
			panelTitle = "Продавец";
			leftTabTitle = "Магазин";
			rightTabTitle = "Черный рынок";
			leftTabID = 2;
			rightTabID = 3;

			break;
		//Shop
		case 3:
			panelTitle = "Продавец";
			leftTabTitle = "Магазин";
			rightTabTitle = "Черный рынок";
			leftTabID = 2;
			rightTabID = 3;

			break;
		//Guild
		case 4:
			panelTitle = "Братство";
			leftTabTitle = "Гильдия";
			rightTabTitle = "Склад";
			leftTabID = 4;
			rightTabID = 5;

			break;
		//Guild 2
		case 5:
			panelTitle = "Братство";
			leftTabTitle = "Гильдия";
			rightTabTitle = "Склад";
			leftTabID = 4;
			rightTabID = 5;

			break;
		//SharpenShop Spells
		case 6:
			panelTitle = "Кузнец";
			leftTabTitle = "Заточить";
			rightTabTitle = "Заклинания";
			// Here the left tab opens panel 7 and the right tab opens panel 6, the reverse of the
			// index order.
			leftTabID = 7;
			rightTabID = 6;

			break;

			//SharpenShop
		case 7:
			leftTabTitle = "Заточить";
			rightTabTitle = "Заклинания";
			panelTitle = "Кузнец";
			leftTabID = 7;
			rightTabID = 6;


			break;
		//Chest
		case 9:
			leftTabTitle = "Волшебный сундук";
			rightTabTitle = "Тайник";
			panelTitle = "Хранилище";
			// Both IDs are 9, and the right tab is hidden at the end of the method, leaving a
			// single tab.
			leftTabID = 9;
			rightTabID = 9;

			break;
			
		//Teleport
		case 10:
			leftTabTitle = "Телепорт";
			rightTabTitle = "Обновить";
			panelTitle = "Проводник";
			leftTabID = 10;
			rightTabID = 11;
			break;
		case 11:
			leftTabTitle = "Телепорт";
			rightTabTitle = "Обновить";
			panelTitle = "Проводник";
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
			leftTabTitle = "Управление";
			rightTabTitle = "Авторы";
			panelTitle = "Настройки";
			leftTabID = 15;
			rightTabID = 16;

			break;
		case 16:
			leftTabTitle = "Управление";
			rightTabTitle = "Авторы";
			panelTitle = "Настройки";
			leftTabID = 15;
			rightTabID = 16;
			break;
		//RewardWindow
		case 17:
			// Index 17 keeps the bar but hides the tabs, and its title stays empty because
			// panelTitle is never set.
			displayTabs = false;
			break;
	

		// Unknown indices, including 8 and 13, show the bar and tabs with empty texts and give
		// both tabs ID -10.
		default:
			Debug.Log ("Pressed window with index =" + _windowIndex);
			leftTabID = -10;
			rightTabID = -10;
			break;
		}

		if (displayPanel) 
		{
			this.tabText.text = panelTitle;
		}

		bigButtonPanel.SetActive (displayPanel);

		if (displayTabs) 
		{
			this.leftTabText.text = leftTabTitle;
			this.rightTabText.text = rightTabTitle;
		}
		this.leftTab.SetActive (displayTabs);
		this.rightTab.SetActive (displayTabs);

		// Comes after the tab activation above so that the chest keeps only its left tab.
		if (_windowIndex == 9) {
			rightTab.SetActive (false);
		}


	}


	public void PressedBigButton()
	{
		// Drops the closed window's IDs and clears the labels before all windows are deactivated.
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
		// Panels 3 and 6 need a connection. Offline, confirmation window 4 is shown and the tab
		// colours stay as they are. Example: in the trader layout the right tab (3) is refused
		// offline, while in the settings layout (16) it opens.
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
