/*
 * Shows a detail panel for a pressed inventory object, but only while displayAvailable is set. The
 * panel shows the icon, special name and gold sell price, plus a bonus line for stones. Start
 * turns display off, so nothing appears until DisplayPanel(true) is called.
 */
using UnityEngine;
using UnityEngine.UI;

public class ItemDescription : MonoBehaviour
{
	public GameObject panel = null;
	public Image coinIcon = null;
	public Image itemImg = null;
	public Sprite goldSprite = null;
	public Sprite diamondSprite = null;
	public Text itemName = null;
	public Text itemSellPrice = null;
	public Text stonesParameters = null;
	bool displayAvailable = false;

	void Start()
	{
		DisplayPanel (false);
	}

	void Update()
	{
		
	}

	public void PlayerPressedSomeSlotItem(BaseObject _slotObject)
	{
		if (displayAvailable) 
		{
			panel.SetActive(true);

			itemImg.sprite = _slotObject.Icon;
			itemName.text = _slotObject.SpecialName;
			itemSellPrice.text = "" + _slotObject.ObjectGoldSellPrice;
			stonesParameters.text = string.Empty;

			if (_slotObject is BaseStone)
			{
				string addInfo = string.Empty;
				int damage = 0;
				int resist = 0;

				// The checks run in order and each match overwrites addInfo, so only the last
				// positive stat is shown. For example, a stone with FireDamage 3 and CritAddittive
				// 2 shows only the crit line. A stone with none of these stats shows empty text.
				if (_slotObject.FireDamage > 0)
				{
					damage = _slotObject.FireDamage;
					resist = _slotObject.FireResist;
					addInfo = "+" + damage + " к урону огнем, или +" + resist + " к защите от огня";
				}
				if (_slotObject.ColdDamage > 0)
				{
					damage = _slotObject.ColdDamage;
					resist = _slotObject.ColdResist;
					addInfo = "+" + damage + " к урону холодом, или +" + resist + " к защите от холода";
				}
				if (_slotObject.PoisonDamage > 0)
				{
					damage = _slotObject.PoisonDamage;
					resist = _slotObject.PoisonResist;
					addInfo = "+" + damage + " к урону ядом, или +" + resist + " к защите от яда";
				}
				if (_slotObject.CritAddittive > 0)
				{
					addInfo = "+" + _slotObject.CritAddittive + " к шансу критического урона или уворота";
				}

				stonesParameters.text = addInfo;
			}
		}

	}

	public void DisplayPanel(bool _show)
	{
		// Turning display on does not open the panel; the next PlayerPressedSomeSlotItem does.
		displayAvailable = _show;
		if (!displayAvailable) 
		{
			panel.SetActive(false);
		}
	}

}
