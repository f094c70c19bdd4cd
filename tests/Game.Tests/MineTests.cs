using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The mine — dig, pick up, chests, hot bar, bonus abilities, camera.
public class MineTests
{
    const string HotSlot = "PlayerHUD(Clone)/Hot Inventory/Hot Inventory Slot ";
    const string Bonus = "PlayerHUD(Clone)/BonusAbility/";

    static Player Player { get { return GameManager.Instance.LocalPlayer; } }

    static BlockContainer At(Vector3 p)
    {
        // The first block within 0.1 of the point, or null when none is there.
        return Object.FindObjectsOfType<BlockContainer>().FirstOrDefault(b => Vector3.Distance(b.transform.position, p) < 0.1f);
    }

    // The front blocks (the camera looks at them straight on) of one kind, visible ones from the top row, hidden ones from
    // the rows the camera shows, left to right.
    internal static BlockContainer[] Front(string name, bool visible = true)
    {
        BlockContainer[] all = Object.FindObjectsOfType<BlockContainer>();
        // Positions where two blocks overlap are left out, so the first match found by position is
        // the one meant. Blocks with |x| under 6 stay on screen.
        return all.Where(b => b.transform.position.z == 0 && b.Block.ObjectName == name && (b.Visibility > 0) == visible
                              && (visible ? b.transform.position.y == 0 : b.transform.position.y > -6) && Mathf.Abs(b.transform.position.x) < 6
                              && all.Count(x => x.transform.position == b.transform.position) == 1)
            .OrderBy(b => b.transform.position.x).ToArray();
    }

    static bool Breakable(Vector3 p)
    {
        return At(p) != null && At(p).Block.CouldBreak;
    }

    internal static string Point(Vector3 p)
    {
        // The invariant culture keeps a decimal point, since a comma would not parse as one number
        // in a command.
        return string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}", p.x, p.y, p.z);
    }

    static int Count(string name)
    {
        // Counts stack sizes across both the inventory and the hot bar.
        return Player.Inventory.Concat(Player.HotInventory).Where(x => x != null && x.ObjectName == name).Sum(x => x.StackSize);
    }

    // Holding on a visible block digs it in its break time (the wrong tool takes longer), the drop falls and is taken
    // by the same touch, the tool loses strength; letting go for over 1 s resets the damage; a hidden block can't be dug.
    [Fact]
    public void HoldingDigsAVisibleBlockInItsBreakTime()
    {
        var game = TestGame.NewGame();
        BlockContainer dirt = Front("DirtBlock")[0];
        Vector3 p = dirt.transform.position;
        // One second is past half of the pickaxe's 1.5 s on dirt, but not enough to break it.
        game.Run("hold " + Point(p) + " 1");
        Assert.True(At(p) != null && dirt.BreakProgress > 0.5f);
        Assert.NotNull(GameObject.Find("Swap Canvas/BreakProgressBar(Clone)"));
        game.Run("wait 1.5", "hold " + Point(p) + " 1");
        Assert.NotNull(At(p));                              // pickaxe on dirt: 1.5 s, the damage was reset
        // 1 s plus 0.9 s is past 1.5 s, so this hold completes the dig.
        game.Run("hold " + Point(p) + " 0.9");
        Assert.Null(At(p));
        Assert.Equal(1, Count("DirtBlock"));
        // One dig costs the tool one strength: 100 becomes 99.
        Assert.Equal(99, ((BaseTool)Player.HotInventory[0]).Strength);

        BlockContainer hidden = Front("DirtBlock", false).Concat(Front("StoneBlock", false)).First();
        game.Run("hold " + Point(hidden.transform.position) + " 3");
        Assert.NotNull(At(hidden.transform.position));

        // A visibility set again while the last one still fades in goes to the new value.
        BlockContainer lit = Front("DirtBlock")[0];
        // The second value is set at once, before the fade towards 0 has run.
        lit.Visibility = 0f;
        lit.Visibility = 1f;
        game.Run("wait 1");
        Assert.Equal(1f, lit.Visibility);
    }

    static T Copy<T>(string path, int stack = 1) where T : BaseObject
    {
        T item = Object.Instantiate(Resources.Load<T>(path));
        item.StackSize = stack;
        return item;
    }

    // Tapping a drop puts it into the inventory onto its stack; with no room for it the drop stays.
    [Fact]
    public void TappingADropTakesItOntoItsStackUnlessThereIsNoRoom()
    {
        var game = TestGame.NewGame();
        for (int i = 0; i < Player.Inventory.Length; i++)
            Player.Inventory[i] = Copy<BaseObject>(i == 0 ? "Items/Blocks/DirtBlock" : "Items/Blocks/StoneBlock", 64);
        // Hot-bar slot 0 is skipped because it holds the pickaxe used to dig.
        for (int i = 1; i < Player.HotInventory.Length; i++)
            Player.HotInventory[i] = Copy<BaseObject>("Items/Blocks/StoneBlock", 64);
        Vector3 p = Front("DirtBlock")[0].transform.position;
        // 1.8 s exceeds the 1.5 s break time. The tap then tries to take the drop.
        game.Run("hold " + Point(p) + " 1.8", "tap " + Point(p));
        Assert.Null(At(p));
        PickUpContainer drop = Object.FindObjectsOfType<PickUpContainer>().Single(x => x.name == "DirtBlockPickUp(Clone)");
        Assert.Equal(64, Count("DirtBlock"));

        // Freeing room on the dirt stack makes the next tap succeed: 10 plus 1 is 11.
        Player.Inventory[0].StackSize = 10;
        game.Run("tap " + Point(p));
        // Unity's == reports the destroyed drop as null.
        Assert.True(drop == null);
        Assert.Equal(11, Count("DirtBlock"));
        Assert.NotNull(GameObject.Find("PlayerHUD(Clone)/MovingIcon(Clone)"));
    }

    // Digging a visible chest opens its menu (the first opening holds the artifact, counted on the top panel);
    // "take all" puts its items into the inventory; cancelling (confirmed) takes nothing; both remove the chest.
    [Fact]
    public void AChestOpensItsMenuAndTakeAllFillsTheInventory()
    {
        var game = TestGame.NewGame();
        BlockContainer[] dirt = Front("DirtBlock");
        ChestContainer[] chests = new ChestContainer[2];
        for (int i = 0; i < 2; i++)
        {
            Vector3 p = dirt[i].transform.position;
            // Removed immediately, so the old block isn't found at the chest's position later in
            // this frame.
            Object.DestroyImmediate(dirt[i].gameObject);
            chests[i] = (ChestContainer)Object.Instantiate(Resources.Load<BlockContainer>("Prefabs/Blocks/Chest"), p, Quaternion.identity);
            chests[i].OnPlace();
        }
        game.Run("wait 1", "hold " + Point(chests[0].transform.position) + " 0.3");
        Assert.NotNull(GameObject.Find("ChestMenu(Clone)"));
        Assert.Equal(1, Player.CountOfArtifacts);
        Assert.NotNull(GameObject.Find("TopPanel(Clone)/ArtifactsSet/Artifact0"));
        BaseObject[] items = chests[0].ChestItems.Where(x => x != null && x.ObjectID != 200).ToArray();
        Assert.Single(chests[0].ChestItems, x => x != null && x.ObjectID == 200);

        game.Run("click ChestMenu(Clone)/TakeAllButton", "wait 0.5");
        Assert.True(chests[0] == null);
        Assert.Null(GameObject.Find("ChestMenu(Clone)"));
        foreach (BaseObject item in items)
            Assert.Equal(items.Where(x => x.Equals(item)).Sum(x => x.StackSize), Count(item.ObjectName));
        int held = Player.Inventory.Concat(Player.HotInventory).Where(x => x != null).Sum(x => x.StackSize);

        game.Run("hold " + Point(chests[1].transform.position) + " 0.3");
        // The second chest's opening adds no artifact.
        Assert.Equal(1, Player.CountOfArtifacts);
        game.Run("click ChestMenu(Clone)/CloseButton", "click ChestMenu(Clone)/ConfirmationWindow/YesButton", "wait 0.5");
        Assert.True(chests[1] == null);
        Assert.Equal(held, Player.Inventory.Concat(Player.HotInventory).Where(x => x != null).Sum(x => x.StackSize));
    }

    // A selected hot-bar slot digs with its item: a shovel digs dirt faster than the pickaxe, an empty slot is the bare hand.
    [Fact]
    public void TheSelectedHotBarSlotDigsWithItsItem()
    {
        var game = TestGame.NewGame();
        Player.HotInventory[1] = Copy<BaseTool>("Items/Tools/WoodenShovel");
        Player.PlayerHUD.AddHotInventoryUI(1);
        BlockContainer[] dirt = Front("DirtBlock");
        // A 1 s hold is enough for the shovel on dirt, but not for the pickaxe.
        game.Run("click \"" + HotSlot + "1\"", "hold " + Point(dirt[0].transform.position) + " 1");
        Assert.Null(At(dirt[0].transform.position));
        Assert.Equal(99, ((BaseTool)Player.HotInventory[1]).Strength);

        // Slot 2 is empty, so this digs by hand: more than 1 s, at most 1.8 s in all.
        game.Run("click \"" + HotSlot + "2\"", "hold " + Point(dirt[1].transform.position) + " 1");
        Assert.NotNull(At(dirt[1].transform.position));
        game.Run("hold " + Point(dirt[1].transform.position) + " 0.8");
        Assert.Null(At(dirt[1].transform.position));
        Assert.Equal(2, Count("DirtBlock"));
        // The unused pickaxe keeps its full 100 strength.
        Assert.Equal(100, ((BaseTool)Player.HotInventory[0]).Strength);
    }

    // Digging fills the bonus meter; only when full is the main button there, and its abilities place the bonus block
    // (TNT) through the block placer beside a tapped block, also right after a dig: the bomb destroys a line of blocks
    // through it, then the TNT explodes (chests kept); the light gives its neighbours the magic torch's light, the radar
    // marks the chests around.
    [Fact]
    public void AFullBonusMeterPlacesBombLightAndRadar()
    {
        var game = TestGame.NewGame();
        BonusAbility bonus = Player.PlayerHUD.bonusAbilityScript;
        // The main button isn't there until the meter is full, so the click fails to find it and
        // throws.
        Assert.Throws<System.ArgumentException>(() => game.Run("click " + Bonus + "MainButton"));
        // The bomb needs a breakable right neighbour that isn't a furnace. At least two breakable
        // blocks in the row below leave empty spots for the later abilities.
        BlockContainer dirt = Front("DirtBlock").Concat(Front("StoneBlock")).First(x => Breakable(x.transform.position + Vector3.right) && !(At(x.transform.position + Vector3.right) is FurnaceContainer)
            && Enumerable.Range(0, 4).Count(i => Breakable(x.transform.position + new Vector3(i, -1, 0))) >= 2);
        Vector3 free = dirt.transform.position;
        game.Run("hold " + Point(free) + " 1.8");
        Assert.True(GameObject.Find(Bonus + "Sector0/Green").GetComponent<Image>().fillAmount > 0);
        game.Run("wait 1.5");
        BaseBlock stone = Resources.Load<BaseBlock>("Items/Blocks/StoneBlock");
        Vector3[] spots = new Vector3[3];
        for (int ability = 1; ability <= 3; ability++)
        {
            // Each call feeds the meter as a dug stone until all marks are on.
            while (!bonus.allMarksIsON)
                bonus.DiggedBlock(stone);
            // Ability 2 reuses spots[0] and ability 3 reuses spots[1].
            Vector3 spot = ability == 1 ? free : spots[ability - 2];
            if (ability == 3)
                Object.Instantiate(Resources.Load<BlockContainer>("Prefabs/Blocks/Chest"), spots[0], Quaternion.identity);
            if (ability == 1)
            {
                // 0.4 s starts a dig without finishing it, so the ability is used mid-dig.
                game.Run("hold " + Point(spot + Vector3.right) + " 0.4");
                Assert.NotNull(GameObject.Find("Swap Canvas/BreakProgressBar(Clone)"));
            }
            game.Run("wait 0.1", "click " + Bonus + "MainButton");
            if (ability > 1)
                game.Run("click " + Bonus + "BonusButtons/Ability" + ability);
            // The bomb is placed left of the tapped right neighbour, which is the free spot. The
            // others are placed up from the block below.
            game.Run("tap " + Point(ability == 1 ? spot + Vector3.right : spot + Vector3.down),
                     "click \"Swap Canvas/BlockPlacer(Clone)/" + (ability == 1 ? "Left" : "Up") + "\"");
            Assert.False(bonus.allMarksIsON);
            Assert.True(Player.CanBreak);
            Assert.Null(GameObject.Find("Swap Canvas/BlockPlacer(Clone)"));
            if (ability == 1)
            {
                BlockContainer tnt = At(spot);
                Assert.Equal("TNT", tnt.Block.ObjectName);
                // A chest standing in front of the TNT must survive the blast.
                BlockContainer chest = Object.Instantiate(Resources.Load<BlockContainer>("Prefabs/Blocks/Chest"), spot + Vector3.back, Quaternion.identity);
                game.Run("wait 1");
                Assert.True(tnt != null);
                Vector3[] line = { spot + Vector3.right, spot + Vector3.right * 2, spot + Vector3.right * 3 };
                Assert.All(line, p => Assert.True(At(p) == null || At(p).Block.ObjectID == 18 || At(p).Block.ObjectID == 16));
                Assert.NotEmpty(Object.FindObjectsOfType<PickUpContainer>());   // blocks blown up drop their pick-ups
                // 2.1 s after placement the TNT itself has exploded.
                game.Run("wait 1.1");
                Assert.True(tnt == null && chest != null);
                Assert.All(Object.FindObjectsOfType<BlockContainer>().Where(b => Vector3.Distance(b.transform.position, spot) <= 1),
                           b => Assert.True(b is ChestContainer || !b.Block.CouldBreak));
                // A 5 by 4 grid around the spot, x from -2 to 2 and y from 0 to -3. For example, i
                // = 7 gives (0, -1). Only empty cells with a breakable block below are kept.
                spots = Enumerable.Range(0, 20).Select(i => spot + new Vector3(i % 5 - 2, -(i / 5), 0))
                    .Where(p => At(p) == null && Breakable(p + Vector3.down)).ToArray();
                foreach (Vector3 p in spots.Concat(spots))
                    game.Run("tap " + Point(p));
            }
            else if (ability == 2)
            {
                Assert.Null(At(spot));
                game.Run("wait 1.5");
                // The neighbour lit by the placed light ends at a visibility between 0.5 and 0.7.
                Assert.InRange(At(spot + Vector3.down).Visibility, 0.5f, 0.7f);
            }
            else
            {
                Assert.NotNull(GameObject.Find("ChestMark(Clone)"));
                game.Run("wait 1");
                Assert.Null(At(spot));
                Assert.NotNull(GameObject.Find("LocatorWave(Clone)"));
            }
        }
    }

    // A swipe pans the camera against the finger, kept within the mine (x within ±8, y from 0 down to -36); a pinch zooms.
    [Fact]
    public void DraggingPansTheCameraWithinTheMine()
    {
        var game = TestGame.NewGame();
        Transform camera = Camera.main.transform;
        // The finger moves left 0.5 and the camera moves right, against it.
        game.Run("drag 0.5 -1 0 0 -1 0");
        Assert.InRange(camera.position.x, 1, 2);
        Assert.Equal(0, camera.position.y);
        Assert.Equal(-10, camera.position.z);
        for (int i = 0; i < 8; i++)
            game.Run("drag 6 3 0 -6 -3 0");
        Assert.Equal(new Vector3(8, 0, -10), camera.position);
        for (int i = 0; i < 20; i++)
            game.Run("drag 0 -4 0 0 4 0");
        // Finger movements upward take the camera down to the lower bound of -36.
        Assert.Equal(-36, camera.position.y);

        game.Run("pinch 50");
        Assert.InRange(Camera.main.fieldOfView, 51, 64);
        game.Run("hold 8 -36 0 1", "pinch 1000");        // a pinch right after a dig's hold
        // The field of view is clamped to the range 50 to 65.
        Assert.Equal(50, Camera.main.fieldOfView);
        game.Run("pinch -1000");
        Assert.Equal(65, Camera.main.fieldOfView);
    }

    // Host: a server folder of "-" runs offline (the side menu's battle is refused); show prints a world object's position
    // and a filled image's value; "name#n" names the n-th of same-named siblings.
    [Fact]
    public void TheHostRunsOfflineAndShowsWhereTheBlocksAre()
    {
        var game = TestGame.NewGame(serverFolder: "-");
        game.Run("click \"PlayerHUD(Clone)/SideMenu/BattleButton\"");
        Assert.Equal("Нет доступа к серверу. Провести тренировку?", GameObject.Find("PlayerHUD(Clone)/NotificationWindow/Text").GetComponent<Text>().text);

        var output = new System.IO.StringWriter();
        // Console output is captured for the show command and restored right after.
        System.IO.TextWriter console = System.Console.Out;
        System.Console.SetOut(output);
        // #2 counts from one and selects the second same-named sibling, matching ElementAt(1).
        game.Run("show Mine0(Clone)/StoneBlock(Clone)#2", "show " + Bonus + "Sector0");
        System.Console.SetOut(console);
        Transform second = GameObject.Find("Mine0(Clone)").transform.Cast<Transform>().Where(t => t.name == "StoneBlock(Clone)").ElementAt(1);
        Assert.Contains("StoneBlock(Clone) at " + Point(second.position) + "\n", output.ToString());
        Assert.Contains("Green fill 0\n", output.ToString());
    }
}
