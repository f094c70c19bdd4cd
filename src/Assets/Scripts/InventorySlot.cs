using System;
using UnityEngine;
using UnityEngine.EventSystems;
/// <summary>
/// Компонент слота в инвентаре
/// </summary>
public class InventorySlot : MonoBehaviour, IDropHandler, IPointerClickHandler
	, IPointerDownHandler, IPointerUpHandler
{
	// Сохранение времени на последнем тапе
	private float tapDuration;
	// Параметры слота
	[SerializeField]
	protected SlotLocation location;
	[SerializeField]
	protected int index;
	// Item в слоте
	private InventorySlotItem slotItem;
  // Параметры задержки клика
  private bool isPointerDown;                     // Tracks the down state of the button.
  public float durationThreshold = 1.3f;            // The time in seconds that represents a long click.
  public bool longPressTriggered;                 // Whether or not the long press has been triggered already.
  private float timePressStarted;                        // The Time.time that represents when the mouse button was pressed.
  private CanvasController canvas;

  private float lastClick;

	#region Инициализация и добавление слота

  /// <summary>
  /// Определение параметров слота
  /// </summary>
  public void Init(SlotLocation _slotLocation, int _slotIndex) {
		location = _slotLocation;
		index = _slotIndex;
	}
	/// <summary>
	/// Тип слота (напр. крафт, хотбар)
	/// </summary>
	public SlotLocation Location {
		get { return location; }
	}
	/// <summary>
	/// Индекс слота с 0
	/// </summary>
	public int Index {
		get { return index; }
	}
	/// <summary>
	/// Item в слоте
	/// </summary>
	public InventorySlotItem SlotItem {
		// The getter always looks up the child item. The setter only stores the private field,
		// which the getter never reads.
		get {
			return GetComponentInChildren<InventorySlotItem>();
		}
		set {
			slotItem = value;
		}
	}
	#endregion

	#region Перемещение item в слот

    /// <summary>
    /// Dropping needs a selected item from another slot. Result slots for craft, furnace and
    /// sharpening never accept drops.
    /// </summary>
    public bool CanDrop {
		get {
			// Если нет выбраных игроком предметов, то слот сбрасывания не актуален (Блок предметов).
			if (InventorySlotItem.SelectedItem == null) {
				return false;
			}
			// Если сбрасываемый предмет и слот один и тот-же то ничего не происходит.
			if (InventorySlotItem.SelectedItem.Owner == this) {
				return false;
			}
			// Если слот куда бросаем результат крафта, то бросать нельзя.
			if (Location == SlotLocation.CraftResult) {
				return false;
			}
			// Если слот куда бросаем результат выплавки, то бросать нельзя.
			if (Location == SlotLocation.FurnaceResult) {
				return false;
			}
			// Если слот куда бросаем результат заточки, то бросать нельзя.
			if (Location == SlotLocation.SharpenResult) {
				return false;
			}

			return true;
		}
	}

	/// <summary>
	/// Обработка события бросания objectу ЛКМ в слоте
	/// </summary>
	/// <param name="eventData">ПОказания от девайсов. </param>
	public void OnDrop(PointerEventData eventData) {
		Debug.Log ("Drop");
		// Marks the event used so other handlers ignore this drop.
		if (!eventData.used)
			eventData.Use ();
		if (CanDrop ) {
			Player player = GameManager.Instance.LocalPlayer;
			if (player != null) {
				// Resets the selected item's drop state before the player moves it from its owner
				// slot into this one.
				InventorySlotItem.SelectedItem.OnDropReset ();
				player.ProcessInventoryChange (InventorySlotItem.SelectedItem.Owner, this);
			}
		}
	}

  #endregion СЛот в который добавляются предметы
  public CanvasController Canvas {
    get {
      if (canvas == null) {
        canvas = transform.root.GetComponent<CanvasController>();
      }
      return canvas;
    }
  }

  /// <summary>
  /// Называется когда прилетает игровое событие.
  /// </summary>
  /// <param name="eventData"></param>
  /// Ограничение условия теперь только выше краф-слотов

  public void OnPointerDown(PointerEventData eventData) {
    // Relies on enum order: only locations up to Craft track presses. Later locations never start
    // a long press.
    if (Location <= SlotLocation.Craft) {
      timePressStarted = Time.time;
      isPointerDown = true;
      longPressTriggered = false;
      if (SlotItem != null) {
        SlotItem.dragAccepted = true;
      }
    }
  }

  /// <summary>
  /// Если пользователь зажал кнопку. Через заданное время вызывает соответствующее событие.
  /// </summary>
  private void Update() {
    // A long press fires once, after durationThreshold (1.3 s) of holding, except in
    // ScrollInvetory or while multi-tap dividing.
    if (Location != SlotLocation.ScrollInvetory && isPointerDown 
      && !longPressTriggered && !Canvas.multiTapDividing && Time.time - timePressStarted > durationThreshold) {
      longPressTriggered = true;
      RegistratedLongTap();
    }
  }

  private void RegistratedLongTap() {
    longPressTriggered = true;
    // Выбор количество для деления через многоТап - тоже длинный.
    if (SlotItem != null && isPointerDown && SlotItem.Object.StackSize > 1) {
      // Clears dragAccepted so the held press does not also drag the stack it is dividing. Stacks
      // of 1 are not divided.
      SlotItem.dragAccepted = false;
      Canvas.TryToDivideItem(SlotItem);
    }
  }

  private void StartLongTapDivision() {
    if (Canvas != null)
      Canvas.TryToDivideItem(SlotItem);
  }

  /// <summary>
  /// Called when [pointer up].
  /// </summary>
  public void OnPointerUp(PointerEventData eventData) {
    isPointerDown = false;
    longPressTriggered = false;
  }

  #region Interface
  /// <summary>
  /// Показ детального описания
  /// </summary>
  /// <param name="eventData">Инфа о событии</param>
  public void OnPointerClick(PointerEventData eventData) {
    // Проверка обычной прокрутки.
    if (!eventData.dragging) {
      // Market items go straight to buying; the double-tap logic applies only to other slots.
      if (Canvas != null && Canvas.DoesItGeneralClick(this)) {

        MarketSlotItem marketSlotItem = GetComponentInChildren<MarketSlotItem>();
        if (marketSlotItem != null) {
          BaseObject targetObject = marketSlotItem.Object;
          GameManager.Instance.LocalPlayer.PlayerHUD.PressedBuyItem(targetObject, null);
        }
        else {
          float clickTime = eventData.clickTime;
          // Проверка быстроГО одиночного нажатия.
          if (clickTime - lastClick <= 0.3f) {
            // Конец мультитапа.
            lastClick = 0f;
            // Быстрое добавление результата из крафта.
            if (Location == SlotLocation.CraftResult && SlotItem != null) {
              CraftResultTotalPickUp();
            } else if (SlotItem != null && (SlotItem.Object is BaseArmor || SlotItem.Object is BaseWeapon)) {
              Canvas.CallDetailedDescriptionPanel(SlotItem.Object);
            }
            // Если предмет брать больше одного, то через несколько тапов...
            if (Location <= SlotLocation.Craft
            && SlotItem != null && SlotItem.Object != null && SlotItem.Object.StackSize > 1) {
              Debug.Log("Activating multidivision");
              StartMultiDivision();
            }
          } else {
            lastClick = clickTime;
          }
        }
      }
      // Детальное описание предмета.
      InventorySlotItem pressedItem = GetComponentInChildren<InventorySlotItem>();
      if (pressedItem != null) {
        Canvas.PlayerPressedInventorySlot(pressedItem.Object);
      }
    }
    isPointerDown = false;
    longPressTriggered = false;
  }

	/// <summary>
	/// Берем результат из крафта по полной.
	/// </summary>
	private void CraftResultTotalPickUp() {
		CraftPlayerController craftController = GameManager.Instance.LocalPlayer.CraftController;
		// Refreshes lastFoundRecipe and lastRecipeStackMultiplier before they are read.
		craftController.CheckRecipe(true);
		BaseObject craftObject = craftController.lastFoundRecipe.ObjectToCraft;
		int stackMultiplier = craftController.lastRecipeStackMultiplier;
		// Example: multiplier 3 and CountToCraft 2 give a stack of 6.
		int newResultStackSize = stackMultiplier * craftController.lastFoundRecipe.CountToCraft;
		craftObject.StackSize = newResultStackSize;
		// The craft is reported only if the item was added to the inventory.
		if (GameManager.Instance.LocalPlayer.AddNewItem(craftObject))
			craftController.NotifyGetCraftResult(stackMultiplier);
	}

  private void StartMultiDivision() {
    Canvas.TryToDivideByMultiTap(SlotItem);
  }

  #endregion Interface
}
