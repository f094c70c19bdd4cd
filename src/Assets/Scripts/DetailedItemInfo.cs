/*
 * Fills an item detail panel from a BaseObject: icon, name, gold sell price and an armor or damage
 * line, then rows of stat lines built from prefabs under discriptionPanel. For anything but a
 * stone, InitPanel adds a base-stats header with the power, intelligence and agility modifiers,
 * then the elemental bonuses of each socketed stone. Which stone stats are shown depends on
 * whether the item is a weapon or armor. For a stone, it lists the stone's own positive values.
 * AssignLine turns a parameter code and a value into one colored row. InitPanel never removes
 * rows, so DisablePanel (also run from Start) must clear the panel before the next InitPanel, or
 * rows pile up.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Detailed item info.
/// </summary>
public class DetailedItemInfo : MonoBehaviour {
	public Image itemImage;
	public Text itemNameText;
	public Image currencyImage;
	public Text priceText;
	public Sprite goldSprite;
	public Sprite crystalSprite;
	public Text armorDamageField;
	// Свойства
	public GameObject discriptionPanel;
	public GameObject headerTextPrefab;
	public GameObject lineDiscriptionPrefab;

	/// <summary>
	/// Object from the last InitPanel call; GetStoneDetails reads it to choose between the weapon
	/// and armor stats of a stone.
	/// </summary>
	private BaseObject requestedObject;
	// Использование
	void Start () {
		// The panel starts hidden, with any rows already under discriptionPanel destroyed.
		DisablePanel ();

	}

	#region Interface

	void Update() {

	}

	/// <summary>
	/// Инициализирует панель.
	/// </summary>
	/// <param name="_object">Object.</param>
	public void InitPanel(BaseObject _object) {
		// A null object leaves the panel text and rows as they were.
		if (_object != null) {
			requestedObject = _object;
			bool isStone = false;
			if (requestedObject is BaseStone)
				isStone = true;
			// Инициализация названия, иконки, цены и брони/повреждения.
			itemImage.sprite = _object.Icon;
			itemNameText.text = _object.ObjectName;
			priceText.text = "" + _object.ObjectGoldSellPrice;
			currencyImage.sprite = goldSprite;
			// Only armor and weapons get a stat line. Stones and unknown types leave paramText
			// empty, and unknown types are also logged.
			int baseParam = 0;
			string paramText = string.Empty;
			if (_object is BaseArmor) {
				baseParam = (_object as BaseArmor).Armor;
				paramText = "Броня: " + baseParam;
			} else if (_object is BaseWeapon) {
				baseParam = (_object as BaseWeapon).Damage;
				paramText = "Урон: " + baseParam;
			} else if (isStone) {
				paramText = string.Empty;
			} else {
				Debug.Log ("Item identification mistake");
			}
			Debug.Log ("baseParam" + baseParam);
			armorDamageField.text = paramText;


			// Заполнение панели описания характеристик.
			if (!isStone) {
				GameObject baseDiscriptionHeader = Instantiate (headerTextPrefab) as GameObject;
				baseDiscriptionHeader.GetComponent<Text> ().text = "Базовые характеристики";
				baseDiscriptionHeader.transform.SetParent (discriptionPanel.transform, false);
				baseDiscriptionHeader.transform.SetAsLastSibling ();
				bool hasImplicitParams = false;
				if (_object.PowerModificator != 0) {
					hasImplicitParams = true;
					AssignLine (1, _object.PowerModificator);
				}
				if (_object.IntelligentModificator != 0) {
					hasImplicitParams = true;
					AssignLine (2, _object.IntelligentModificator);
				}
				if (_object.AgilityModificator != 0) {
					hasImplicitParams = true;
					AssignLine (3, _object.AgilityModificator);
				}
				if (!hasImplicitParams) {
					AssignLine (-1, 0);
				}
			}
			// И Характеристики камней.
			GameObject stonesHeader = Instantiate (headerTextPrefab) as GameObject;
			string headerString = "Улучшение камнями";
			if (isStone) {
				headerString = "Характеристики камня";
			}
			stonesHeader.GetComponent<Text> ().text = headerString;
			stonesHeader.transform.SetParent (discriptionPanel.transform, false);
			stonesHeader.transform.SetAsLastSibling ();
			if (!isStone) {
				bool hasStones = false;
				BaseObject currentStoneObject = null;
				// A stone ID above 0 marks a filled socket among the first slotsCount entries of
				// ObjectStonesID. It is looked up by ID and expanded into rows. If no socket is
				// filled, a single "no effect" row is added.
				for (int i = 0; i < _object.slotsCount; i++) {
					if (_object.ObjectStonesID [i] > 0) {
						hasStones = true;
						currentStoneObject = BaseObjectResources.GetObjectByID (_object.ObjectStonesID [i]);
						GetStoneDetails (currentStoneObject);
					}
				}
				if (!hasStones) {
					AssignLine (-1, 0);
				}
			} else {
				// A stone lists only positive values, with codes 5–11. If none are positive, it
				// gets the header and no "no effect" row.
				if (requestedObject.FireResist > 0) {
					AssignLine (5, requestedObject.FireResist);
				}
				if (requestedObject.FireDamage > 0) {
					AssignLine (6, requestedObject.FireDamage);
				}
				if (requestedObject.ColdResist > 0) {
					AssignLine (7, requestedObject.ColdResist);
				}
				if (requestedObject.ColdDamage > 0) {
					AssignLine (8, requestedObject.ColdDamage);
				}
				if (requestedObject.PoisonResist > 0) {
					AssignLine (9, requestedObject.PoisonResist);
				}
				if (requestedObject.PoisonDamage > 0) {
					AssignLine (10, requestedObject.PoisonDamage);
				}
				if (requestedObject.CritAddittive > 0f) {
					// CritAddittive is a fraction, scaled by 100 and truncated to an int. Example:
					// 0.25 becomes 25, which AssignLine divides back to show 0.25.
					AssignLine (11, (int)(100f * requestedObject.CritAddittive));
				}
			}
		}
	}

	/// <summary>
	/// Weapons show a stone's damage types and crit; armor shows its resist types. Any nonzero
	/// value, negative included, becomes a row with the stone's icon, and other item types add
	/// nothing.
	/// </summary>
	private void GetStoneDetails (BaseObject stone) {
		if (requestedObject is BaseWeapon) {
			if (stone.FireDamage != 0) {
				AssignLine (6, stone.FireDamage,stone.Icon);
			}
			if (stone.ColdDamage != 0) {
				AssignLine (8, stone.ColdDamage,stone.Icon);
			}
			if (stone.PoisonDamage != 0) {
				AssignLine (10, stone.PoisonDamage,stone.Icon);
			}
			if (stone.CritAddittive != 0f) {
				AssignLine (11, (int)(100f * stone.CritAddittive),stone.Icon);
			}
		} else if (requestedObject is BaseArmor) {
			if (stone.FireResist != 0) {
				AssignLine (5, stone.FireResist,stone.Icon);
			}
			if (stone.ColdResist != 0) {
				AssignLine (7, stone.ColdResist,stone.Icon);
			}
			if (stone.PoisonResist != 0) {
				AssignLine (9, stone.PoisonResist,stone.Icon);
			}
		}
	}

	/// <summary>
	/// Создает строку параметра.
	/// </summary>
	private void AssignLine(int _paramID, int paramValue, Sprite stoneImage = null) {
		// Each row is appended as the last child, so rows appear in call order. The prefab needs a
		// child named "Text" with a Text component.
		GameObject startLine = Instantiate (lineDiscriptionPrefab) as GameObject;
		startLine.transform.SetParent (discriptionPanel.transform, false);
		startLine.transform.SetAsLastSibling ();
		Text lineText = startLine.transform.Find ("Text").gameObject.GetComponent<Text> ();
		string paramString = string.Empty;
		string affixString = string.Empty;
		// Positive values are green with a "+" prefix. Negative values are red, with the minus
		// coming from number formatting. Zero, as in the -1 "no effect" row, is black.
		if (paramValue > 0) {
			affixString = "+";
			lineText.color = new Color (0.0f, 0.68f, 0.12f, 1.0f);
		} else if (paramValue < 0) {
			lineText.color = Color.red;
		} else {
			lineText.color = Color.black;
		}
		// A code with no case, such as 4, leaves the row's text empty.
		switch (_paramID) {
		case -1:
			paramString = "Нет влияния.";
			break;
		// Имплицитные модификаторы.
		case 1:
			paramString = affixString + paramValue + " к силе.";
			break;
		case 2:
			paramString = affixString + paramValue + " к интеллекту.";
			break;
		case 3:
			paramString = affixString + paramValue + " к ловкости.";
			break;
		// Эфексивные модификаторы.
		case 5:
			paramString = affixString + paramValue + " к защите от огня.";
			break;
		case 6:
			paramString = affixString + paramValue + " к урону огнем.";
			break;
		case 7:
			paramString = affixString + paramValue + " к защите от холода.";
			break;
		case 8:
			paramString = affixString + paramValue + " к урону холодом.";
			break;
		case 9:
			paramString = affixString + paramValue + " к защите от яда.";
			break;
		case 10:
			paramString = affixString + paramValue + " к урону ядом.";
			break;
		case 11:
			// Division by 100 restores the fraction: 25 is shown as "+0.25".
			paramString = affixString + paramValue / 100f + " к шансу критического урона.";
			break;

		}
		lineText.text = paramString;
		// The "Image" child is shown only when a stone icon is passed.
		if (stoneImage != null) {
			GameObject imageObject = startLine.transform.Find ("Image").gameObject;
			if (imageObject != null) {
				imageObject.GetComponent<Image> ().sprite = stoneImage;
				imageObject.SetActive (true);
			}
		}
	}

	public void DisablePanel() {
		// Removes every generated row, then deactivates the whole panel object.
		foreach (Transform child in discriptionPanel.transform) {
			if (child != null) {
				Destroy (child.gameObject);
			}
		}
		gameObject.SetActive (false);
	}

	#endregion Interface
}
