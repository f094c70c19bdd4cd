/*
 * Turns the character's head toward the mouse cursor and lets food be dropped on the image to be
 * eaten. Awake caches this object's RectTransform, the first other RectTransform among its
 * children as the view point, the RawImage, and the CanvasController on the root. Start finds a
 * CombatPawn and stops its animation. Each frame, Update passes the cursor's offset from ViewPoint
 * to RotateHead, with screen x moved to z.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class CharRenderTextureUpdater : MonoBehaviour, IDropHandler
{
	#region Characteristic Fields

	protected RawImage image;
	protected CombatPawn character;
	protected CanvasController playerCanvas;

	[SerializeField]
	protected RectTransform currentRect;

	[SerializeField]
	protected RectTransform viewPointTransform;

	#endregion

	#region Characteristic Properties

	public RawImage Image {
		get {
			return image;
		}
		protected set{
			image = value;
		}
	}


	public CombatPawn Character {
		get {
			return character;
		}
		protected set{
			character = value;
		}
	}


	public CanvasController PlayerCanvas {
		get {
			return playerCanvas;
		}
		protected set{
			playerCanvas = value;
		}
	}


	public RectTransform CurrentRect {
		get {
			return currentRect;
		}
		protected set{
			currentRect = value;
		}
	}


	public RectTransform ViewPointTransform {
		get {
			return viewPointTransform;
		}
		protected set{
			viewPointTransform = value;
		}
	}


	public Vector3 ViewPoint {
		get {
			if (ViewPointTransform != null) {
				return ViewPointTransform.position;
			}

			if (CurrentRect != null) {
				return CurrentRect.position;
			}

			return Vector3.zero;
		}
	}

	#endregion

	#region Unity Auto Functions

	public virtual void Awake()
	{
		CurrentRect = GetComponent<RectTransform> ();

		RectTransform[] allTransforms = GetComponentsInChildren<RectTransform> ();

		// GetComponentsInChildren also returns this object's own RectTransform, so that one is
		// skipped. If no child exists, ViewPoint falls back to CurrentRect.
		for (int i = 0; i < allTransforms.Length; i++) {

			if (allTransforms[i] != CurrentRect) {
				ViewPointTransform = allTransforms [i];
				break;
			}
		}

		Image = GetComponent<RawImage> ();
		PlayerCanvas = this.transform.root.GetComponent<CanvasController> ();
	}

	public virtual void Start()
	{
		Character = FindObjectOfType<CombatPawn> ();

		if (Character != null) {
			Character.Anim.Stop ();
		}
	}	

	public virtual void Update()
	{
		if (EventSystem.current != null) {

			// Example: the mouse at (500,300) with ViewPoint at (400,200) gives an offset of
			// (100,100), so localPoint is (0,100,100).
			Vector3 viewPoint = Input.mousePosition - ViewPoint;
			Vector3 localPoint = new Vector3 (0.0f, viewPoint.y, viewPoint.x);

			if (Character != null) {
				Character.RotateHead (localPoint);
			}
		}
	}

	#endregion

	#region Event Handlers

	public void OnDrop(PointerEventData eventData){

		// The exact type must equal BaseFood, so subclasses of BaseFood are not accepted here.
		if (InventorySlotItem.SelectedItem != null && InventorySlotItem.SelectedItem.Object.GetType() == typeof(BaseFood) &&
		    PlayerCanvas != null && PlayerCanvas.Player != null){

			BaseFood food = InventorySlotItem.SelectedItem.Object as BaseFood;

			if (food != null) {
				PlayerCanvas.Player.EatFood (food);
			}
		}
	}
	#endregion
}
