/*
 * An object that wears out: Strength starts at 100, and each NotifyLoseStrength call lowers it by
 * one.
 */
using UnityEngine;

[System.Serializable]
public class BaseBreakableObject : BaseObject {

    [SerializeField]
    protected int strength = 100;
    [SerializeField]
    protected int maxStrength = 100;

    public int Strength { get { return strength; } set { strength = value; } }
    public int MaxStrength { get { return maxStrength; } }

    public void NotifyLoseStrength() {
        Strength--;
    }
}
