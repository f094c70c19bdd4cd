/*
 * Forwards this component's serialized panel index to player 0's SelectPanel when that player
 * exists.
 */
using System;
using UnityEngine;

[Serializable]
public partial class PanelSelect : MonoBehaviour
{
	[SerializeField]
	private int  index;

	public void SelectPanel()
	{
		Player locPlayer = GameManager.Instance.GetPlayer (0);
		if (locPlayer != null)
		{
			locPlayer.SelectPanel (index);
		}
	}
}
