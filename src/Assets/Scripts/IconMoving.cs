using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Перемещения иконки в инвентарь.
/// </summary>
public class IconMoving : MonoBehaviour {
	// Использование
	private float speed = 7f;
	private bool moving;
	private Vector3 endPos;
	private Transform thisTransform;
	// Для расчета коллеров
	private float startDistance;
	private float actualDistance;
	// Для плавного изменения прозрачности и исчезновения иконки при подходе в обьект.
	private Color iconColor;
	private Image iconImage;

	void Start () {
		iconImage = gameObject.GetComponent<Image> ();
	}
	void Update () {
		if (moving) {
			// Moves a fixed fraction (speed*deltaTime) of the remaining gap each frame, so the
			// icon eases in and never lands exactly. z is forced to 0.
			thisTransform.position = new Vector3 (Vector2.Lerp (thisTransform.position, endPos, speed * Time.deltaTime).x, Vector2.Lerp (thisTransform.position, endPos, speed * Time.deltaTime).y, 0);
			actualDistance = Vector3.Distance (thisTransform.position, endPos);

			if (actualDistance < startDistance / 3f) {
				// Once inside a third of the start distance, alpha drops from about 0.53 toward
				// 0.2. Example: start 300, distance 100 gives (100+60)/300 ≈ 0.53.
				iconColor.a = (actualDistance + startDistance * 0.2f) / startDistance;
			}
			iconImage.color = iconColor;

			// Destroyed within 10 units, because the lerp never reaches endPos.
			if (actualDistance < 10f) {
				Destroy (gameObject);
			}
		}
	}
	/// <summary>
	/// Инициализация перемещения иконки
	/// </summary>
	/// <param name="_endPos">Конечная точка - обьект</param>
	public void Init(Vector3 _endPos) {
		// Until Init runs, moving is false and Update does nothing.
		endPos = _endPos;
		thisTransform = transform.GetComponent<RectTransform> ();
		startDistance = Vector3.Distance (thisTransform.position, endPos);
		iconColor = gameObject.GetComponent<Image> ().color;
		moving = true;
	}

}
