using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Save, load and restart.
public class SaveTests
{
    const string SideMenu = "PlayerHUD(Clone)/SideMenu/";

    /// <summary>
    /// The save file inside this test's save folder. Every test here deletes, reads or replaces it
    /// to see what a single step wrote.
    /// </summary>
    static string SaveFile(TestGame game) { return Path.Combine(game.SaveFolder, "MyMineSave.sav"); }

    /// <summary>
    /// Counts the block containers under the current mine, so a count taken before a save can be
    /// compared with one taken after a load.
    /// </summary>
    static int MineBlocks() { return GameManager.Instance.currentMine.GetComponentsInChildren<BlockContainer>().Length; }

    // The side menu's save (and the app's pause) writes the dug mine, the player and the market; in battle saving is refused.
    [Fact]
    public void SideMenuSaveWritesMinePlayerAndMarket()
    {
        var game = TestGame.NewGame("Vasya");
        InterfaceTests.Dig(game, 6);
        // Deleting the file first means the checks below can only pass on what this click wrote.
        File.Delete(SaveFile(game));
        // The slider opens the side menu, and the one-second wait comes before the save button is
        // clicked.
        game.Run("click " + SideMenu + "SliderButton", "wait 1", "click " + SideMenu + "SaveButton");

        var save = SimpleJSON.JSON.Parse(File.ReadAllText(SaveFile(game)));
        Assert.Equal("Vasya", (string)save["SavedPlayer"]["SavedPlayerName"]);
        Assert.True(save["SavedPlayer"]["inventory"][0]["objects"][0]["stackSize"].AsInt > 0);
        // The saved blocks, summed over every blockParams entry, must match the blocks in the live
        // mine.
        Assert.Equal(MineBlocks(), CountBlocks(save["SavedMine"]["blockParams"]));

        File.Delete(SaveFile(game));
        game.Run("pause", "resume");
        Assert.True(File.Exists(SaveFile(game)));

        // A write that fails (a folder stands where the file goes) leaves the next save free to write.
        File.Delete(SaveFile(game));
        // A directory at the file's path makes the write throw.
        Directory.CreateDirectory(SaveFile(game));
        // ThrowsAny also accepts exceptions derived from UnauthorizedAccessException.
        Assert.ThrowsAny<UnauthorizedAccessException>(() => GameManager.Instance.TryToSaveGame());
        Directory.Delete(SaveFile(game));
        game.Run("pause", "resume");
        Assert.True(File.Exists(SaveFile(game)));

        File.Delete(SaveFile(game));
        // Setting State through reflection tests the refusal without fighting a battle.
        typeof(GameManager).GetProperty("State").SetValue(GameManager.Instance, GameState.Battle);
        GameManager.Instance.TryToSaveGame();
        Assert.False(File.Exists(SaveFile(game)));
    }

    // A save in the market, where the mine is inactive: the pause saves the purchase and the whole mine.
    [Fact]
    public void PauseInTheMarketSavesThePurchaseAndTheMine()
    {
        var game = TestGame.NewGame();
        int blocks = MineBlocks();
        GameManager.Instance.LocalPlayer.ChangePlayerBalance(1000);         // whatever the dealer's first item costs
        game.ToMarket();
        game.Run("click PlayerHUD(Clone)/MarketBanners/Dealer",
            "click \"PlayerHUD(Clone)/MarketCanvas/MarketItemsPanel/MarketScroll/Market Slot 0\"", "click PurchaseCanvas(Clone)/Window/AcceptButton", "pause");
        // Read right after the pause, this is the purchase the relaunch has to bring back.
        int bought = GameManager.Instance.LocalPlayer.Inventory[0].ObjectID;

        game.Relaunch();
        game.Run("wait 5");
        Assert.Equal(bought, GameManager.Instance.LocalPlayer.Inventory[0].ObjectID);
        Assert.Equal(blocks, MineBlocks());
    }

    /// <summary>
    /// Adds up the "block" arrays of every entry. An empty blockParams gives 0.
    /// </summary>
    static int CountBlocks(SimpleJSON.JSONNode blockParams)
    {
        int count = 0;
        for (int i = 0; i < blockParams.Count; i++)
            count += blockParams[i]["block"].Count;
        return count;
    }

    // Saved and quit, the next launch with the same save folder skips the name window and brings back
    // the name, the mine, the inventories, the balance, the market's state and the furnace, which baked meanwhile.
    [Fact]
    public void LaunchWithASaveRestoresTheGame()
    {
        var game = TestGame.NewGame("Vasya");
        InterfaceTests.Dig(game, 6);
        GameManager.Instance.LocalPlayer.ChangePlayerBalance(-20);
        MarketManager.Instance.WoodShopLevel = 2;
        Player before = GameManager.Instance.LocalPlayer;
        int blocks = MineBlocks();
        int dirt = before.Inventory[0].StackSize;
        int strength = ((BaseTool)before.HotInventory[0]).Strength;
        FurnaceContainer furnace = GameManager.Instance.currentMine.GetComponentInChildren<FurnaceContainer>();
        Vector3 furnacePlace = furnace.transform.position;
        // Three ores and three fuel, so the half minute below can bake at most three ingots.
        furnace.Resource = Stack(4, 3);
        furnace.Fuel = Stack(3, 3);
        // Another furnace holds stone as its result: it bakes no ingot onto it, nor meanwhile.
        FurnaceContainer other = GameManager.Instance.currentMine.GetComponentsInChildren<FurnaceContainer>()[1];
        Vector3 otherPlace = other.transform.position;
        other.Result = Stack(2, 1);
        other.Resource = Stack(4, 3);
        other.Fuel = Stack(3, 3);
        game.Run("click " + SideMenu + "SliderButton", "wait 1", "click " + SideMenu + "SaveButton", "quit");
        // Half a minute away: the furnace bakes meanwhile (5 s an ingot, 3 ores).
        string saved = File.ReadAllText(SaveFile(game));
        // Backdating only the quoted save time by 30 s makes the load count half a minute as
        // passed.
        File.WriteAllText(SaveFile(game), Regex.Replace(saved, "\"gameSaveTimeString\":\"[^\"]*\"",
            "\"gameSaveTimeString\":\"" + DateTime.Now.AddSeconds(-30) + "\""));

        game.Relaunch();
        game.Run("wait 5");
        // No name window means the save was loaded instead of a new game starting.
        Assert.Null(GameObject.Find(TestGame.MenuNameInput));
        Player player = GameManager.Instance.LocalPlayer;
        Assert.Equal("Vasya", player.PlayerName);
        Assert.Equal("Vasya", player.PlayerHUD.transform.Find("CharacterBase/Player Name").GetComponent<Text>().text);
        Assert.Equal(blocks, MineBlocks());
        Assert.Equal(before.Inventory[0].ObjectID, player.Inventory[0].ObjectID);
        Assert.Equal(dirt, player.Inventory[0].StackSize);
        Assert.Equal(strength, ((BaseTool)player.HotInventory[0]).Strength);
        // The starting 50 gold minus 20 leaves 30.
        Assert.Equal(30, player.Stats.GoldBalance);
        Assert.Equal("30", GameObject.Find("TopPanel(Clone)/Money/Text").GetComponent<Text>().text);
        Assert.Equal(2, MarketManager.Instance.WoodShopLevel);
        // The relaunch builds new objects, so each furnace is found again by its position.
        furnace = UnityEngine.Object.FindObjectsOfType<FurnaceContainer>().First(f => f.transform.position == furnacePlace);
        Assert.Equal(40, furnace.Result.ObjectID);
        // Thirty seconds at 5 s an ingot would make 6, but only 3 ores were loaded, so the result
        // is 3.
        Assert.Equal(3, furnace.Result.StackSize);
        other = UnityEngine.Object.FindObjectsOfType<FurnaceContainer>().First(f => f.transform.position == otherPlace);
        // The stone result stays as it was set: one of it, with no ingot added.
        Assert.Equal(2, other.Result.ObjectID);
        Assert.Equal(1, other.Result.StackSize);
        Assert.Null(GameObject.Find("TutorialCanvas(Clone)/CharacterWindow"));
    }

    // A save cut short: the launch starts a new game in a generated mine (which saves), one top panel, no loading screen left.
    [Fact]
    public void LaunchWithACutShortSaveStartsANewGame()
    {
        var game = new TestGame();
        // The JSON stops in the middle of a value, so the save cannot be parsed.
        File.WriteAllText(SaveFile(game), "{\"SavedMine\":{\"layersCount\":");
        game.Relaunch();
        // Up to 120 one-second steps, stopping as soon as generation finishes.
        for (int i = 0; i < 120 && !GameManager.Instance.generationIsFinished; i++)
            EngineHost.Run(1f);
        game.Run("wait 1");
        // More than 1500 blocks is the same bound the new-game test uses for a generated mine.
        Assert.True(GameManager.Instance.currentMine.blocksInMine.Count > 1500);
        Assert.Single(UnityEngine.Object.FindObjectsOfType<TopPanelUI>());
        Assert.Null(GameObject.Find("LoadingScreen(Clone)"));
        // Deleting the file and then pausing shows the new game writes its own save.
        File.Delete(SaveFile(game));
        game.Run("pause", "resume");
        Assert.True(File.Exists(SaveFile(game)));
    }

    static BaseObject Stack(int id, int count)
    {
        // Instantiate makes a copy, so setting StackSize leaves the loaded resource unchanged.
        BaseObject item = UnityEngine.Object.Instantiate(BaseObjectResources.GetObjectByID(id));
        item.StackSize = count;
        return item;
    }

    // Settings → game → new game → yes quits and deletes the save; the next launch asks a name.
    [Fact]
    public void RestartDeletesTheSaveAndTheNextLaunchAsksAName()
    {
        var game = TestGame.NewGame("Vasya");
        Assert.True(File.Exists(SaveFile(game)));
        game.Run("click TopPanel(Clone)/OptionsButton", "click PlayerHUD(Clone)/GameSettingsWindow/Tabs/GameTab",
            "click PlayerHUD(Clone)/GameSettingsWindow/GamePanel/NewGameButton", "click PlayerHUD(Clone)/GameRestartWindow/YesButton");
        // The yes button quits the app as well as deleting the save.
        Assert.True(game.Host.Quit);
        Assert.False(File.Exists(SaveFile(game)));

        game.Relaunch();
        game.Run("wait 2");
        Assert.NotNull(GameObject.Find(TestGame.MenuNameInput));
        // There is no local player until a name is typed.
        Assert.Null(GameManager.Instance.LocalPlayer);
    }
}
