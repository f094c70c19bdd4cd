using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine stand-in is one static world: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// A game started from the host, as a player would, with fresh save and server folders.
public class TestGame
{
    public readonly string SaveFolder;
    public readonly string ServerFolder;
    public HostCommands Host;

    public TestGame(string serverFolder = null)
    {
        // A new Guid for each game, so no test reads another test's saves.
        string root = Path.Combine(Path.GetTempPath(), "mine-tests", Guid.NewGuid().ToString("N"));
        SaveFolder = Path.Combine(root, "save");
        // Passing a server folder lets two games share one server.
        ServerFolder = serverFolder ?? Path.Combine(root, "server");
        // A fixed engine seed starts every game from the same random state.
        UnityEngine.Random.InitState(1);
        Host = HostCommands.Start(SaveFolder, ServerFolder);
        // One mine for every test of a run (the game seeds it from the clock); .NET hashes the seed anew in each run.
        Resources.Load<Mine>("Prefabs/Mines/Mine0").seed = "tests";
    }

    // The same save and server folders launched again from the host.
    public void Relaunch()
    {
        // Keeps both folders and replaces Host, so the game starts fresh from what was written to
        // disk.
        Host = HostCommands.Start(SaveFolder, ServerFolder);
    }

    public void Run(params string[] lines)
    {
        foreach (string line in lines)
            Host.Execute(line);
        // Any engine exception raised while the lines ran fails the test.
        Assert.Empty(EngineHost.Exceptions);
    }

    // A new game: the name typed into the menu's name window, then the mine generated.
    public static TestGame NewGame(string name = "Miner", string serverFolder = null)
    {
        var game = new TestGame(serverFolder);
        // The two-second wait comes before the name is typed into the menu.
        game.Run("wait 2", "type " + MenuNameInput + " " + name);
        // Up to 120 one-second steps, stopping once generation finishes.
        for (int i = 0; i < 120 && !GameManager.Instance.generationIsFinished; i++)
            EngineHost.Run(1f);
        game.Run("wait 1");
        return game;
    }

    // Side menu → market, the camera snapped to the dealer.
    public void ToMarket()
    {
        Run("click PlayerHUD(Clone)/SideMenu/MineMarketButton", "wait 5", "hold 0 6 0 0.5", "wait 2");
    }

    public const string MenuNameInput = "MainMenu/GameStartPanel/NameInput";
}
