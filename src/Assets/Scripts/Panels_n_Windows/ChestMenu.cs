using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ChestMenu : MonoBehaviour 
{
	// обычная инициализация меню сундука после спавна содержимого

	// gameobject containing a chest
	protected ChestContainer chestContainer;
    public GameObject confirmationWindow;

	public ChestContainer ChestContainer
	{
		get
		{
			return chestContainer;
		}
	}

	[SerializeField]
	protected GameObject ItemsPanel;

	[SerializeField]
	protected InventorySlot SlotPrefab;

	[SerializeField]
	protected InventorySlotItem SlotItemPrefab;

	protected InventorySlot[] slots;
	protected InventorySlotItem[] slotItems;

	public void Init(ChestContainer _newContainer)
	{
		// останавливаем копку кирки, если она работала
		GameManager.Instance.LocalPlayer.MineController.StopDigging();

		GameManager.Instance.LocalPlayer.PlayerHUD.DisplayPanels(14);

		chestContainer = _newContainer;
		
		// Both arrays are sized to the chest. slotItems keeps a null at the index of an ObjectID
		// 200 item.
		slots = new InventorySlot[chestContainer.chestSize];
		slotItems = new InventorySlotItem[chestContainer.chestSize];

        

        for (int i = 0; i < chestContainer.chestSize; i++) {
		
			slots[i] = Instantiate(SlotPrefab);
			slots[i].transform.SetParent(ItemsPanel.transform, false);

			slots[i].Init(SlotLocation.Chest, i);
            
            // Special case if artifact is inside
            if (chestContainer.ChestItems[i].ObjectID == 200)
            {
                //видно только анимацию
                Vector3 slotPosition = slots[i].GetComponent<RectTransform>().position;
                
                // сообщаем гейм менеджеру о том, что получен артефакт
                GameManager.Instance.TopPanelUIScript.ChestHasArtifact(slotPosition);
                // An ObjectID 200 item gets a slot but no slot item. It goes straight to the
                // player, and only an animation plays at the slot's position.
                GameManager.Instance.LocalPlayer.AddNewItem(chestContainer.ChestItems[i]);
                continue;
            }

            // Creating an Item itself
            slotItems[i] = Instantiate(SlotItemPrefab);
			slotItems[i].Owner = slots[i];
			slotItems[i].Object = chestContainer.ChestItems[i];
        }
    }

	// корутина, так как нужно вызывать destroy после take all
	public IEnumerator TryToGiveItemsToPlayer(BaseObject[] items, bool shouldDestroyOnFinish = false)
	{
		if (GameManager.Instance.LocalPlayer != null && items != null) {

			// ObjectID 200 items are skipped here because Init has already given them to the
			// player.
			for (int i = 0; i < items.Length; i++)
			{
				// защита от артефактов, которые могут попасть в инвентарь
				if (items[i] != null && items[i].ObjectID != 200)
				{
					GameManager.Instance.LocalPlayer.AddNewItem (items [i]);
				}
			}
		}

		// Items are handed over before this first yield, so they arrive in the frame of the call.
		// Destruction waits one frame.
		yield return null;

		if (shouldDestroyOnFinish) 
		{
			chestContainer.Destroy_Notify();

			// уничтожаем компонент сразу же, чтобы быстро открыть следующий сундук
			DestroyImmediate(this.gameObject); 
		}
	}

	/////////////////
	/// BUTTONS
	public void TakeAll()
	{
		if (chestContainer != null) 
		{	//передали лист предметов
			// StartCoroutine runs the coroutine up to its first yield, so all items are given
			// before the windows close below.
			StartCoroutine ( TryToGiveItemsToPlayer (chestContainer.ChestItems, true) );
		}

		// убираем окно
		GameManager.Instance.LocalPlayer.PlayerHUD.DeactivateAllWindows();
	}

	public void Cancel()
	{
		// уничтожаем все обвесы сундука
		chestContainer.Destroy_Notify();

		// Nothing is given to the player here: the chest contents are destroyed along with the
		// window.
		DestroyImmediate(this.gameObject); // destroy immediate
		//убираем окно
		GameManager.Instance.LocalPlayer.PlayerHUD.DeactivateAllWindows();
	}

    public void ActivateConfirmationWindow()
    {
        confirmationWindow.SetActive(true);
    }

    public void DeactivateConfirmationWindow()
    {
        confirmationWindow.SetActive(false);
    }
}
