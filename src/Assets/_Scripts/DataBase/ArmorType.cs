// Armour slots in the order of the player's armour array and the pawn's materials.
public enum ArmorType {
    Helmet,
    Chestplate,
    Pants,
    Boots
}
