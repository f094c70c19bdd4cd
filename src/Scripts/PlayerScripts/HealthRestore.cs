/*
 * Pays out a fixed amount of health over a time span, one clipped slice per call, until the span
 * is used up.
 */
using UnityEngine;

// Health restored over time after eating (PlayerStats.RestoreHealth).
[System.Serializable]
public class HealthRestore {

    [SerializeField]
    private float restoreAmount;
    [SerializeField]
    private float restoreTime;
    [SerializeField]
    private float passedTime;

    public HealthRestore(float _restoreAmount, float _restoreTime) {
        restoreAmount = _restoreAmount;
        // The floor keeps the division below from dividing by zero.
        restoreTime = Mathf.Max(_restoreTime, 0.01f);
    }

    public float RestoreAmount { get { return restoreAmount; } }

    public bool ShouldDestroy { get { return passedTime >= restoreTime; } }

    public float GetHealthRestorePerTime(float timeDelta) {
        // Example: 30 over 3 s with a delta of 1 gives 10 per call; the last slice is clipped, so
        // the sum is exactly 30.
        float time = Mathf.Min(timeDelta, restoreTime - passedTime);
        passedTime += time;
        return restoreAmount * time / restoreTime;
    }
}
