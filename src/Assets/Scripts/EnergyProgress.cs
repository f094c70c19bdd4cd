/*
 * Shows energy reported by ScrollsManager as a fractional bar, an integer bar and an "n/10" label.
 * Start subscribes to EnergyUpped and EnergyFloatChanged, and OnDestroy unsubscribes.
 * FillFloatEnergy sets the fractional bar at once. FillEnergy restarts two coroutines: they set
 * the integer bar and the label, then play a three-phase pulse, each phase lasting _stepTime.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

public class EnergyProgress : MonoBehaviour {
	[SerializeField]
	private Transform _energyFloatProgress;
	[SerializeField]
	private Transform _energyIntProgress;
	[SerializeField]
	private Text _energyTextProgress;
	/// <summary>
	/// Length in seconds of each of the three pulse phases, so a full pulse takes about three times
	/// this (0.3 s by default).
	/// </summary>
	[SerializeField]
	private float _stepTime = 0.1f;

	private Coroutine fillIntEnergy;
	private Coroutine fillTextEnergy;
	private Vector3 _startTextScale;
	[SerializeField]
	private Vector3 _secondTextScale;
	[SerializeField]
	private Vector3 _thirdTextScale;
	/// <summary>
	/// Captured at Start together with _startTextScale, so the text pulse ends back at the label's
	/// original scale.
	/// </summary>
	private Vector3 _endTextScale;
	/// <summary>
	/// Offsets added to the bar's base x scale at the pulse peaks, not absolute scales.
	/// </summary>
	[SerializeField]
	private float secondIntScale;
	[SerializeField]
	private float thirdIntScale;

	private void Start()	{
		// The scale is captured before subscribing because the text coroutine reads these values.
		_endTextScale = _startTextScale = _energyTextProgress.transform.localScale;
    if (ScrollsManager.Instance == null) {
      Debug.LogError("Scrolls Manager instance is null!");
      return;
    }
		ScrollsManager.Instance.EnergyUpped += FillEnergy;
    ScrollsManager.Instance.EnergyFloatChanged += FillFloatEnergy;

    // The cast truncates: an EnergyFloat of 7.8 shows "7/10".
    FillEnergy((int)ScrollsManager.Instance.EnergyFloat);
	}

  private void OnDestroy() {
    if (ScrollsManager.Instance == null) {
      return;
    }
    ScrollsManager.Instance.EnergyUpped -= FillEnergy;
    ScrollsManager.Instance.EnergyFloatChanged -= FillFloatEnergy;
  }

  public void FillEnergy(int endEnergy) {
    // Running coroutines are stopped first so two pulses never write the same transforms at once.
    if (fillIntEnergy != null)
      StopCoroutine(fillIntEnergy);
    if (fillTextEnergy != null)
      StopCoroutine(fillTextEnergy);

    fillIntEnergy = StartCoroutine(FillEnergyCoroutine(endEnergy));
    fillTextEnergy = StartCoroutine(FillTextEnergyCoroutine(endEnergy));
  }

  public void FillFloatEnergy(float floatEnergy) {
    Vector3 lScale = _energyFloatProgress.localScale;
    // Ten energy fills the bar: 4.5 gives 0.45, and 12 is clamped to 1.
    lScale.x = Mathf.Clamp01(floatEnergy / 10.0f);
    _energyFloatProgress.localScale = lScale;
  }

	private IEnumerator FillTextEnergyCoroutine(int energy) {
		// The label is clamped to 0..10: 13 shows "10/10" and -2 shows "0/10".
		_energyTextProgress.text = Mathf.Clamp(energy,0,10).ToString() + "/10";
		_energyTextProgress.transform.localScale = _startTextScale;
		float nowStepTime = 0.0f;
		while (nowStepTime < _stepTime) {
			yield return null;
			nowStepTime += Time.deltaTime;
			Vector3 lScale = Vector3.Lerp(_startTextScale, _secondTextScale, nowStepTime / _stepTime);
			_energyTextProgress.transform.localScale = lScale;
		}
		// The last frame may stop short of or pass the target, so the scale snaps exactly to it
		// before the next phase.
		_energyTextProgress.transform.localScale = _secondTextScale;
		nowStepTime = 0.0f;
		while (nowStepTime < _stepTime) {
			yield return null;
			nowStepTime += Time.deltaTime;
			Vector3 lScale = Vector3.Lerp(_secondTextScale, _thirdTextScale, nowStepTime / _stepTime);
			_energyTextProgress.transform.localScale = lScale;
		}
		_energyTextProgress.transform.localScale = _thirdTextScale;
		nowStepTime = 0.0f;
		while (nowStepTime < _stepTime) {
			yield return null;
			nowStepTime += Time.deltaTime;
			Vector3 lScale = Vector3.Lerp(_thirdTextScale, _endTextScale, nowStepTime / _stepTime);
			_energyTextProgress.transform.localScale = lScale;
		}
		_energyTextProgress.transform.localScale = _endTextScale;
		yield break;
	}

	private IEnumerator FillEnergyCoroutine(int energy) {
		Vector3 lScale = _energyIntProgress.localScale;
		// The base width is energy/10, clamped. Example: 6 gives 0.6, and the pulse runs 0.6, then
		// 0.6+secondIntScale, then 0.6+thirdIntScale, then back to 0.6.
		float startScale = lScale.x = Mathf.Clamp01(energy / 10.0f);
		_energyIntProgress.localScale = lScale;

		float nowStepTime = 0.0f;
		while (nowStepTime < _stepTime){
			yield return null;
			nowStepTime += Time.deltaTime;
			float xScale = Mathf.Lerp(startScale, startScale + secondIntScale, nowStepTime / _stepTime);
			lScale.x = xScale;
			_energyIntProgress.localScale = lScale;
		}
		lScale.x = startScale + secondIntScale;
		_energyIntProgress.localScale = lScale;
		nowStepTime = 0.0f;
		while (nowStepTime < _stepTime) {
			yield return null;
			nowStepTime += Time.deltaTime;
			float xScale = Mathf.Lerp(startScale + secondIntScale, startScale + thirdIntScale, nowStepTime / _stepTime);
			lScale.x = xScale;
			_energyIntProgress.localScale = lScale;
		}
		lScale.x = startScale + thirdIntScale;
		_energyIntProgress.localScale = lScale;
		nowStepTime = 0.0f;
		while (nowStepTime < _stepTime) {
			yield return null;
			nowStepTime += Time.deltaTime;
			float xScale = Mathf.Lerp(startScale + thirdIntScale, startScale, nowStepTime / _stepTime);
			lScale.x = xScale;
			_energyIntProgress.localScale = lScale;
		}
		// The bar always settles at the base width, whatever the peak offsets are.
		lScale.x = startScale;
		_energyIntProgress.localScale = lScale;
		yield break;
	}
}
