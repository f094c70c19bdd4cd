/*
 * Drives the sharpening shop window over the local player's three-slot sharpen inventory.
 * RefreshMenu runs on each enable, reads slots 0, 1 and 2, decides whether an upgrade is possible
 * and colours the upgrade button green or grey. PressedSharpen acts only while that flag is set,
 * and either sharpens two matching items or installs a stone. Init places item views for a
 * FurnaceContainer's resource, fuel and result into the top, bottom and result slots. The local
 * player is fetched from GameManager on first need and cached.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public partial class SharpenShopCanvasController : MonoBehaviour
{	
	[SerializeField] protected InventorySlotItem slotItemPrefab;	// A reference to the inventory slot item prefab.

	// These are all references to the containers.
	[SerializeField] protected InventorySlot topSlot;
	[SerializeField] protected InventorySlot bottonSlot;
	[SerializeField] protected InventorySlot resultSlot;

	[SerializeField] protected Image fireImage;




	protected FurnaceContainer container;						// The furnace container.

	private Player localPlayer;



	public bool upgradeAvailable;
	public Image upgradeButtonImage;

	// Use this for initialization
	void Start ()
	{
		fireImage.fillAmount = 0.0f; //Расчитывает процент заполнения объекта с типом отображения "Заполняющий". 
	}

	// Update is called once per frame
	void Update ()
	{

	}

	void OnEnable()
	{
		RefreshMenu ();
	}
		
	/// <summary>
	/// Creates one prefab instance for each non-null part of the container and sets its Owner to
	/// the matching slot; with no prefab assigned, nothing is created.
	/// </summary>
	public void Init(FurnaceContainer _container)											// Initializes the inventory UI.
	{
		container = _container;
		if (slotItemPrefab != null)
		{	
			if (container.Resource != null)
			{
				InventorySlotItem topItem = Instantiate(slotItemPrefab) as InventorySlotItem;
				topItem.Object = container.Resource;
				topItem.Owner = topSlot;
			}

			if (container.Fuel != null)
			{
				InventorySlotItem bottonItem = Instantiate(slotItemPrefab) as InventorySlotItem;
				bottonItem.Object = container.Fuel;
				bottonItem.Owner = bottonSlot;
			}


			if (container.Result != null)
			{
				InventorySlotItem resultItem = Instantiate(slotItemPrefab) as InventorySlotItem;
				resultItem.Object = container.Result;
				resultItem.Owner = resultSlot;
			}
		}
	}
		

	public void CheckSharpenShopResult()
	{
		
		Debug.Log ("Check sharpenshop result");
	}

	public void PressedSharpen()
	{
		if (upgradeAvailable) 
		{
			if (localPlayer == null) 
			{
				localPlayer = GameManager.Instance.LocalPlayer;
			}


			if (localPlayer != null)
			{
				// Matching IDs in slots 0 and 1 mean two copies of the same item, which are
				// sharpened together; otherwise a stone in slot 0 is installed. Both calls take
				// the first child of the top and bottom slots, so each slot must hold an item
				// view.
				if (localPlayer.SharpenShopInventory [0].ObjectID == localPlayer.SharpenShopInventory [1].ObjectID)
				{
					Debug.Log ("Objects to sharpen are equal");
					localPlayer.ApplyItemSharpen (this.topSlot.transform.GetChild (0).gameObject, this.bottonSlot.transform.GetChild (0).gameObject);
				} else if (localPlayer.SharpenShopInventory [0] is BaseStone) 
				{
					localPlayer.ApplyStoneInstallation (this.topSlot.transform.GetChild (0).gameObject, this.bottonSlot.transform.GetChild (0).gameObject);
				}

				//	локальный игрок, инвентарь кузнецы
				//	Первым делом проверить, равно ли ID первого объекта в инвентаре ID второму объекту в инвентаре.
				//	Если равно, то вызывать ApplyItemSharpen(,)
			}
		}
	}
		
	public void RefreshMenu()
	{
		upgradeAvailable = false; //изначально вообще нельзя улучшать
		if (localPlayer == null) 
		{
			localPlayer = GameManager.Instance.LocalPlayer;
		}

		if (localPlayer != null) 
		{
			BaseObject[] sharpenShopInventory = localPlayer.SharpenShopInventory;//получаем доступ к инвентарю кузнеца
			BaseObject weapon = null;
			BaseObject stone = null;
			BaseObject result = null;

			// Slot 1 holds the item to improve, slot 0 the stone or a second copy, and slot 2 the
			// result, so the array needs at least three entries.
			if (sharpenShopInventory [1] != null)
			{
				weapon = sharpenShopInventory [1];// если есть, то присваиваем оружие
				Debug.Log (weapon.name);				

			}


			if (sharpenShopInventory [0] != null) 
			{
				stone = sharpenShopInventory [0]; // если есть, то присваиваем камень / оружие
				Debug.Log (stone.name);
			}

			if (sharpenShopInventory [2] != null) 
			{
				result = sharpenShopInventory [2];
				Debug.Log (result.name);
			}

			// An occupied result slot blocks any upgrade until it is emptied.
			if (result != null)
			{
				upgradeAvailable = false;
			} else 
			{
				if (stone == null || weapon == null) 
				{
					upgradeAvailable = false;
				}

				else if (stone is BaseStone) 
				{
					Debug.Log ("Stone slots =" + weapon.ObjectStonesID.Length);
					for (int i = 0; i < weapon.ObjectStonesID.Length; i++) 
					{
						Debug.Log ("Stone slots ID =" + weapon.ObjectStonesID [i]);
						if (weapon.ObjectStonesID [i] == 0) 
						{
							upgradeAvailable = true;
						}
					}
				} 

				else if (weapon.ObjectID == stone.ObjectID)
				{

					// The cap comes from the base object in BaseObjectResources. Example: base
					// damage 20 gives a cap of floor(33.0) = 33, so if either copy already has 33
					// or more the upgrade is refused. Both objects must be BaseWeapon here.
					BaseObject nativeWeapon = BaseObjectResources.GetObjectByID (weapon.ObjectID);
					int nativeWeaponDamage = (nativeWeapon as BaseWeapon).Damage;
					int weaponDamage = (weapon as BaseWeapon).Damage;
					int stoneDamage = (stone as BaseWeapon).Damage;

					if (stoneDamage >= Mathf.FloorToInt (nativeWeaponDamage * 1.65f) || weaponDamage >= Mathf.FloorToInt (nativeWeaponDamage * 1.65f)) 
					{
						upgradeAvailable = false;
					} else 
					{
						upgradeAvailable = true;
					}

				}
			}
			UpdateButton (upgradeAvailable);


		}
		else {
			Debug.Log ("No local player");
		}
	}


	void UpdateButton(bool _show)
	{
		Debug.Log ("Upgrade available =" + _show);
		if (!_show) {
			upgradeButtonImage.color = Color.grey;
		} else {
			upgradeButtonImage.color = Color.green;
		}
	}
}
