using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Inventory, crafting and the furnace.
public class InventoryTests
{
    const string Hud = "PlayerHUD(Clone)/";
    const string Item = "/InventorySlotItem(Clone)";
    static string Inv(int i) => "\"" + Hud + "Inventory/Inventory Panel/Inventory Scroll/Inventory Slot " + i + "\"";
    static string Hot(int i) => "\"" + Hud + "Hot Inventory/Hot Inventory Slot " + i + "\"";
    static string Grid(int i) => "\"" + Hud + "Craft/Grid/Craft Slot " + i + "\"";
    /// <summary>
    /// Puts the item path inside the quotes: "\"…/Slot 0\"" becomes "\"…/Slot
    /// 0/InventorySlotItem(Clone)\"".
    /// </summary>
    static string In(string slot) => slot.TrimEnd('"') + Item + "\"";
    const string Result = Hud + "Craft/CraftResult";

    /// <summary>
    /// Read on every use, so it follows the player of the current game.
    /// </summary>
    static Player player => GameManager.Instance.LocalPlayer;

    // A new game with the inventory open and these items picked up (count of each ID), in that order.
    static TestGame Open(params (int id, int count)[] items)
    {
        var game = TestGame.NewGame();
        foreach (var (id, count) in items)
        {
            // A copy, so setting StackSize leaves the loaded resource untouched.
            BaseObject item = Object.Instantiate(BaseObjectResources.GetObjectByID(id));
            item.StackSize = count;
            Assert.True(player.AddNewItem(item));
        }
        game.Run("click " + Hud + "InventoryButton");
        return game;
    }

    // Drags move to an empty slot, swap two items, stack the same ID, and a drop on the craft result is refused.
    [Fact]
    public void DraggingMovesSwapsAndStacks()
    {
        var game = Open((2, 5), (3, 4));
        BaseObject stone = player.Inventory[0], coal = player.Inventory[1];
        // Dropped on the slot, not on an item, so the stone moves to the empty slot 5.
        game.Run("drag " + In(Inv(0)) + " " + Inv(5));
        Assert.Null(player.Inventory[0]);
        Assert.Same(stone, player.Inventory[5]);
        // An item of another ID is swapped, not stacked.
        game.Run("drag " + In(Inv(5)) + " " + In(Inv(1)));
        Assert.Same(coal, player.Inventory[5]);
        Assert.Same(stone, player.Inventory[1]);
        game.Run("drag " + In(Inv(1)) + " " + Hot(2), "drag " + In(Inv(5)) + " " + Grid(0));
        Assert.Same(stone, player.HotInventory[2]);
        Assert.Equal(3, player.CraftController.craftGrid[0].ObjectID);
        // The drop on the craft result is refused, and the grid keeps its 4 coal.
        game.Run("drag " + In(Grid(0)) + " " + Result);
        Assert.Equal(4, player.CraftController.craftGrid[0].StackSize);

        BaseObject more = Object.Instantiate(BaseObjectResources.GetObjectByID(2));
        more.StackSize = 62;
        // Goes to the first empty slot, 0. Dropped on the hot stone: 5 + 62 = 67, the stack caps
        // at 64, and 3 stay behind.
        player.AddNewItemAtNull(more);
        game.Run("drag " + In(Inv(0)) + " " + In(Hot(2)));
        Assert.Equal(64, player.HotInventory[2].StackSize);
        Assert.Equal(3, player.Inventory[0].StackSize);
        Assert.Equal("3", GameObject.Find(Inv(0).Trim('"') + Item + "/Counter").GetComponent<Text>().text);
    }

    // A long press opens the divider, whose slider picks the part put into a free slot; a double tap starts
    // the multi-tap division, one item per tap on an empty slot, until the frame is tapped.
    [Fact]
    public void LongPressAndMultiTapSplitAStack()
    {
        var game = Open((2, 10));
        // The slider's 3 go to the first free slot, 1, and 10 − 3 = 7 stay.
        game.Run("hold " + Inv(0) + " 1.5", "type " + Hud + "ItemDivider(Clone)/Slider 3", "click " + Hud + "ItemDivider(Clone)/ApplyButton");
        Assert.Equal(7, player.Inventory[0].StackSize);
        Assert.Equal(3, player.Inventory[1].StackSize);
        Assert.Null(GameObject.Find(Hud + "ItemDivider(Clone)"));

        // The double tap on slot 0 starts the division. Two taps on slot 4 and one on grid cell 2
        // take 3, leaving 7 − 3 = 4.
        game.Run("click " + Inv(0), "click " + Inv(0), "click " + Inv(4), "click " + Inv(4), "click " + Grid(2));
        Assert.Equal(4, player.Inventory[0].StackSize);
        Assert.Equal(2, player.Inventory[4].StackSize);
        Assert.Equal(1, player.CraftController.craftGrid[2].StackSize);
        // Tapping the frame ends the mode, so the next tap on empty slot 6 puts nothing there.
        game.Run("click " + Hud + "MultiTapFrame(Clone)", "click " + Inv(6));
        Assert.Null(player.Inventory[6]);
        Assert.False(player.PlayerHUD.multiTapDividing);

        // The last free slot filled from the hot bar while the divider is open: applying it keeps the whole stack.
        while (player.Inventory.Count(i => i == null) > 1)
            player.AddNewItemAtNull(Object.Instantiate(BaseObjectResources.GetObjectByID(41)));
        // While the divider is open, the hot slot 0 item takes the last free slot. The divided
        // part then has nowhere to go, so slot 0 keeps its 4.
        game.Run("hold " + Inv(0) + " 1.5", "drag " + In(Hot(0)) + " " + Inv(System.Array.FindIndex(player.Inventory, i => i == null)),
            "type " + Hud + "ItemDivider(Clone)/Slider 3", "click " + Hud + "ItemDivider(Clone)/ApplyButton");
        Assert.Equal(4, player.Inventory[0].StackSize);
    }

    // An item dragged out of the slots asks for confirmation; refused it stays, accepted it is thrown away.
    [Fact]
    public void DraggingOutThrowsAwayAfterConfirmation()
    {
        var game = Open((3, 4));
        // CloseAllWindows lies outside the slots, so the drop asks to throw the item away. Discard
        // keeps it.
        game.Run("drag " + In(Inv(0)) + " " + Hud + "CloseAllWindows", "click " + Hud + "NotificationWindow/DiscardButton");
        Assert.Equal(4, player.Inventory[0].StackSize);
        game.Run("drag " + In(Inv(0)) + " " + Hud + "CloseAllWindows");
        Assert.Equal("Вы точно хотите выбросить предмет?", GameObject.Find(Hud + "NotificationWindow/Text").GetComponent<Text>().text);
        game.Run("click " + Hud + "NotificationWindow/AcceptButton");
        Assert.Null(player.Inventory[0]);
        Assert.Null(GameObject.Find(In(Inv(0)).Trim('"')));
        Assert.Null(GameObject.Find(Hud + "NotificationWindow"));
    }

    // A tap shows the item's description; a double tap on a weapon its details.
    [Fact]
    public void TapDescribesAndDoubleTapDetailsAWeapon()
    {
        var game = Open((3, 4), (41, 1));
        game.Run("click " + Inv(0));
        Assert.Equal("Уголь", GameObject.Find(Hud + "ItemDescription/Panel/Name").GetComponent<Text>().text);
        Assert.Null(GameObject.Find(Hud + "DetailedItemInfo"));
        game.Run("click " + Inv(1), "click " + Inv(1));
        Assert.Equal("Железный меч", GameObject.Find(Hud + "ItemDescription/Panel/Name").GetComponent<Text>().text);
        Assert.Equal("Урон: 8", GameObject.Find(Hud + "DetailedItemInfo/ArmorDamage").GetComponent<Text>().text);
        Assert.Contains(GameObject.Find(Hud + "DetailedItemInfo/Description").transform.Cast<Transform>(),
            t => t.Find("Text") != null && t.Find("Text").GetComponent<Text>().text == "+2 к силе.");
        // This line has no assert: it passes as long as the taps do not throw.
        game.Run("click " + Inv(5), "click " + Inv(5));  // a double tap on an empty slot does nothing
    }

    // Ingredients laid out as a recipe show the result; dragging it takes one and uses one of each,
    // a double tap takes all that can be made. A recipe ending in an ID ending in 0 (40/0/40) is found too.
    [Fact]
    public void CraftingTakesOneOrAll()
    {
        var game = Open((40, 1), (2, 3));
        for (int i = 0; i < 4; i++)
            player.AddNewItemAtNull(Object.Instantiate(player.Inventory[i < 3 ? 1 : 0]));
        int[] cells = { 0, 1, 5, 6 };
        game.Run(cells.Select((cell, i) => "drag " + In(Inv(i + 1)) + " " + Grid(cell)).ToArray());
        Assert.Equal(7, GameObject.Find(Result + Item).GetComponent<InventorySlotItem>().Object.ObjectID);
        game.Run("drag " + Result + Item + " " + Hot(3));
        Assert.Equal(7, player.HotInventory[3].ObjectID);
        // Taking one result uses one stone from each cell: 3 − 1 = 2.
        Assert.All(cells, cell => Assert.Equal(2, player.CraftController.craftGrid[cell].StackSize));
        game.Run("click " + Result, "click " + Result);
        // The double tap takes the 2 more that the cells allow, giving 1 + 2 = 3. The cells empty.
        Assert.Equal(3, player.HotInventory[3].StackSize);
        Assert.All(cells, cell => Assert.True(player.CraftController.craftGrid[cell] == null));
        Assert.Null(GameObject.Find(Result + Item));
        // The wait keeps these taps from joining the earlier pair, and on the empty result they
        // must not throw.
        game.Run("wait 1", "click " + Result, "click " + Result);

        game.Run("drag " + In(Inv(0)) + " " + Grid(7), "drag " + In(Inv(5)) + " " + Grid(12));
        Assert.Equal(41, GameObject.Find(Result + Item).GetComponent<InventorySlotItem>().Object.ObjectID);
        // With no room left, a double tap on the result takes nothing and uses no ingredient.
        while (player.AddNewItem(Object.Instantiate(BaseObjectResources.GetObjectByID(41)))) { }
        game.Run("wait 1", "click " + Result, "click " + Result);
        Assert.Equal(1, player.CraftController.craftGrid[7].StackSize);
    }

    // Digging a furnace opens it; ore and coal bake an ingot per 5 s while both last; the result is
    // taken; the furnace doesn't break while not empty; the big button closes it.
    [Fact]
    public void FurnaceBakesWhileOreAndFuelLast()
    {
        var game = Open((4, 3), (3, 2));
        game.Run("click " + Hud + "Tabs/BigButtonPanel");
        // The mine differs on every run, and in some no furnace can be dug to: one stands in the top row in front, in view.
        BlockContainer block = MineTests.Front("DirtBlock")[0];
        Vector3 at = block.transform.position;
        // Destroyed at once rather than at the end of the frame, so the furnace takes the spot
        // alone.
        Object.DestroyImmediate(block.gameObject);
        var furnace = (FurnaceContainer)Object.Instantiate(Resources.Load<BlockContainer>("Prefabs/Blocks/Furnace"), at, Quaternion.identity);
        furnace.OnPlace();
        game.Run("tap " + MineTests.Point(at) + " 0.13");
        Assert.Same(furnace, FurnaceContainer.LastSelectedFurnace);
        const string Slots = "FurnaceCanvas(Clone)/Furnace/";
        // 3 ore and 2 coal, with one ingot per 5 s, so one is done after 5.2 s.
        game.Run("drag " + In(Inv(0)) + " " + Slots + "Resource", "drag " + In(Inv(1)) + " " + Slots + "Fuel", "wait 5.2");
        Assert.Equal(1, furnace.Result.StackSize);
        Assert.Equal(40, furnace.Result.ObjectID);
        game.Run("wait 5");
        Assert.Equal(2, furnace.Result.StackSize);
        // Two bakes use both coal, so baking stops with 1 ore left.
        Assert.True(furnace.Fuel == null);
        Assert.Equal(1, furnace.Resource.StackSize);
        Assert.False(furnace.IsWorking);
        // The ore still in the furnace keeps the break button from breaking it.
        game.Run("drag " + Slots + "Result" + Item + " " + Inv(5), "click FurnaceCanvas(Clone)/BreakButton");
        Assert.Equal(2, player.Inventory[5].StackSize);
        Assert.True(furnace.Result == null);
        // Unity's != is false for a destroyed object, so this checks that the furnace was not
        // broken.
        Assert.True(furnace != null);
        // The ore taken out while it bakes stops the bake: nothing is made, the coal stays; put back, it bakes anew.
        BaseObject coal = Object.Instantiate(BaseObjectResources.GetObjectByID(3));
        coal.StackSize = 1;
        Assert.True(player.AddNewItem(coal));
        game.Run("drag " + In(Inv(System.Array.IndexOf(player.Inventory, coal))) + " " + Slots + "Fuel", "wait 2",
                 "drag " + Slots + "Resource" + Item + " " + Inv(6), "wait 4");
        Assert.True(furnace.Result == null);
        Assert.Equal(1, furnace.Fuel.StackSize);
        // The full 5.2 s are needed again, so the bake starts over from zero.
        game.Run("drag " + In(Inv(6)) + " " + Slots + "Resource", "wait 5.2");
        Assert.Equal(1, furnace.Result.StackSize);
        game.Run("click " + Hud + "Tabs/BigButtonPanel");
        Assert.Null(GameObject.Find("FurnaceCanvas(Clone)"));
        Assert.Null(FurnaceContainer.LastSelectedFurnace);
        Assert.False(player.PlayerHUD.IsInventoryActive);
    }
}
