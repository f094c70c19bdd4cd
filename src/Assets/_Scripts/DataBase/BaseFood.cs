/*
 * Food data: the amount it restores and its RestoreTime, which defaults to 1.
 */
using UnityEngine;

[System.Serializable]
public class BaseFood : BaseObject {

    [SerializeField]
    private float restoreAmount;
    [SerializeField]
    private float restoreTime = 1f;

    public float RestoreAmount { get { return restoreAmount; } }
    public float RestoreTime { get { return restoreTime; } }
}
