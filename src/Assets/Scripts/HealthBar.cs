using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Health bar.
/// </summary>
public class HealthBar : MonoBehaviour {
	#region Fields

	[SerializeField]
	private Slider bar;
	[SerializeField]
	private Text text;
	#endregion
	/// <summary>
	/// Updates the bar.
	/// </summary>
	public void ValueChanged()	{
    // Two-digit minimum with float rounding: 5 shows "05", 7.6 shows "08", 120 shows "120".
    text.text = string.Format("{0,0:00} / {1,0:00}",bar.value,bar.maxValue);
	}
}
