/*
 * An armour item: the slot it fits, its armour points and the texture it shows, added to breakable
 * strength.
 */
using UnityEngine;

[System.Serializable]
public class BaseArmor : BaseBreakableObject {

    [SerializeField]
    private ArmorType type;
    [SerializeField]
    private int armor;
    [SerializeField]
    private Texture armorTexture;

    public ArmorType Type { get { return type; } }
    public int Armor { get { return armor; } }
    public Texture ArmorTexture { get { return armorTexture; } }
}
