using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Xunit;

// Options, tutorial, navigation, exit dialog, test panel, small views.
public class InterfaceTests
{
    const string Hud = "PlayerHUD(Clone)/";

    static object Field(object target, string name)
    {
        // Reads a private instance field by name. GetField gives null for a renamed field, and the
        // call then throws NullReferenceException.
        return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
    }

    /// <summary>
    /// Find sees only active objects, so an inactive window counts as absent.
    /// </summary>
    static bool Active(string path) { return GameObject.Find(path) != null; }

    // Stored options reach the mixer and the mine controls at launch; unset ones keep their defaults.
    [Fact]
    public void StoredOptionsReachTheMixerAndControlsAtLaunch()
    {
        var game = TestGame.NewGame();
        // Stored before the quit, so the relaunch reads them. Music is left unset.
        PlayerPrefs.SetFloat("Volume", 0.5f);
        PlayerPrefs.SetFloat("MoveDeadZone", 8f);
        game.Run("quit");

        game.Relaunch();
        game.Run("wait 5");
        var mixer = (AudioMixer)Field(GameManager.Instance.GetComponent<AudioManager>(), "mainMixer");
        float volume = 1, music = 1;
        Assert.True(mixer.GetFloat("Volume", out volume) && mixer.GetFloat("Music", out music));
        // A stored volume of 0.5 reads as −40 on the mixer, while the unset music keeps 0.
        Assert.Equal(-40f, volume);
        Assert.Equal(0f, music);
        Assert.Equal(8f, Field(GameManager.Instance.LocalPlayer.MineController, "moveDeadZone"));
    }

    // Its first 157 draws spawn no gem fragment when a block breaks.
    internal const int NoGemSeed = 323516;

    // Holds on the highest dirt or stone block with nothing in front of it on the camera's ray, then taps its drop.
    internal static void Dig(TestGame game, float seconds)
    {
        var blocks = GameManager.Instance.currentMine.GetComponentsInChildren<BlockContainer>();
        // Highest first picks the surface. The ray through the block's screen point must hit this
        // block itself, so none stands in front of it.
        Vector3 p = blocks.OrderByDescending(b => b.transform.position.y).First(
            b => b.Visibility > 0 && b.Block.ObjectID <= 2 && Physics.Raycast(Camera.main.ScreenPointToRay(Camera.main.WorldToScreenPoint(b.transform.position)),
                out RaycastHit hit) && hit.transform == b.transform).transform.position;
        // Invariant culture keeps dots as decimal points. A comma separator would break the
        // space-separated command.
        string at = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} {1} {2}", p.x, p.y, p.z);
        // Reset before every dig, so each break draws from the start of the seed's run.
        UnityEngine.Random.InitState(NoGemSeed);
        game.Run("hold " + at + " " + seconds, "wait 1", "tap " + at, "wait 1");
    }

    // The first block picked up shows the inventory step, enough blocks the market step; each once, and none after a load.
    [Fact]
    public void TutorialStepsShowAtTheirTriggersOnce()
    {
        var game = TestGame.NewGame();
        game.Run("click TutorialCanvas(Clone)/BigCloseButton");
        int[] steps = GameManager.Instance.tutorialStep;
        bool inventoryShown = false;
        // Stops after 30 digs, so a market step that never comes fails the assert below instead of
        // looping forever.
        for (int i = 0; i < 30 && steps[2] == 0; i++)
        {
            Dig(game, 4);
            // Checked only the first time, since the step is shown once.
            if (steps[1] == 1 && !inventoryShown)
            {
                inventoryShown = true;
                Assert.True(Active("TutorialCanvas(Clone)/InventoryButton"));
                game.Run("click TutorialCanvas(Clone)/InventoryButton");
                Assert.True(Active(Hud + "Craft"));
                Assert.False(Active("TutorialCanvas(Clone)"));
                // Closes the windows so digging can go on.
                game.Run("click " + Hud + "Tabs/BigButtonPanel");
            }
        }
        Assert.Equal(1, steps[2]);
        Assert.True(Active("TutorialCanvas(Clone)/ArrowToSlider"));
        game.Run("wait 4", "click " + Hud + "SideMenu/SaveButton", "quit");

        game.Relaunch();
        game.Run("wait 5");
        // The first three steps are stored as done and the rest stay 0, so no tutorial is shown
        // after the load.
        Assert.Equal(new[] { 1, 1, 1, 0, 0 }, GameManager.Instance.tutorialStep);
        Assert.False(Active("TutorialCanvas(Clone)"));
    }

    // The side menu opens, closes and hides itself after 5 s; the tabs switch windows and the big button closes all;
    // the black market's tab is refused without the connection.
    [Fact]
    public void SideMenuAndTabsNavigateTheWindows()
    {
        var game = TestGame.NewGame();
        game.Run("click TutorialCanvas(Clone)/BigCloseButton");
        var slider = GameObject.Find(Hud + "SideMenu").GetComponent<SideMenuSlider>();
        game.Run("click " + Hud + "SideMenu/SliderButton");
        Assert.False((bool)Field(slider, "sliderHidden"));
        // 5.5 s passes the 5 s after which the menu hides itself.
        game.Run("wait 5.5");
        Assert.True((bool)Field(slider, "sliderHidden"));

        game.Run("click " + Hud + "InventoryButton");
        Assert.True(Active(Hud + "Inventory") && Active(Hud + "Craft"));
        Assert.Equal("Персонаж", GameObject.Find(Hud + "Tabs/RightTab/Name").GetComponent<Text>().text);
        game.Run("click " + Hud + "Tabs/RightTab");
        Assert.True(Active(Hud + "CharacterBase"));
        Assert.False(Active(Hud + "Craft"));
        game.Run("click " + Hud + "Tabs/BigButtonPanel");
        Assert.False(Active(Hud + "Inventory") || Active(Hud + "CharacterBase") || Active(Hud + "Tabs/BigButtonPanel"));
        Assert.True(GameManager.Instance.LocalPlayer.CanBreak);

        GameManager.Instance.LocalPlayer.PlayerHUD.DisplayPanels(2);
        // With the server's data folder unset, the black market tab must refuse and show a
        // notification.
        CyroNor.MessageServer.MessageServer.DataFolder = null;
        game.Run("click " + Hud + "Tabs/RightTab");
        Assert.False(Active(Hud + "MarketCanvas/BlackMarketItemsPanel"));
        Assert.True(Active(Hud + "NotificationWindow"));
    }

    // The exit dialog's no keeps playing; its yes saves and quits.
    [Fact]
    public void ExitDialogReturnsOrSavesAndQuits()
    {
        var game = TestGame.NewGame();
        string save = Path.Combine(game.SaveFolder, "MyMineSave.sav");
        // Deleted first, so the file found after "yes" proves that the quit saved it.
        File.Delete(save);
        game.Run("click TopPanel(Clone)/QuitButton");
        Assert.True(Active("TopPanel(Clone)/ExitPanel"));
        game.Run("click TopPanel(Clone)/ExitPanel/NoButton");
        Assert.False(Active("TopPanel(Clone)/ExitPanel") || game.Host.Quit || File.Exists(save));

        game.Run("click TopPanel(Clone)/QuitButton", "click TopPanel(Clone)/ExitPanel/YesButton");
        Assert.True(game.Host.Quit);
        Assert.True(File.Exists(save));
    }

    // The developers' test panel moves the chests to the surface row, gives two stat points and 500 diamonds on the server.
    [Fact]
    public void TestChestOpenDoesWhatItSays()
    {
        var game = TestGame.NewGame();
        var panel = GameManager.Instance.gameObject.AddComponent<TestChestOpen>();
        panel.PressedOpenFindAllChests();
        panel.TestStatIncrease();
        panel.TestDiamondAdd();
        game.Run("wait 2");
        ChestContainer[] chests = Object.FindObjectsOfType<ChestContainer>();
        Assert.NotEmpty(chests);
        // The cast to Vector2 drops z, so only x and y are compared.
        Assert.All(chests, c => Assert.Equal(new Vector2(1f, 0f), (Vector2)c.transform.position));
        Assert.Equal(2, GameManager.Instance.LocalPlayer.UnusedStatPoints);
        Assert.Equal("500", GameObject.Find("TopPanel(Clone)/Diamonds/Text").GetComponent<Text>().text);
    }

    // The loading screen's stage text, the FPS text, the fade in and out, the landscape switch.
    [Fact]
    public void SmallViewsShowWhatTheyMeasure()
    {
        // Starts from the menu instead of NewGame, so the loading screen can be seen.
        var game = new TestGame();
        game.Run("wait 2", "type " + TestGame.MenuNameInput + " Miner", "wait 0.5");
        Assert.StartsWith("Загрузка.", GameObject.Find("LoadingScreen(Clone)/LoadingText").GetComponent<Text>().text);
        game.Run("wait 30");
        Assert.Equal("FrameRate = 30.00", GameObject.Find("TopPanel(Clone)/FpsText").GetComponent<Text>().text);

        var fade = GameObject.Find("TopPanel(Clone)/Fade").GetComponent<FadeEffect>();
        fade.FadeIn();
        game.Run("wait 0.6");
        Assert.Equal(1f, fade.GetComponent<Image>().color.a);
        fade.FadeOut();
        game.Run("wait 0.6");
        Assert.False(fade.gameObject.activeSelf);

        // Set to portrait first, so a switch to landscape can be seen.
        Screen.orientation = ScreenOrientation.Portrait;
        Camera.main.GetComponent<ScreenRotate>().testRotate = true;
        game.Run("wait 0.1");
        Assert.Equal(ScreenOrientation.LandscapeRight, Screen.orientation);
    }
}
