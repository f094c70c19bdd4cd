/*
 * Prices one object offered for sale and pays the local player when the sale is applied.
 * ReceivedObjectToExchange stores the price and shows it, and on its first call it looks up the
 * sale slot. Apply credits the stored price to the player's balance and resets it to zero. It then
 * asks MarketManager to clear its market item and destroys the objects in the sale slot. Apply
 * only credits what a previous ReceivedObjectToExchange computed, or zero if none did.
 */
using UnityEngine;

public partial class OreExcange : MonoBehaviour {

	[SerializeField] private UnityEngine.UI.Text objectPriceText;

	private int itemSellPrice;
	private BaseObject itemToSell;
	private Player locPlayer;

	[SerializeField] private GameObject SaleSlot;



	private GameObject SaleItemStore;

	// Use this for initialization
	void Start ()
	{
		locPlayer = GameManager.Instance.LocalPlayer;
		objectPriceText.text = "" + itemSellPrice;
	}

	// Update is called once per frame
	void Update ()
	{
		
	}

	public void ReceivedObjectToExchange(BaseObject newObject)
	{
		if (newObject != null) 
		{
			itemToSell = newObject;

			// Durability fraction; it stays 1 for objects that are not armor, weapons or tools, so
			// those sell at the full price.
			float strengthShare = 1;

			if (newObject is BaseArmor)
			{
				float str = (newObject as BaseArmor).Strength;
				float maxStr = (newObject as BaseArmor).MaxStrength;
				strengthShare = (str / maxStr);
			}

			if (newObject is BaseWeapon)
			{
				float str = (newObject as BaseWeapon).Strength;
				float maxStr = (newObject as BaseWeapon).MaxStrength;
				strengthShare = (str / maxStr);
			}

			if (newObject is BaseTool)
			{
				float str = (newObject as BaseTool).Strength;
				float maxStr = (newObject as BaseTool).MaxStrength;
				strengthShare = (str / maxStr);
			}

			
			// Example: sell price 10, stack of 3 and strength 40 of 100 give 10 * 3 * 0.4 = 12. A
			// result of 12.5 would round up to 13.
			itemSellPrice = Mathf.CeilToInt (newObject.ObjectGoldSellPrice * newObject.StackSize * strengthShare);
		
			objectPriceText.text = "" + itemSellPrice;


			if (SaleItemStore == null)
			{
				GameObject scroll = this.gameObject.transform.Find ("SaleOreScroll").gameObject;
				SaleItemStore = scroll.transform.Find ("SaleSlot").gameObject;
			}

		} 
		else 
		{
			itemSellPrice = 0;
			objectPriceText.text = "0";
		}

	}


	public void Apply()
	{
		
		locPlayer.ChangePlayerBalance (itemSellPrice,0);
		itemSellPrice = 0;
		objectPriceText.text = "" + itemSellPrice;

		MarketManager.Instance.ClearMarketItem ();

		if (SaleItemStore != null)
		{
			foreach (Transform item in SaleItemStore.transform) 
			{
				GameObject.Destroy(item.gameObject);
			}
		}
		Debug.Log ("Destroy item in slot");

	}
}
