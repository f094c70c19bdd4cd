/*
 * Moves the camera from touch input: one finger drags it inside bounds set by the current state,
 * and in the Mine state two fingers change the field of view. In the Market state, lifting the
 * finger picks the nearest tagged view point, and Update eases the camera toward that point each
 * frame. The market banner is hidden when a touch starts and shown again with the new view index.
 * The daily chest is toggled by GameManager events, subscribed in Start and removed in OnDestroy.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

public class CameraController : MonoBehaviour {

	public GameObject dailyChest;

	GameState state;

	Camera mainCamera;
	Transform cameraTransform;

	Touch touchZero;
	Touch touchOne;
	Vector2 touchZeroPrevPos;
	Vector2 touchOnePrevPos;

	float zoomSpeed = 0.1f;
	float depth;

	public bool allowedActions = true;
	bool changeCameraPos = false;
	float cameraTranslationSpeed = 6;
	int speedMultiplier = 1;

	GameObject[] cameraViews;
	int closestCameraIndex;

	Vector3 clampedCamPosition = new Vector3();

	public bool firstEnterToMarket;

	bool marketBannerEnabled = true;

	MarketBannerScript bannerScript;

	public GameState State {
		get {
			return state;
		}
		// Setting the state is the only place cameraViews is filled, so it must happen before a
		// Market drag ends. Market drags move five times as far.
		set {
			state = value;
			FindCameraViews ();
			if (State == GameState.Market) {
				speedMultiplier = 5;
			} else {
				speedMultiplier = 1;
			}
		}
	}

	/// <summary>
	/// Looks up MarketBanners under the local player's HUD on first use and caches it.
	/// </summary>
	MarketBannerScript BannerScript {
		get {
			if (bannerScript == null) {
				bannerScript = GameManager.Instance.LocalPlayer.PlayerHUD.gameObject.transform.Find ("MarketBanners").GetComponent<MarketBannerScript> ();
			}
			return bannerScript;
		}
	}

	void Start () {
		mainCamera = Camera.main;
		cameraTransform = this.gameObject.transform;
		GameManager.onMineLeave += DisableDailyChest;
		GameManager.onMineTeleported += EnableDailyChest;
	}

	void OnDestroy () {
		GameManager.onMineLeave -= DisableDailyChest;
		GameManager.onMineTeleported -= EnableDailyChest;
	}

	public void EnableDailyChest () {
		dailyChest.SetActive (true);
	}

	public void DisableDailyChest () {
		dailyChest.SetActive (false);
	}

	void Update () {
		if (allowedActions) {
			for (int i = 0; i < Input.touchCount; i++) {
				// Touches over UI elements are skipped finger by finger.
				if (!EventSystem.current.IsPointerOverGameObject (Input.touches [i].fingerId)) {
					// Finger Drag.
					if (Input.touchCount == 1) {
						if (Input.GetTouch (0).phase == TouchPhase.Began) {
							changeCameraPos = false;
						}

						touchZero = Input.GetTouch (0);
						touchZeroPrevPos = touchZero.position - touchZero.deltaPosition;

						Debug.Log (1.0f / Time.deltaTime);

						// The pixel delta is scaled to world units. With orthographicSize 5,
						// pixelHeight 1000 and multiplier 1, a 100 px drag moves the camera
						// 100*5/1000*8 = 4 units, opposite to the finger.
						cameraTransform.position += cameraTransform.TransformDirection ((touchZeroPrevPos - touchZero.position) * mainCamera.orthographicSize / mainCamera.pixelHeight * 8 * speedMultiplier);
					
						if (State == GameState.Mine) {
							float cameraYPos;
							// The y value below -36 is raised to -36, so the effective range is
							// -36 to 0, not -80 to 0. Depth stays at -10.
							if (base.transform.position.y < -36) {
								cameraYPos = -36;
							} else {
								cameraYPos = Mathf.Clamp (base.transform.position.y, -80, 0);
							}
							cameraTransform.position = new Vector3 (Mathf.Clamp (base.transform.position.x, -8, 8), cameraYPos, -10);
						}

						if (State == GameState.Market) {
							if (firstEnterToMarket == true) {
								DisableTutorial ();
							}
							// Market height is fixed at 6, with x limited to -45..55 and z to
							// -80..20.
							cameraTransform.position = new Vector3 (Mathf.Clamp (base.transform.position.x, -45, 55), 6, Mathf.Clamp (base.transform.position.z, -80, 20));

							if (Input.GetTouch (0).phase == TouchPhase.Began && marketBannerEnabled == true) {
								marketBannerEnabled = false;
								BannerScript.DisableMarketBanners ();
							}

							// Snapping to a view point starts only when the finger lifts or the
							// touch is cancelled.
							if (Input.GetTouch (0).phase == TouchPhase.Ended || Input.GetTouch (0).phase == TouchPhase.Canceled) {
								GetClosestCameraPoint ();
							}
						}
					}
					// Pinch Zoom.
					else if (Input.touchCount == 2 && State == GameState.Mine) {
						touchZero = Input.GetTouch (0);
						touchOne = Input.GetTouch (1);

						touchZeroPrevPos = touchZero.position - touchZero.deltaPosition;
						touchOnePrevPos = touchOne.position - touchOne.deltaPosition;

						float prevMagnitude = (touchZeroPrevPos - touchOnePrevPos).magnitude;
						float currentMagnitude = (touchZero.position - touchOne.position).magnitude;

						// When the fingers move apart the difference is negative, so the view
						// narrows. A distance going from 200 to 240 gives -40*0.1 = -4 degrees
						// before clamping to 50..65.
						float difference = prevMagnitude - currentMagnitude;

						mainCamera.fieldOfView += difference * zoomSpeed;
						mainCamera.fieldOfView = Mathf.Clamp (mainCamera.fieldOfView, 50, 65);
						// Only one pinch is applied per frame.
						break;
					}
				}
			}
		}

		// Each frame covers a deltaTime*6 share of the remaining path, and easing stops within 0.1
		// units of the target.
		if (changeCameraPos == true) {
			cameraTransform.position = Vector3.Slerp (cameraTransform.position, cameraViews [closestCameraIndex].transform.position, Time.deltaTime * cameraTranslationSpeed);
			cameraTransform.rotation = Quaternion.Slerp (cameraTransform.rotation, cameraViews [closestCameraIndex].transform.rotation, Time.deltaTime * cameraTranslationSpeed);

			if (Vector3.Distance (cameraTransform.position, cameraViews [closestCameraIndex].transform.position) < 0.1f) {
				changeCameraPos = false;
			}
		}
	}

	public void AllowCameraActions (bool allowed) {
		if (allowed) {
			allowedActions = true;
		} else {
			allowedActions = false;
		}
	}

	void GetClosestCameraPoint () {
		if (State == GameState.Market) {
			// Views 1000 or more units away are never picked; if none is nearer, the previous
			// index stays.
			float shortestDistance = 1000;
			int currentIndex = closestCameraIndex;
		
			for (int i = 0; i < cameraViews.Length; i++) {
				float distance = Vector3.Distance (cameraTransform.position, cameraViews [i].transform.position);
				if (distance < shortestDistance) {
					shortestDistance = distance;
					closestCameraIndex = i;
				}
			}

			bool moveBannerLeft = false;
			// A lower index than before moves the banner left.
			if (closestCameraIndex - currentIndex < 0) {
				moveBannerLeft = true;
			}
			BannerScript.gameObject.SetActive (true);
			BannerScript.CameraMovedRight (moveBannerLeft, closestCameraIndex);

			marketBannerEnabled = true;
			changeCameraPos = true;
		}
	}

	void FindCameraViews () {
		cameraViews = GameObject.FindGameObjectsWithTag ("CameraView");
		if (cameraViews.Length > 0) {
			// Sorted by name so that indexes follow name order rather than lookup order.
			cameraViews = cameraViews.OrderBy (view => view.name).ToArray ();
		}
	}

	void DisableTutorial () {
		firstEnterToMarket = false;
		GameManager.Instance.gameObject.GetComponent<TutorialManager> ().PlayerSwipedCamera ();
	}
}
