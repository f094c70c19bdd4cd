// Where an inventory slot lives; the player's own slots come first, up to Craft.
public enum SlotLocation {
    Inventory,
    HotInventory,
    CraftGrid,
    Craft,
    CraftResult,
    Armor,
    Weapon,
    Chest,
    FurnaceResource,
    FurnaceFuel,
    FurnaceResult,
    SharpenItem,
    SharpenResult,
    ScrollInvetory,
    Brotherhood,
    BlacksmithShop,
    MarketChest,
    MarketDealerShop,
    MarketDealerBlackMarket,
    OreExcange
}
