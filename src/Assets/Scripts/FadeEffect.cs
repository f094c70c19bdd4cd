/*
 * Fades an Image's alpha in or out with smoothstep over duration seconds, using timer as the
 * position on that curve. FadeIn and FadeOut set the direction and enable Update, which disables
 * itself once timer leaves 0..duration. Finishing a fade-out also deactivates the object.
 */
using UnityEngine;
using UnityEngine.UI;

public class FadeEffect : MonoBehaviour {
	public bool initState;
	public float duration;

	private Image _image;
	private bool _state;
	private float timer;

	void Start () {
		_image = gameObject.GetComponent<Image> ();
		_state = initState;
		timer = _state ? duration : 0f;
		_image.color = new Color (1f, 1f, 1f, _state ? 1f : 0f);
		enabled = false;
	}

	void Update () {
		timer += _state ? Time.deltaTime : -Time.deltaTime;
		_image.color = new Color (1f, 1f, 1f, Mathf.SmoothStep (0f, 1f, timer / duration));
		if (timer > duration) {
			enabled = false;
		}
		if (timer < 0f) {
			enabled = false;
			gameObject.SetActive (false);
		}
	}

	public void FadeIn() {
		_state = true;
		enabled = true;
		gameObject.SetActive (true);
		if (timer < 0f)
			timer = 0f;
	}

	public void FadeOut() {
		_state = false;
		enabled = true;
		if (timer > duration)
			timer = duration;
	}
}
