/*
 * Breakable item that holds damage, critical damage and a prefab for display.
 */
using UnityEngine;

[System.Serializable]
public class BaseWeapon : BaseBreakableObject {

    [SerializeField]
    protected int damage;
    [SerializeField]
    protected int criticalDamage;
    [SerializeField]
    protected GameObject weaponPrefab;

    [SerializeField]
    private int basicDamage = 1;
    public int Damage { get { return damage; } set { damage = value; } }
    public int BasicDamage { get { return basicDamage; } }
    /// <summary>
    /// Copies the serialized damage into basicDamage, so BasicDamage keeps the starting value after
    /// Damage changes; until this runs, it holds its serialized value, 1 by default.
    /// </summary>
    private void Start() {
        basicDamage = damage;
    }
    public int CriticalDamage { get { return criticalDamage; } }
    public GameObject WeaponPrefab { get { return weaponPrefab; } }

}
