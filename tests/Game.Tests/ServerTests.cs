using System;
using System.IO;
using Billing;
using CyroNor.MessageServer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The game server: login, diamonds, purchases, daily bonus, rivals, notifications.
public class ServerTests
{
    internal static int PlayerId(TestGame game)
    {
        // Reads the player id stored in the save folder. int.Parse throws if the text is not a
        // number.
        return int.Parse(File.ReadAllText(Path.Combine(game.SaveFolder, "ServerPlayerId.txt")));
    }

    static string TextOf(string path)
    {
        return GameObject.Find(path).GetComponent<Text>().text;
    }

    // The same save folder started again from the host: the saved game loads and signs in.
    static void Reopen(TestGame game)
    {
        game.Relaunch();
        // Up to 60 one-second steps for the loaded game to finish.
        for (int i = 0; i < 60 && !GameManager.Instance.generationIsFinished; i++)
            EngineHost.Run(1f);
        game.Run("wait 1");
    }

    // A new game signs in and uploads the player; the top panel shows the server's balance at the next login;
    // a second save folder on the same server is another player, who gets the first one as a rival, also when
    // the battle was asked before the sign-in.
    [Fact]
    public void LoginShowsServerDiamondsAndOtherPlayersAreRivals()
    {
        TestGame ann = TestGame.NewGame("Ann");
        Assert.True(NetworkManager.Instance.isLoggedIn);
        int annId = PlayerId(ann);
        Assert.Equal("Ann", MessageServer.Load(annId).Name);
        // A non-empty Data shows the player was uploaded.
        Assert.NotEqual("", MessageServer.Load(annId).Data);

        // Diamonds sent while Ann is away must show at her next login.
        MessageServer.SendDiamonds(annId, 7, false);
        Reopen(ann);
        Assert.True(NetworkManager.Instance.isLoggedIn);
        Assert.Equal("7", TextOf("TopPanel(Clone)/Diamonds/Text"));

        // Bob shares Ann's server folder but has his own save folder, so the server sees a second
        // player.
        TestGame bob = TestGame.NewGame("Bob", ann.ServerFolder);
        int bobId = PlayerId(bob);
        Assert.NotEqual(annId, bobId);

        // A battle asked before the sign-in starts after it.
        NetworkManager.Instance.isLoggedIn = false;
        bob.Run("click \"PlayerHUD(Clone)/SideMenu/BattleButton\"", "wait 2");
        Assert.True(NetworkManager.Instance.isLoggedIn);
        Assert.Contains(UnityEngine.Object.FindObjectsOfType<BattlePre>(),
            pre => pre.transform.Find("SelectEnemySet/Enemies/Enemy0/Name").GetComponent<Text>().text == "Ann");
    }

    // With enough diamonds a wallet gives its gold and the server's balance drops; with too few it is refused.
    [Fact]
    public void DiamondPurchaseSpendsServerDiamondsOrIsRefused()
    {
        TestGame game = TestGame.NewGame();
        int id = PlayerId(game);
        // Twenty diamonds: the wallet's 5 leave 15.
        MessageServer.SendDiamonds(id, 20, false);
        Player player = GameManager.Instance.LocalPlayer;
        int gold = player.Stats.GoldBalance;

        player.PlayerHUD.PressedBuyItem(Resources.Load<BaseObject>("Items/Specials/204"));
        game.Run("wait 0.5", "click PurchaseCanvas(Clone)/Window/AcceptButton", "wait 0.5");
        Assert.Equal(gold + 5000, player.Stats.GoldBalance);
        Assert.Equal(15, MessageServer.Load(id).Diamonds);
        Assert.Equal("15", TextOf("TopPanel(Clone)/Diamonds/Text"));
        Assert.Null(GameObject.Find("PurchaseCanvas(Clone)"));

        // This item costs more than the 15 diamonds left, so the gold and diamond balances must
        // not move.
        player.PlayerHUD.PressedBuyItem(Resources.Load<BaseObject>("Items/Specials/211"));
        game.Run("wait 0.5", "click PurchaseCanvas(Clone)/Window/AcceptButton", "wait 0.5");
        Assert.Equal("Нужно больше черепов!", TextOf("PurchaseCanvas(Clone)/Window/Result"));
        Assert.Null(GameObject.Find("PurchaseCanvas(Clone)/Window/AcceptButton"));
        Assert.Equal(gold + 5000, player.Stats.GoldBalance);
        Assert.Equal(15, MessageServer.Load(id).Diamonds);
    }

    // A rouble pack the store leaves unpaid credits nothing; only a paid one credits its diamonds.
    [Fact]
    public void RoublePackCreditsOnlyWhenPaid()
    {
        TestGame game = TestGame.NewGame();
        int id = PlayerId(game);
        BaseObject pack = Resources.Load<BaseObject>("Items/Specials/202");

        GameManager.Instance.LocalPlayer.PlayerHUD.PressedBuyItem(pack);
        game.Run("wait 0.5");
        // Unless PayNext was called, the store leaves the purchase unpaid.
        Assert.Equal(0, MessageServer.Load(id).Diamonds);
        Assert.Equal("0", TextOf("TopPanel(Clone)/Diamonds/Text"));

        // Only the next purchase is paid, crediting 550 diamonds.
        BillingService.PayNext();
        GameManager.Instance.LocalPlayer.PlayerHUD.PressedBuyItem(pack);
        game.Run("wait 0.5");
        Assert.Equal(550, MessageServer.Load(id).Diamonds);
        Assert.Equal("550", TextOf("TopPanel(Clone)/Diamonds/Text"));
    }

    // The daily bonus window comes at login once a day; claiming gives that day's reward.
    [Fact]
    public void DailyBonusOncePerDay()
    {
        // The finally block puts the server clock back so later tests run on today's date.
        try
        {
            TestGame game = TestGame.NewGame();
            int id = PlayerId(game);
            Player player = GameManager.Instance.LocalPlayer;
            int gold = player.Stats.GoldBalance;
            game.Run("click DailyBonus(Clone)/ClaimButton", "wait 0.5");
            Assert.Equal(gold + 100, player.Stats.GoldBalance);
            Assert.Null(GameObject.Find("DailyBonus(Clone)"));
            // The first claim is day 0 and gives 100 gold. Two days later comes day 1, worth 200.
            Assert.Equal(0, MessageServer.Load(id).BonusDay);

            // Reopening on the same day shows no window.
            Reopen(game);
            Assert.Null(GameObject.Find("DailyBonus(Clone)"));

            MessageServer.Clock = () => DateTime.Now.AddDays(2);
            Reopen(game);
            gold = GameManager.Instance.LocalPlayer.Stats.GoldBalance;
            game.Run("click DailyBonus(Clone)/ClaimButton", "wait 0.5");
            Assert.Equal(gold + 200, GameManager.Instance.LocalPlayer.Stats.GoldBalance);
            Assert.Equal(1, MessageServer.Load(id).BonusDay);
        }
        finally
        {
            MessageServer.Clock = () => DateTime.Now;
        }
    }

    // A battle fought against a player leaves a notification shown at that player's next login, once.
    [Fact]
    public void BattleAgainstPlayerIsNotifiedAtItsNextLogin()
    {
        TestGame ann = TestGame.NewGame("Ann");
        int annId = PlayerId(ann);
        TestGame bob = TestGame.NewGame("Bob", ann.ServerFolder);
        // Ann is the target: a win worth 30 exp.
        NetworkManager.Instance.SendNotification(annId, true, 30); // what the battle's end sends
        // Bob's game runs for half a second after the send.
        bob.Run("wait 0.5");

        Reopen(ann);
        GameObject window = GameObject.Find("NotificationWindow(Clone)");
        Assert.NotNull(window);
        Assert.Equal("Bob, Win, 30 exp.", window.transform.Find("List").GetChild(1).Find("Text").GetComponent<Text>().text);
        ann.Run("click NotificationWindow(Clone)/BackButton");
        Assert.Null(GameObject.Find("NotificationWindow(Clone)"));

        // A second reopen shows no window, so the notification appears only once.
        Reopen(ann);
        Assert.Null(GameObject.Find("NotificationWindow(Clone)"));
    }
}
