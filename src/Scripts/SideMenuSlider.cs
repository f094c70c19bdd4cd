/*
 * Controls the animated side menu and its buttons that switch between mine, market and battle.
 * SliderButton toggles the menu at most once per 0.5 seconds, picks a full or half show animation
 * from the game state and starts a 5-second auto-hide coroutine. Update also hides the open menu
 * when a touch outside the UI holds or moves more than 5 seconds after opening. sliderHidden
 * guards the hide trigger so it fires once per opening. Leaving the market plays the banner exit
 * and switches scenes after 0.4 seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class SideMenuSlider : MonoBehaviour
{
	Animator anim;
	bool sliderHidden = true;
	float timeDelayToHideSlider = 10.0f;
	float sliderAppearTime;

	[SerializeField]

	private GameObject MineMarketButton;
	private UnityEngine.UI.Image buttonImage;
	public Sprite marketSprite;
	public Sprite mineSprite;

	float nextSliderOnTime;

	public GameObject sliderArrowIcon;

	[SerializeField] MarketBannerScript marketBannerScript;

	bool marketWasOncePressed;

	[SerializeField]
	private BattlePre battlePre;


	// Use this for initialization
	void Start ()
	{
		anim = this.gameObject.GetComponent<Animator> ();
		sliderHidden = true;
		buttonImage = MineMarketButton.GetComponent<UnityEngine.UI.Image> ();
		buttonImage.sprite = marketSprite;
	}

	// Update is called once per frame
	void Update ()
	{
		if (!sliderHidden)
		{
			for (int i = 0; i < Input.touchCount; i++)
			{
				Touch t = Input.touches[i];
				// Only touches that are not over UI count, so presses on the menu itself do not
				// close it.
				if ( !UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject(Input.touches[i].fingerId) )
				{
					if (t.phase == TouchPhase.Stationary || t.phase == TouchPhase.Moved)
					{
						if (sliderAppearTime + 5.0f < Time.time )
						{
							HideSlider();
						}
					}
				}
			}
		}
	}


	public void HideSlider()
	{
		// Cancels the auto-hide coroutine, which can be stopped by name because SliderButton
		// started it by name.
		StopCoroutine("HideSliderByTime");
		if (!sliderHidden)
		{
			sliderHidden = true;

			anim.SetTrigger ("hide");
		}
	}


	public void SliderButton()
	{
		if (Time.time > nextSliderOnTime)
		{
			StopCoroutine ("HideSliderByTime");
			if (!sliderHidden)
			{
				HideSlider ();
			} 
			else 
			{
				if (GameManager.Instance.State == GameState.Mine)
				{
					// The button shows the place the player is not in. In any other state no
					// animation plays, yet the menu is still marked open and the timer starts.
					buttonImage.sprite = marketSprite;
					anim.SetTrigger ("show");
				} else if (GameManager.Instance.State == GameState.Market)
				{
					buttonImage.sprite = mineSprite;
					anim.SetTrigger ("showHalf");
				}

				
				sliderAppearTime = Time.time;

				sliderHidden = false;

				StartCoroutine ("HideSliderByTime");
			}

			// Example: after a press at 3.0 s, further presses are ignored until after 3.5 s.
			nextSliderOnTime = Time.time + 0.5f;
		}
	}


	IEnumerator HideSliderByTime()
	{
		yield return new WaitForSeconds(5.0f);

		HideSlider ();

	}



	public void PressedMarketMineButton()
	{
		if (GameManager.Instance.State == GameState.Mine)
		{
			GoToMarket ();
		} else if (GameManager.Instance.State == GameState.Market)
		{
			GoToMine ();
		}
	}

		

	void GoToMarket()
	{
		if (!marketWasOncePressed)
		{
			marketWasOncePressed = true;
			// Runs only on the first trip to the market.
			GameManager.Instance.tutorialStep [2] = 1;	//2 этап - нажать в макрет и подойти к станку
		}



		GameManager.Instance.TryToSaveGame();

		GameManager.Instance.GoToMarket ();

		HideSlider();


	}


	void GoToMine()
	{
		

		if (marketBannerScript != null) 
		{
			marketBannerScript.LeavingMarketScene ();
			Camera.main.GetComponent<CameraController> ().State = GameState.Mine;
		}
		else {
			Debug.Log ("No banner script");
		}

		// The game is saved at once, while the scene switch waits 0.4 seconds inside WaitAndGo.
		StartCoroutine (WaitAndGo());
		GameManager.Instance.TryToSaveGame();

		// при выходе из меню - выйти с небольшой задержкой


	}

	IEnumerator WaitAndGo()
	{
		Debug.Log ("Corutine received");
		yield return new WaitForSeconds(0.4f);

		HideSlider();

		GameManager.Instance.GoToMine ();

	}

	public void GoToBattle()
	{

		if (marketBannerScript != null) 
		{
			marketBannerScript.DisableMarketBanners ();
		}

		if (GameManager.Instance.State == GameState.Mine) 
		{
			// Check for the internet connection
			if (!NetworkManager.IsConected)
			{
				// With no connection, confirmation window 3 is shown and the return skips
				// HideSlider, so the menu stays open.
				GameManager.Instance.LocalPlayer.PlayerHUD.GeneralConfirmationWindow (3);
				return;
			}
			if (NetworkManager.Instance.isLoggedIn)
			{
				GameManager.Instance.TryToSaveGame ();
				NetworkManager.Instance.FindRivals ();

				Debug.Log ("Searching rivals");
			}
			else 
			{	
				// When not logged in, the battle request is flagged, a login is requested and a
				// BattlePre screen is created from the CombatManager prefab.
				NetworkManager.Instance.isBattleRequest = true;
				NetworkManager.Instance.LoginRequest();
				battlePre = Instantiate(CombatManager.Instance.battlePrePrefab);
			}
		}
		HideSlider();
	}



}
