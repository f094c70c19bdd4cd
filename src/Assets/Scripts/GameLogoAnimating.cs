using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Класс анимации лого
/// </summary>
public class GameLogoAnimating : MonoBehaviour {

	[SerializeField]
	private MainMenuScript menuScript;

	/// <summary>
	/// Вызов меню ввода имени
	/// </summary>
	public void EventMoveDone()	{
		// Does nothing when no menu script is assigned.
		if (menuScript != null) {
			menuScript.ActivateEnterName ();
		}
	}
}
