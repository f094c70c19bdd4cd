using System;
using UnityEngine;
using UnityEngine.EventSystems;

public partial class ShopInventorySlot :MonoBehaviour, IDropHandler
{
	[SerializeField] protected SlotLocation location;   //Обеспечить список значений для размещения слотов
	[SerializeField] protected int index;

	public void Init(SlotLocation _slotLocation, int _slotIndex)
	{           // Инициализация вызывается из InventoryCanvasController
		location = _slotLocation;
		index = _slotIndex;
	}

	public SlotLocation Location         //Доступ к значению местоположения: это в порядке.
	{
		get
		{
			return location;
		}
	}

	public int Index                    //Доступ к значению индекса: это в порядке.
	{
		get
		{
			return index;
		}
	}

	/// <summary>
	/// Refuses the drop when nothing is being dragged, when the item is dropped back on its own
	/// slot, and on craft or furnace result slots. This way nothing can be placed into a result
	/// slot.
	/// </summary>
	public bool CanDrop                     // Дает возможность звполнить место если объект можно сбросить т.е. если у него есть хозяин
	{	
		get
		{
			if (InventorySlotItem.SelectedItem == null)
				return false;

			if (InventorySlotItem.SelectedItem.Owner == this)
				return false;
			
				if (this.Location == SlotLocation.CraftResult)     //Баги отсылки объектов из результирующего поля
				{                                                  // если this.Location == SlotLocation.CraftResult
					return false;								   //то возвращаем фолс т.е. в результирующее
				}                                                  // поле втавить ничего не получится
			
				
			if (this.Location == SlotLocation.FurnaceResult)      //Баги отсылки объектов из результирующего поля печки
			{													   //делаем тоже самое.
				return false;
			}

			return true;
		}
	}


	public void OnDrop(PointerEventData eventData)
	{
		// The event is consumed even when the drop is refused.
		if (!eventData.used)
			eventData.Use();

		if (CanDrop)
		{
			Player locPlayer = GameManager.Instance.LocalPlayer;
			if (locPlayer != null)
			{
				// The reset only happens when a local player exists.
				InventorySlotItem.SelectedItem.OnDropReset();
			}
		}
	}
}
