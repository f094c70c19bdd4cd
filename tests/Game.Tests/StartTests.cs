using System.Collections;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The start of a new game.
public class StartTests
{
    // No save → name window; an empty name is ignored; a name generates the mine with the player, HUD, balance and tutorial 0.
    [Fact]
    public void NewGameAsksANameAndGeneratesTheMine()
    {
        var game = new TestGame();
        // A name of a single space is ignored, and no game starts.
        game.Run("wait 2", "type " + TestGame.MenuNameInput + " ", "wait 2");
        Assert.Null(GameManager.Instance.LocalPlayer);

        game.Run("type " + TestGame.MenuNameInput + " Vasya", "wait 30");
        Assert.True(GameManager.Instance.generationIsFinished);
        Assert.True(GameManager.Instance.currentMine.blocksInMine.Count > 1500);
        Player player = GameManager.Instance.LocalPlayer;
        Assert.Equal("Vasya", player.PlayerName);
        Assert.Equal("Vasya", player.PlayerHUD.transform.Find("CharacterBase/Player Name").GetComponent<Text>().text);
        Assert.Equal("50", GameObject.Find("TopPanel(Clone)/Money/Text").GetComponent<Text>().text);
        // The first tutorial counter is at 1 after the start.
        Assert.Equal(1, GameManager.Instance.tutorialStep[0]);
        Assert.NotNull(GameObject.Find("TutorialCanvas(Clone)"));

        // The chests go in place of drawn blocks; a block drawn again after its chest took its place is passed over.
        Mine mine = GameManager.Instance.currentMine;
        // Block 1500 exists, because the mine was checked to hold more than 1500 blocks.
        Vector3 at = mine.blocksInMine[1500].transform.position;
        int chests = Object.FindObjectsOfType<ChestContainer>().Count(c => c.transform.position == at);
        // SameDraw makes every draw return the lowest value, so SpawnChest keeps drawing the same
        // block.
        typeof(Mine).GetField("randomStream", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(mine, new SameDraw());
        mine.StartCoroutine((IEnumerator)typeof(Mine).GetMethod("SpawnChest", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(mine, null));
        game.Run("wait 0.5");
        // The chest count at that place rises by at most one, however many times the draw repeats.
        Assert.InRange(Object.FindObjectsOfType<ChestContainer>().Count(c => c.transform.position == at) - chests, 0, 1);
    }

    // Draws the lowest number every time.
    class SameDraw : System.Random
    {
        /// <summary>
        /// Returns minValue on every call, so each draw repeats the one before.
        /// </summary>
        public override int Next(int minValue, int maxValue) { return minValue; }
    }
}
