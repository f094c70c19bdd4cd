/*
 * Drives the furnace screen for one FurnaceContainer. Awake finds the resource, fuel and result
 * slots and the fire image under "Furnace". Init binds the container and creates icons for its
 * contents. Update reads the container every frame, so Init must run first. Breaking is allowed
 * only when the result, resource and fuel holders have no children, checked a few frames after
 * each change.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
/// <summary>
/// Furnace canvas controller.
/// </summary>
public class FurnaceCanvasController : MonoBehaviour {
	[SerializeField]
	protected InventorySlotItem slotItemPrefab;
	[SerializeField]
	private GameObject breakButton;
	[SerializeField]
	private Image breakButtonImage;
	[SerializeField]
	private GameObject result;
	[SerializeField]
	private GameObject resource;
	[SerializeField]
	private GameObject fuel;

	protected InventorySlot resourceSlot;
	protected InventorySlot fuelSlot;
	protected InventorySlot resultSlot;
  protected Image fireImage;
	protected FurnaceContainer container;
	/// <summary>
	/// Set by CheckWithDelay; while it is false, BreakFurnace does nothing.
	/// </summary>
	private bool possibleBreak = true;

  // Use this for initialization
  void Awake () {
		Transform furnace = transform.FindChild("Furnace");
		if (furnace != null) {
			resourceSlot = furnace.FindChild("Resource").GetComponent<InventorySlot>();
			fuelSlot = furnace.FindChild("Fuel").GetComponent<InventorySlot>();
			resultSlot = furnace.FindChild("Result").GetComponent<InventorySlot>();
			fireImage = furnace.Find("Fire").GetComponent<Image>();
			// Replaces any serialized breakButtonImage with the break button's own Image.
			breakButtonImage = breakButton.GetComponent<Image>();
		}
	}

  // Update is called once per frame
  void Update () {
		// The fire fill follows container progress only while the furnace works. When idle, it is
		// reset to 0 once instead of every frame.
		if (container.IsWorking) {
			if (fireImage != null)
				fireImage.fillAmount = container.Progress;
		}
		else if (fireImage != null && fireImage.fillAmount != 0) {
			fireImage.fillAmount = 0f;
		}
	}

  public void Init(FurnaceContainer _container) {
		container = _container;
		// Пересоздание обьектов в слоты.
		if (slotItemPrefab != null) {
			if (container.Resource != null) {
				// Each non-null container item gets a new icon, linked to its matching slot
				// through Owner.
				InventorySlotItem resourceIcon = Instantiate(slotItemPrefab) as InventorySlotItem;
				resourceIcon.Object = container.Resource;
				resourceIcon.Owner = resourceSlot;
			}
			if (container.Fuel != null) {
				InventorySlotItem fuelIcon = Instantiate(slotItemPrefab) as InventorySlotItem;
				fuelIcon.Object = container.Fuel;
				fuelIcon.Owner = fuelSlot;
			}
			if (container.Result != null) {
				InventorySlotItem resultIcon = Instantiate(slotItemPrefab) as InventorySlotItem;
				resultIcon.Object = container.Result;
				resultIcon.Owner = resultSlot;
			}
		}
		// The break check runs after the icons are created, so they count as occupied slots.
		CheckBreakPossibility();
	}
	/// <summary>
	/// Закрытие канваса печки.
	/// </summary>
	public void CloseFurnaceCanvas() {
		GameManager.Instance.LocalPlayer.ShowInventory(false);
		// Closing restores the player's ability to break and clears the static last-selected
		// furnace.
		GameManager.Instance.LocalPlayer.CanBreak = true;
		FurnaceContainer.LastSelectedFurnace = null;
	}
	/// <summary>
	/// Ломаем печку.
	/// </summary>
	public void BreakFurnace() {
		if (possibleBreak) {
			container.DestroyContainer(false);
			CloseFurnaceCanvas();
		}
	}

  public void UpdateResult() {
    // Keeps the result slot in step with the container. An icon is added when the container has a
    // result and the slot is empty. The slot's first child is removed when the container result is
    // gone, and then the recipe is checked again.
    if (resultSlot.SlotItem == null && slotItemPrefab != null && container.Result != null) {
      InventorySlotItem resultIcon = Instantiate(slotItemPrefab) as InventorySlotItem;
      resultIcon.Object = container.Result;
      resultIcon.Owner = resultSlot;
    }
    else if (container.Result == null && resultSlot.SlotItem != null) {
      DestroyImmediate(resultSlot.transform.GetChild(0).gameObject);
      container.CheckRecipe();
    }
  }
  /// <summary>
  /// Activating furnace.
  /// </summary>
  public void OnEnable() {
		MinePlayerController minePlayerController = GameManager.Instance.LocalPlayer.MineController;
		if (minePlayerController != null)
			minePlayerController.StopDigging ();
		// Registers this canvas with the player's HUD each time it is shown.
		GameManager.Instance.LocalPlayer.PlayerHUD.FurnanceCanvasControllerScript = this;
		CheckBreakPossibility ();
	}
	/// <summary>
	/// Деактивация печки.
	/// </summary>
	private void OnDisable() {
		// The break button is hidden whenever the canvas is disabled.
		breakButton.SetActive (false);
	}
	/// <summary>
	/// Определяет возможность разрухания печки.
	/// </summary>
	public void CheckBreakPossibility() {
		StartCoroutine (CheckWithDelay());
	}

  private IEnumerator CheckWithDelay() {
    // Child counts are read only after three frames, giving newly created or destroyed icons time
    // to be counted.
    yield return null;
    // тупо ждем
    yield return null;
    yield return null;
    int resultCount = result.transform.childCount;
    int resourceCount = resource.transform.childCount;
    int fuelCount = fuel.transform.childCount;
    // Any child blocks breaking: a single fuel icon gives a total of 1, a grey button and
    // possibleBreak false.
    if (resultCount + resourceCount + fuelCount > 0) {
      breakButtonImage.color = Color.grey;
      possibleBreak = false;
    }
    else {
      breakButtonImage.color = Color.red;
      possibleBreak = true;
    }
  }
}
