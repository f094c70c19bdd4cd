/*
 * Fills the conductor panel with the player's artifact count, level and gold balance, and colors
 * each green or red against its minimum. The first press caches a Text and an Image from the
 * children named "Text" and "Frame" under each of the three panels. The minimum level and price
 * come from GameManager. The portal can open only after CheckWarpCondition has found all three
 * met. Opening asks the conductor's PortalActivator to activate, and only on success deducts the
 * price and artifacts and sets MarketManager's flag. A separate button regenerates the mine after
 * a delay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ConductorMenu : MonoBehaviour {

	// панель и нужная информация
	private GameObject thisObject;

	[SerializeField]
	private GameObject Artifact;
	private Text ArtifactCountText;
	private Image ArtifactFrame;

	[SerializeField]
	private GameObject Level;
	private Text playerLevelText;
	private Image LevelFrame;

	[SerializeField]
	private GameObject Balance;
	private Text BalanceText;
	private Image BalanceFrame;

	// player with needed info
	private Player localPlayer;

	/// <summary>
	/// Compared with &gt;=, so exactly three artifacts already passes.
	/// </summary>
	private int minimumArifactsCountToWarp = 3;
	/// <summary>
	/// Written only by CheckWarpCondition and read by PressedOpenPortal, so the portal opens only
	/// if the last refresh found every condition met.
	/// </summary>
	private bool portalCreatingAvailable;

	[SerializeField]
	private Image WarpButtonImange;

	// портал, который активируется после условий
	[SerializeField]
	private GameObject Portal;

    [SerializeField]
    private Text paperText; // текст резюме

    [SerializeField]
    private Text minLvlText; // минимальный левл
    [SerializeField]
    private Text minPriseText; // минимальная цена

    // Use this for initialization
    private void Start () {
		thisObject = this.gameObject;
	}
	
	// Update is called once per frame
	private void Update (){
		
	}

    /// <summary>
    /// Makes the child lookups below run once; later presses reuse the cached Text and Image
    /// references.
    /// </summary>
    private bool firstStart = true;
	// when patient press to see a conductor character
	public void ConductorPressed()
	{
        if (firstStart)
        {
            // artifact count
            if (Artifact != null)
            {
                // FindChild searches only direct children by name, so each panel needs children
                // named exactly "Text" and "Frame".
                GameObject artifactText = Artifact.transform.FindChild("Text").gameObject;
                ArtifactCountText = artifactText.GetComponent<Text>();

                Transform artifactFrame = Artifact.transform.FindChild("Frame");
                ArtifactFrame = artifactFrame.GetComponent<Image>();
            }

            // level
            if (Level != null)
            {
                Transform levelText = Level.transform.FindChild("Text");
                playerLevelText = levelText.GetComponent<Text>();

                Transform frameLevel = Level.transform.FindChild("Frame");
                LevelFrame = frameLevel.GetComponent<Image>();
            }

            // balance
            if (Balance != null)
            {
                Transform balance = Balance.transform.FindChild("Text");
                BalanceText = balance.GetComponent<Text>();

                Transform balanceFrame = Balance.transform.FindChild("Frame");
                BalanceFrame = balanceFrame.GetComponent<Image>();
            }
            firstStart = false;
        }

		UpdateConductorData();
	}

	// вывод информации
	private void UpdateConductorData (){

		// Player 0 is fetched once and kept. If no player exists, nothing is written and
		// portalCreatingAvailable keeps its previous value.
		if (localPlayer == null) {
			localPlayer = GameManager.Instance.GetPlayer (0);	
		}
		if (localPlayer != null) { 

			// information
			int playerArtifactCount = localPlayer.CountOfArtifacts;
			ArtifactCountText.text = string.Empty + playerArtifactCount + "/3";

			int playerLevel = localPlayer.Level;
			playerLevelText.text = string.Empty + playerLevel;

			int playerBalance = localPlayer.Stats.GoldBalance;
			BalanceText.text = string.Empty + playerBalance;

			CheckWarpCondition (playerArtifactCount, playerLevel, playerBalance);
		} 

    }

	/// <summary>
	/// numberOfFills counts how many of the three checks pass. For example, 3 artifacts, a level
	/// below the minimum and enough gold give 2, so the warp button turns red and the portal stays
	/// unavailable.
	/// </summary>
	private void CheckWarpCondition(int artifactCount, int level, int balance)
	{
		// visualize UI status of the possibility to oprn a portal
		int numberOfFills = 0;

		if (artifactCount >= minimumArifactsCountToWarp)
		{
            ArtifactFrame.color = Color.green;
			ArtifactCountText.color = Color.green;
			numberOfFills++;
		}
		else
		{
			ArtifactFrame.color = Color.red;
			ArtifactCountText.color = Color.red;
		}

		if (level >= GameManager.Instance.TeleportMinimumLevel)
		{
			this.LevelFrame.color = Color.green;
			this.playerLevelText.color = Color.green;

            // The minimum level text is written in both branches, so it always shows the current
            // requirement.
            minLvlText.text = GameManager.Instance.TeleportMinimumLevel.ToString();
            numberOfFills++;
		}
		else
		{
			this.LevelFrame.color = Color.red;
			this.playerLevelText.color = Color.red;
            minLvlText.text = GameManager.Instance.TeleportMinimumLevel.ToString();
        }

		if (balance >= GameManager.Instance.TeleportPrice)
		{
			this.BalanceFrame.color = Color.green;
			this.BalanceText.color = Color.green;

            minPriseText.text = GameManager.Instance.TeleportPrice.ToString();
			numberOfFills++;
		}
		else
		{
			this.BalanceFrame.color = Color.red;
			this.BalanceText.color = Color.red;
            minPriseText.text = GameManager.Instance.TeleportPrice.ToString();
        }

		// if all needed conditions reached - we can create a portal
		if (numberOfFills == 3 && WarpButtonImange != null)
		{
			WarpButtonImange.color = Color.green;
			portalCreatingAvailable = true;
		}
		else
		{
			if (WarpButtonImange != null)
			{
				WarpButtonImange.color = Color.red;
			}
			// This branch is also reached when all three checks pass but WarpButtonImange is null,
			// which leaves the portal unavailable.
			portalCreatingAvailable = false;
		}

        // Puts the current minimum level and teleport price into the summary text on every
        // refresh.
        paperText.text = string.Format("Для перехода в следующий мир, нужно найти три артефакта, иметь уровень {0} и заплатить мне {1} монет.",
            GameManager.Instance.TeleportMinimumLevel, GameManager.Instance.TeleportPrice);

    }

	public void PressedOpenPortal()
	{
		if (portalCreatingAvailable)
		{
			// deactivate all windows
			GameManager.Instance.LocalPlayer.PlayerHUD.DeactivateAllWindows ();

			// The conductor is looked up by tag on each press. If none is found, the windows have
			// already closed and nothing else happens.
			GameObject conductor = GameObject.FindGameObjectWithTag ("MarketConductor");

			if (conductor != null) {

				// Get a PortalActivator component and activation script
				if (conductor.GetComponent<PortalActivator> ().ActivatePortal ()) {

					// подтираем нужный к оплате товар
					ReduceSourceItems ();

					// making sure that the portal to the next mine is activated
					MarketManager.Instance.PortalIsActivated = true;

				} else {
					Debug.Log ("Mistake");
				}
			}
		}
	}

	// подтирает необходимые ресурсы для открытия портала, после успешного продвижения в следующий мир
	private void ReduceSourceItems()
	{
		// при нажатии кнопки переноса, вычитаем нужные артефакты

		int coins = GameManager.Instance.TeleportPrice;

		// This local variable hides the field and takes GameManager's LocalPlayer rather than
		// player 0.
		Player localPlayer = GameManager.Instance.LocalPlayer;

		if (localPlayer != null) {

			// Negating the price makes the balance change subtract it.
			localPlayer.ChangePlayerBalance (-1 * coins, 0);

			// remove ARTIFACTS								
			localPlayer.RemoveArtifactsDueTeleport();
		}
	}

	public void PressedRegenerateMine()
	{
		// Regeneration starts only with a gold balance of at least 100000.
		if (GameManager.Instance.LocalPlayer.Stats.GoldBalance >= 100000)
		{
			StartCoroutine(Load());
		}
    }

	public void GoToMine(){ GameManager.Instance.GoToMine();}

	IEnumerator Load()
	{
        // The flag is cleared before the mine loads. The two-second wait below runs between
        // GoToMine and the regeneration request.
        GameManager.Instance.generationIsFinished = false;   // запрос на заполнение шахты
		GoToMine();
		
		yield return new WaitForSeconds(2);
        Debug.Log("Mine regen request");
		GameManager.Instance.RegenerateMine();
	}
}
