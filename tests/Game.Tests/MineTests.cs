using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// B: the mine — dig, pick up, chests, hot bar, bonus abilities, camera (J5–J10).
public class MineTests
{
    const string HotSlot = "PlayerHUD(Clone)/Hot Inventory/Hot Inventory Slot ";
    const string Bonus = "PlayerHUD(Clone)/BonusAbility/";

    static Player Player { get { return GameManager.Instance.LocalPlayer; } }

    static BlockContainer At(Vector3 p)
    {
        return Object.FindObjectsOfType<BlockContainer>().FirstOrDefault(b => Vector3.Distance(b.transform.position, p) < 0.1f);
    }

    // The front blocks of the top row (the camera looks at them straight on), left to right, of one kind.
    static BlockContainer[] Front(string name, bool visible = true)
    {
        return Object.FindObjectsOfType<BlockContainer>()
            .Where(b => b.transform.position.z == 0 && b.Block.ObjectName == name && (b.Visibility > 0) == visible
                        && b.transform.position.x > -6 && b.transform.position.x < 6)
            .OrderBy(b => b.transform.position.x).ToArray();
    }

    static string Point(Vector3 p)
    {
        return string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}", p.x, p.y, p.z);
    }

    static int Count(string name)
    {
        return Player.Inventory.Concat(Player.HotInventory).Where(x => x != null && x.ObjectName == name).Sum(x => x.StackSize);
    }

    // J5: holding on a visible block digs it in its break time (the wrong tool takes longer), the drop falls and is taken
    // by the same touch, the tool loses strength; letting go for over 1 s resets the damage; a hidden block can't be dug.
    [Fact]
    public void HoldingDigsAVisibleBlockInItsBreakTime()
    {
        var game = TestGame.NewGame();
        BlockContainer dirt = Front("DirtBlock")[0];
        Vector3 p = dirt.transform.position;
        game.Run("hold " + Point(p) + " 1");
        Assert.True(At(p) != null && dirt.BreakProgress > 0.5f);
        Assert.NotNull(GameObject.Find("Swap Canvas/BreakProgressBar(Clone)"));
        game.Run("wait 1.5", "hold " + Point(p) + " 1");
        Assert.NotNull(At(p));                              // pickaxe on dirt: 1.5 s, the damage was reset
        game.Run("hold " + Point(p) + " 0.9");
        Assert.Null(At(p));
        Assert.Equal(1, Count("DirtBlock"));
        Assert.Equal(99, ((BaseTool)Player.HotInventory[0]).Strength);

        BlockContainer hidden = Front("DirtBlock", false).Concat(Front("StoneBlock", false)).First();
        game.Run("hold " + Point(hidden.transform.position) + " 3");
        Assert.NotNull(At(hidden.transform.position));
    }
}
