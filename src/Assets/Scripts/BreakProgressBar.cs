/*
 * Shows a circular progress indicator over a block that is being broken. CreateBreakBar
 * instantiates the prefab under GameManager.SwapCanvas and links it to the block. Each frame,
 * Update copies the block's BreakProgress into Fill and moves the bar to the block's screen
 * position. The bar destroys itself when the block is gone, when progress reaches 1, or when
 * progress drops to 0 from a positive fill.
 */
using UnityEngine;
using UnityEngine.UI;

public class BreakProgressBar : MonoBehaviour {

	Image circle;

	protected static BreakProgressBar lastProgress;

	[SerializeField]
	private BlockContainer breakBlock;

	RectTransform rectTransform;

	public float Fill {
		
		get {
			return circle != null ? circle.fillAmount : 0;
		}

		set {

			if (circle != null) {

				value = Mathf.Clamp01 (value);

				// Zero destroys the bar only when fill is falling from above zero, so a new bar
				// that starts at zero survives.
				if (value == 0 && circle.fillAmount > value) {

					DestroyImmediate (gameObject);
				}

				else if (value >= 1) {

					DestroyImmediate (gameObject);
				}

				else circle.fillAmount = value;

			}
		}
	}

	#region UnityCallbacks

	void Awake()
	{
		circle = GetComponent<Image> ();
		rectTransform = GetComponent<RectTransform> ();
	}

	// Use this for initialization
	void Start () {

	}
	
	// Update is called once per frame
	void Update () {

		if (breakBlock == null) {
			DestroyImmediate (gameObject);
			return;
		}

		Fill = breakBlock.BreakProgress;

		if (rectTransform != null) {
			// The block is projected from half a unit back along z.
			Vector3 pos = Camera.main.WorldToScreenPoint (breakBlock.transform.position - Vector3.forward * 0.5f);

			rectTransform.position = pos;

		}
	}

	#endregion

	#region static Helpers

	public static void CreateBreakBar(BlockContainer _breakBlock)
	{
		
		// No bar is created unless both the canvas and the prefab exist.
		if (GameManager.SwapCanvas != null && GameManager.Instance.BreakBarPrefab != null) {

			BreakProgressBar breakBar = Instantiate(GameManager.Instance.BreakBarPrefab);

			breakBar.breakBlock = _breakBlock;

			Vector3 pos = Camera.main.WorldToScreenPoint (breakBar.breakBlock.transform.position - Vector3.forward * 0.5f);

			// The bar is parented without keeping its world position, and the screen position is
			// assigned after parenting.
			breakBar.transform.SetParent (GameManager.SwapCanvas.transform, false);

			breakBar.GetComponent<RectTransform> ().position = pos;

		}
	}


	#endregion
}
