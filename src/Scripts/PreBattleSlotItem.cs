/*
 * Shows one scroll in the pre-battle list and reports clicks on it to the BattlePre screen.
 * ReceivedSlotInfo stores the object and the screen, fills in the icon, name, attack or defence
 * sprite and description, then shows the stack count. A click sends the description and the object
 * back to BattlePre. RefreshScrollDisplay recolours the count when the same object appears in a
 * given array.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public partial class PreBattleSlotItem : MonoBehaviour, IPointerClickHandler
{
	[SerializeField] private GameObject parent;
	[SerializeField] private GameObject ItemImage;
	[SerializeField] private Text itemName;
	[SerializeField] private Text itemCount;

	private BaseObject currentBaseBlock;



	[SerializeField] Image typeImage;
	[SerializeField] Sprite SwordSprite;
	[SerializeField] Sprite ShieldSprite;

	[SerializeField] BattlePre battlePreScript;

	string scrollDescription;

	// Use this for initialization
	void Start ()
	{

	}

	// Update is called once per frame
	void Update ()
	{

	}

	public void ReceivedSlotInfo(BaseObject obj, BattlePre _script)
	{
		currentBaseBlock = obj;

		battlePreScript = _script;

		ItemImage.GetComponent<Image> ().sprite = obj.Icon;

		itemName.text = obj.ObjectName;

		// obj must be a BaseScroll, because the as-cast gives null for other types and this member
		// access then fails.
		if ((obj as BaseScroll).typeScroll == BaseScroll.Type.Attack) 
		{
			typeImage.sprite = SwordSprite;
		} 
		else
		{
			typeImage.sprite = ShieldSprite;
		}

		scrollDescription = (currentBaseBlock as BaseScroll).description;

			
		DisplayQuantutyOfScrolls ();

	}


	public void OnPointerClick(PointerEventData eventData)
	{
		battlePreScript.ChangeScrollDiscription (scrollDescription);
		battlePreScript.PressedPlayersScroll (currentBaseBlock);
	}

	public void DisplayQuantutyOfScrolls()
	{
		itemCount.text = "" + currentBaseBlock.StackSize + " шт.";
	}


	public void RefreshScrollDisplay(BaseObject[] arrayOfObjects)
	{
		// Example: with a stack of 3 and a matching ID in the array, the count reads 2 in green;
		// null entries are skipped, and a null array leaves the plain white count.
		bool thisHasClone = false;

		if (arrayOfObjects != null)
		{
			foreach (BaseObject item in arrayOfObjects) 
			{
				if (item != null && currentBaseBlock.ObjectID == item.ObjectID)
				{
					thisHasClone = true;
				}
			}
		}


		if (thisHasClone)
		{
			itemCount.color = Color.green;
			itemCount.text = "" + (currentBaseBlock.StackSize - 1) + " шт.";
		} 
		else
		{
			itemCount.color = Color.white;
			itemCount.text = "" + currentBaseBlock.StackSize + " шт.";
		}
	}

}
