/*
 * Breakable item with a material and a tool type. When used on a raycast hit, it passes itself to
 * the hit object's damage handler.
 */
using UnityEngine;

[System.Serializable]
public class BaseTool : BaseBreakableObject {

    [SerializeField]
    private ToolMaterial material;
    [SerializeField]
    private ToolType type;

    public ToolMaterial Material { get { return material; } }
    public ToolType Type { get { return type; } }

    /// <summary>
    /// Returns false if the ray hit nothing or the object has no IDamagable component; otherwise
    /// the target's TakeDamage result decides.
    /// </summary>
    public override bool Use(RaycastHit hit) {
        if(hit.transform != null) {
            IDamagable damagable = (IDamagable)hit.transform.GetComponent(typeof(IDamagable));
            if(damagable != null) {
                return damagable.TakeDamage(this);
            }
        }
        return false;
    }

    public void RestoreSaveStrength(int _strength) {
        Strength = _strength;
    }

    public override string ToString() {
        return string.Format("Tool Name = {0}; ID = {1}; Strength = {2}", ObjectName, ObjectID, Strength);
    }
}
