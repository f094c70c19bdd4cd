using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Battles against a rival and the training bot, scrolls, battle attempts.
public class BattleTests
{
    const string BattleButton = "\"PlayerHUD(Clone)/SideMenu/BattleButton\"";
    const string Pre = "BattlePre(Clone)/";

    // A rival on the server: another save folder's game, uploaded with the given power.
    static string ServerWithRival(int power)
    {
        // Each call gets its own server folder, so tests never share players; the rival signs in
        // first there and becomes player 1.
        string server = Path.Combine(Path.GetTempPath(), "mine-tests", Guid.NewGuid().ToString("N"), "server");
        var rival = TestGame.NewGame("Rival", server);
        // Set before the save so the uploaded record carries this power.
        GameManager.Instance.LocalPlayer.Stats.Power = power;
        NetworkManager.Instance.SavePlayerData();
        rival.Run("wait 1", "quit");
        return server;
    }

    static float Fill(string path) => GameObject.Find(path).GetComponent<Image>().fillAmount;

    /// <summary>
    /// Counts the attempts the window shows: of the five icons Sword0..Sword4, those whose sprite
    /// is ActiveSword.
    /// </summary>
    static int ActiveSwords() =>
        Enumerable.Range(0, 5).Count(i => GameObject.Find(Pre + "SelectEnemySet/Attempts/Sword" + i).GetComponent<Image>().sprite.name == "ActiveSword");

    // No rival → the notification offers the bot; the fight runs to its end with no experience, wears the weapon and returns to the mine.
    [Fact]
    public void TrainingBotFightRunsToItsEndAndReturnsToTheMine()
    {
        var game = TestGame.NewGame();
        Player player = GameManager.Instance.LocalPlayer;
        // A copy, since wearing the loaded asset itself would change what later loads of the same
        // path return.
        player.Weapon = UnityEngine.Object.Instantiate(Resources.Load<BaseWeapon>("Items/Weapons/WoodenSword"));
        int strength = player.Weapon.Strength;
        // No rival was uploaded for this game, so the notification offers training instead.
        game.Run("click " + BattleButton, "wait 2");
        Assert.Equal("Противник не найден. Провести тренировку?",
            GameObject.Find("PlayerHUD(Clone)/NotificationWindow/Text").GetComponent<Text>().text);

        game.Run("click \"PlayerHUD(Clone)/NotificationWindow/AcceptButton\"", "wait 8");
        Assert.Equal(GameState.Battle, GameManager.Instance.State);
        Assert.Equal("Тренер", GameObject.Find("MainBattleCanvas/RightName").GetComponent<Text>().text);
        // Both fighters are pawns of their own; neither hangs under the Player object.
        Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<CombatPawn>().Count(p => p.transform.root.GetComponent<Player>() == null));
        Assert.False(GameManager.Instance.LocalPlayer.PlayerHUD.gameObject.activeSelf);

        // Up to 300 one-second steps; the loop stops as soon as the result window exists.
        for (int i = 0; i < 300 && GameObject.Find("BattleResult(Clone)") == null; i++)
            game.Run("wait 1");
        // The fight ended with a side at zero health, not on the loop's limit.
        Assert.True(Fill("MainBattleCanvas/LeftHealth") <= 0 || Fill("MainBattleCanvas/RightHealth") <= 0);
        // Training gives no experience, neither shown nor stored.
        Assert.Equal("0", GameObject.Find("BattleResult(Clone)/Experience").GetComponent<Text>().text);
        Assert.Equal(0, GameManager.Instance.LocalPlayer.Experience);
        // One fight wears the weapon by one point of strength.
        Assert.Equal(strength - 1, player.Weapon.Strength);
        // The bot is not a second Player.
        Assert.Single(UnityEngine.Object.FindObjectsOfType<Player>());

        game.Run("click \"BattleResult(Clone)/BackButton\"", "wait 3");
        Assert.Equal(GameState.Mine, GameManager.Instance.State);
        Assert.True(GameManager.Instance.LocalPlayer.PlayerHUD.gameObject.activeSelf);
    }

    // The training bot draws each of its stats from level 1 to the level given, both ends included.
    [Fact]
    public void BotStatsRunFromOneToTheGivenLevel()
    {
        // 200 draws of 3 stats give 600 values. If the 7 levels were equally likely, the chance of
        // never drawing level 1 (or 7) would be (6/7)^600, about 10^-40.
        var drawn = Enumerable.Range(0, 200).Select(i => PlayerStats.GetRandomStats(7)).SelectMany(s => new[] { s.Power, s.Dexterity, s.Intelligence });
        Assert.Equal(1, drawn.Min());
        Assert.Equal(7, drawn.Max());
    }

    // A strong rival on the server is listed (tutorial 4 on the first battle window), fought with its saved stats;
    // the loss costs 20 experience and the rival is told.
    [Fact]
    public void RivalFightUsesTheRivalsSaveAndGivesExperience()
    {
        // A rival of power 30 is expected to win, so the fight costs the player 20 experience.
        string server = ServerWithRival(30);
        var game = TestGame.NewGame("Vasya", server);
        // Starting at 40, the loss of 20 leaves the 20 checked below.
        GameManager.Instance.LocalPlayer.ApplyExperience(40);
        game.Run("click " + BattleButton, "wait 2");
        Assert.Equal("Rival", GameObject.Find(Pre + "SelectEnemySet/Enemies/Enemy0/Name").GetComponent<Text>().text);
        // Only one other player exists, so the second row stays blank.
        Assert.Equal("", GameObject.Find(Pre + "SelectEnemySet/Enemies/Enemy1/Name").GetComponent<Text>().text);
        Assert.Equal(1, GameManager.Instance.tutorialStep[4]);

        game.Run("click " + Pre + "SelectEnemySet/Enemies/Enemy0", "click " + Pre + "SelectEnemySet/BattleButton", "wait 5");
        Assert.False(CombatManager.Instance.battleWithBot);
        Assert.Equal("Rival", GameObject.Find("MainBattleCanvas/RightName").GetComponent<Text>().text);
        for (int i = 0; i < 300 && GameObject.Find("BattleResult(Clone)") == null; i++)
            game.Run("wait 1");

        Assert.Equal("-20", GameObject.Find("BattleResult(Clone)/Experience").GetComponent<Text>().text);
        Assert.Equal(20, GameManager.Instance.LocalPlayer.Experience);
        game.Run("wait 0.1");                               // the note reaches the server a frame after the result shows
        // The rival signed in first on this server, so its record is player1.json.
        string rivalRecord = File.ReadAllText(Path.Combine(server, "player1.json"));
        // A note is stored as [name, result, experience], and the bool result prints as "False".
        Assert.Contains("[\"Vasya\",\"False\",\"-20\"]", rivalRecord);
    }

    // Scrolls bought at the blacksmith; a chosen scroll leaves the inventory, becomes a battle button; casting spends
    // energy and deals the scroll's damage; the next battle window lists the scrolls left.
    [Fact]
    public void ChosenScrollIsCastInTheFight()
    {
        string server = ServerWithRival(1);
        var game = TestGame.NewGame("Vasya", server);
        Player player = GameManager.Instance.LocalPlayer;
        player.ChangePlayerBalance(350);                    // an Icicle (150) and two PetalStorms (100)
        string shop = "click PlayerHUD(Clone)/BlacksmithShop/BlacksmithPanel/BlacksmithScroll/BlacksmithSlot", buy = "click PurchaseCanvas(Clone)/Window/AcceptButton";
        game.ToMarket();
        // Slot 0 sells the Icicle and slot 2 the PetalStorm, bought twice; the last click goes
        // back to the mine.
        game.Run("click PlayerHUD(Clone)/MarketBanners/Blacksmith",
                 "click PlayerHUD(Clone)/Tabs/RightTab", shop + 0, buy, shop + 2, buy, shop + 2, buy, "click PlayerHUD(Clone)/SideMenu/MineMarketButton", "wait 5");
        game.Run("click " + BattleButton, "wait 2", "click " + Pre + "ScrollsTab");
        string slots = Pre + "PrepareScrollsSet/ScrollInventory/Inventory Panel/Inventory Scroll/";
        game.Run("click \"" + slots + "SCroll Inventory Slot 0/PreBattleSlotItem(Clone)\"");
        // 351 is the Icicle; the chosen scroll fills the first attack slot.
        Assert.Equal(351, GameObject.Find(Pre + "PrepareScrollsSet/BattleSlots/Attack1").GetComponentInChildren<InventorySlotItem>().Object.ObjectID);

        game.Run("click " + Pre + "EnemiesTab", "click " + Pre + "SelectEnemySet/Enemies/Enemy0", "click " + Pre + "SelectEnemySet/BattleButton");
        // Once the fight starts, the chosen scroll is gone from both inventories.
        Assert.DoesNotContain(player.Inventory.Concat(player.HotInventory), x => x != null && x.ObjectID == 351);
        // Waits past the countdown so the cast below takes effect.
        game.Run("wait 3.2");
        Scroll icicle = GameObject.Find("MainBattleCanvas/Scrolls").GetComponentsInChildren<Scroll>().Single();
        Assert.Equal(351, icicle.BaseScroll.ObjectID);
        float energy = ScrollsManager.Instance.EnergyFloat;
        // There must be more than the 3 energy the cast costs.
        Assert.True(energy > 5f);

        EngineHost.Click(icicle.gameObject);
        Assert.Equal(energy - 3f, ScrollsManager.Instance.EnergyFloat, 3);
        // 15 × 1.1 = 16.5 damage on a bar of 100 leaves a fill of 0.835.
        Assert.Equal(1f - 15f * 1.1f / 100f, Fill("MainBattleCanvas/RightHealth"), 3);

        for (int i = 0; i < 300 && GameObject.Find("BattleResult(Clone)") == null; i++)
            game.Run("wait 1");
        game.Run("click \"BattleResult(Clone)/BackButton\"", "wait 3", "click " + BattleButton, "wait 2", "click " + Pre + "ScrollsTab");
        // Only the two PetalStorms are left, because the Icicle was used up.
        Assert.Equal(new[] { "PetalStorm", "2 шт." }, GameObject.Find(Pre + "PrepareScrollsSet/ScrollInventory").GetComponentsInChildren<Text>().Select(t => t.text));
    }

    // Each scroll in two stacks (a divided stack): the window lists each scroll once with both stacks' copies and the chosen one
    // costs one copy; no scroll is cast during a fight's countdown; a defence scroll cast again while active lasts its full time again.
    [Fact]
    public void ScrollsInTwoStacksAndADefenceCastAgain()
    {
        var game = TestGame.NewGame("Vasya", ServerWithRival(30));
        Player player = GameManager.Instance.LocalPlayer;
        player.Stats.Power = 30;                            // a long fight
        // Alternating the ids keeps each scroll in two separate stacks.
        foreach (int id in new[] { 350, 351, 350, 351 })
            Assert.True(player.AddNewItemAtNull(UnityEngine.Object.Instantiate(Resources.Load<BaseObject>("MagicScrolls/" + id))));
        game.Run("click " + BattleButton, "wait 2", "click " + Pre + "ScrollsTab");
        Assert.Equal(new[] { "PetalStorm", "2 шт.", "Icicle", "2 шт." },
            GameObject.Find(Pre + "PrepareScrollsSet/ScrollInventory").GetComponentsInChildren<Text>().Select(t => t.text));
        Scroll petal = PetalFight(game);
        // Choosing PetalStorm took one of its two copies, and both Icicles remain.
        Assert.Equal(1, player.Inventory.Count(x => x != null && x.ObjectID == 350));
        Assert.Equal(2, player.Inventory.Count(x => x != null && x.ObjectID == 351));

        // Index 0 of this private array holds the active defence scroll; it is read by reflection.
        var defence = (BaseScroll[])typeof(CombatManager).GetField("activeDefenceScroll", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(CombatManager.Instance);
        // Waits up to 30 s for enough energy to cast PetalStorm twice.
        for (int i = 0; i < 30 && ScrollsManager.Instance.EnergyFloat < 8.5f; i++)
            game.Run("wait 1");
        EngineHost.Click(petal.gameObject);
        game.Run("wait 2");
        EngineHost.Click(petal.gameObject);
        // Below 4 shows that both casts took energy.
        Assert.True(ScrollsManager.Instance.EnergyFloat < 4f);
        game.Run("wait 7");                                 // 9 s after the first cast, 7 after the second; a cast lasts 8 s
        // Still active 9 s after the first cast, so the second cast restarted its 8 s.
        Assert.Equal(350, defence[0].ObjectID);
        // At 8.5 s after the second cast, the defence has ended.
        game.Run("wait 1.5");
        Assert.Null(defence[0]);

        for (int i = 0; i < 300 && GameObject.Find("BattleResult(Clone)") == null; i++)
            game.Run("wait 1");
        game.Run("click \"BattleResult(Clone)/BackButton\"", "wait 3", "click " + BattleButton, "wait 2", "click " + Pre + "ScrollsTab");
        // The remaining PetalStorm copy is offered again and is blocked during the countdown.
        PetalFight(game);
    }

    // The first scroll chosen, the fight begun; in its countdown the scroll's button casts nothing.
    static Scroll PetalFight(TestGame game)
    {
        // The closing "wait 1" still falls inside the fight's countdown.
        game.Run("click \"" + Pre + "PrepareScrollsSet/ScrollInventory/Inventory Panel/Inventory Scroll/SCroll Inventory Slot 0/PreBattleSlotItem(Clone)\"",
            "click " + Pre + "EnemiesTab", "click " + Pre + "SelectEnemySet/Enemies/Enemy0", "click " + Pre + "SelectEnemySet/BattleButton", "wait 1");
        Scroll petal = GameObject.Find("MainBattleCanvas/Scrolls").GetComponentsInChildren<Scroll>().Single();
        Assert.Equal(350, petal.BaseScroll.ObjectID);
        Assert.False(CombatManager.Instance._battleState == BattleState.InProgress);
        EngineHost.Click(petal.gameObject);
        // Energy has not dropped, so the click during the countdown cast nothing.
        Assert.True(ScrollsManager.Instance.EnergyFloat >= 5f);
        return petal;
    }

    // 5 attempts at most; none left → no fight; one back after an hour; two ads give one more, so do diamonds.
    [Fact]
    public void AttemptsLimitTheFightAndComeBack()
    {
        string server = ServerWithRival(1);
        var game = TestGame.NewGame("Vasya", server);
        game.Run("click " + BattleButton, "wait 2");
        Assert.Equal(5, ActiveSwords());

        // With no attempts left and the hourly timer just reset, none comes back yet.
        GameManager.Instance.possibleBattles = 0;
        GameManager.Instance.lastSwordAddTime = DateTime.Now;
        game.Run("click " + Pre + "BackButton", "click " + BattleButton, "wait 2",
                 "click " + Pre + "SelectEnemySet/Enemies/Enemy0", "click " + Pre + "SelectEnemySet/BattleButton", "wait 1");
        // Without an attempt, the fight does not start.
        Assert.Equal(GameState.Mine, GameManager.Instance.State);
        Assert.Equal(0, ActiveSwords());

        // Just over an hour ago, so reopening the window gives one attempt back.
        GameManager.Instance.lastSwordAddTime = DateTime.Now.AddSeconds(-3601);
        game.Run("click " + Pre + "BackButton", "click " + BattleButton, "wait 2");
        Assert.Equal(1, GameManager.Instance.possibleBattles);

        // The first ad gives nothing yet; the second one adds an attempt.
        game.Run("click " + Pre + "SelectEnemySet/AdButton");
        Assert.Equal(1, GameManager.Instance.possibleBattles);
        game.Run("click " + Pre + "SelectEnemySet/AdButton");
        Assert.Equal(2, ActiveSwords());

        int id = ServerTests.PlayerId(game);
        // 20 diamonds go onto the server; the attempt costs 10, leaving the 10 checked below.
        CyroNor.MessageServer.MessageServer.SendDiamonds(id, 20, false);
        game.Run("click " + Pre + "SelectEnemySet/DiamondButton", "wait 0.5", "click PurchaseCanvas(Clone)/Window/AcceptButton", "wait 0.5");
        Assert.Equal(3, ActiveSwords());
        Assert.Equal(10, CyroNor.MessageServer.MessageServer.Load(id).Diamonds);

        game.Run("click " + Pre + "SelectEnemySet/Enemies/Enemy0", "click " + Pre + "SelectEnemySet/BattleButton", "wait 1");
        Assert.Equal(GameState.Battle, GameManager.Instance.State);
        // The fight spends one attempt, so 3 becomes 2.
        Assert.Equal(2, GameManager.Instance.possibleBattles);
    }

    // The rating window lists the server's players, most experienced first.
    [Fact]
    public void RatingListsThePlayersByExperience()
    {
        var game = TestGame.NewGame("Vasya", ServerWithRival(1));
        GameManager.Instance.LocalPlayer.ApplyExperience(40);
        // Uploads the 40 experience so that the rating puts Vasya above the rival.
        NetworkManager.Instance.SavePlayerData();
        game.Run("wait 0.5", "click " + BattleButton, "wait 2", "click " + Pre + "SelectEnemySet/RatingButton", "wait 0.5");
        Assert.Equal("Vasya", GameObject.Find(Pre + "RatingWindow/Row0/Name").GetComponent<Text>().text);
        Assert.Equal("40", GameObject.Find(Pre + "RatingWindow/Row0/Rating").GetComponent<Text>().text);
        Assert.Equal("Rival", GameObject.Find(Pre + "RatingWindow/Row1/Name").GetComponent<Text>().text);
    }
}
