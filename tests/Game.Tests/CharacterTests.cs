using System;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The character (equipment, panel, stat points, rename, food, level up).
public class CharacterTests
{
    const string Hud = "PlayerHUD(Clone)/";
    const string Stats = Hud + "CharacterBase/Stats/";
    const string Points = Stats + "StatsDistribute/";

    static string Slot(int i)
    {
        // The path holds spaces, so it is quoted to stay one argument of a drag command. The other
        // paths here have no spaces and go unquoted.
        return "\"" + Hud + "Inventory/Inventory Panel/Inventory Scroll/Inventory Slot " + i + "/InventorySlotItem(Clone)\"";
    }

    // A new game with the items picked up, the inventory opened on the character tab.
    static TestGame CharacterTab(params string[] items)
    {
        TestGame game = TestGame.NewGame();
        foreach (string item in items)
            Assert.True(GameManager.Instance.LocalPlayer.AddNewItem(Resources.Load<BaseObject>(item)));
        // GameObject.Find only returns active objects, so the character tab must be open before
        // Value or any panel lookup runs.
        game.Run("click " + Hud + "InventoryButton", "click " + Hud + "Tabs/RightTab");
        return game;
    }

    static string Value(string name)
    {
        // Throws NullReferenceException rather than returning empty if the panel is closed or the
        // value is missing.
        return GameObject.Find(Stats + "Values/" + name).GetComponent<Text>().text;
    }

    // A sword refuses the helmet slot; the helmet and the sword in their slots raise armour and damage and paint the pawn;
    // a second helmet and sword take their places, each slot showing one item.
    [Fact]
    public void EquippingArmourAndWeaponChangesPanelAndPawn()
    {
        TestGame game = CharacterTab("Items/Armor/IronHelmet", "Items/Weapons/IronSword", "Items/Armor/IronHelmet", "Items/Weapons/WoodenSword");
        Player player = GameManager.Instance.LocalPlayer;
        CombatPawn pawn = player.pawn.GetComponent<CombatPawn>();
        Assert.Equal("DefaultHelmetTexture", pawn.HelmetRenderer.materials[0].GetTexture("_MainTex").name);

        // Slot 1 holds the iron sword, the second item picked up. The helmet slot refuses it, so
        // nothing is equipped.
        game.Run("drag " + Slot(1) + " " + Hud + "CharacterBase/Armor/Helmet");
        Assert.Null(player.Armors[0]);

        // The refused drop left both items where they were, so slot 0 is still the helmet and slot
        // 1 the sword.
        game.Run("drag " + Slot(0) + " " + Hud + "CharacterBase/Armor/Helmet",
            "drag " + Slot(1) + " " + Hud + "CharacterBase/Weapon");
        Assert.Equal(61, player.Armors[0].ObjectID);
        Assert.Equal(71, player.Weapon.ObjectID);
        // A new character has armour 0 and damage 4, as the panel test shows, so these are the
        // values after equipping both items.
        Assert.Equal("6", Value("Armor"));
        Assert.Equal("16", Value("Damage"));
        Assert.Equal("IronHelmetTexture", pawn.HelmetRenderer.materials[0].GetTexture("_MainTex").name);

        // Slots 2 and 3 hold the second helmet and the wooden sword. Each slot still has a single
        // item view afterwards, not the old one under the new one.
        game.Run("drag " + Slot(2) + " " + Hud + "CharacterBase/Armor/Helmet", "drag " + Slot(3) + " " + Hud + "CharacterBase/Weapon");
        Assert.Single(GameObject.Find(Hud + "CharacterBase/Armor/Helmet").GetComponentsInChildren<InventorySlotItem>());
        // The weapon slot's item now has 70, not the first sword's 71, so the later drop replaced
        // the earlier one.
        Assert.Equal(70, Assert.Single(GameObject.Find(Hud + "CharacterBase/Weapon").GetComponentsInChildren<InventorySlotItem>()).Object.ObjectID);
    }

    // Level, experience bar and the 12 values of a new character.
    [Fact]
    public void PanelShowsLevelExperienceAndValues()
    {
        CharacterTab();
        Assert.Equal("1", GameObject.Find(Stats + "Level").GetComponent<Text>().text);
        Assert.Equal(0f, GameObject.Find(Stats + "Experience").GetComponent<Slider>().value);
        string[] names = { "Health", "Manna", "Speed", "Crit", "Armor", "Damage",
            "FireResist", "FireAttack", "ColdResist", "ColdAttack", "PoisonResist", "PoisonAttack" };
        // In the same order as names: values[i] belongs to names[i].
        string[] values = { "100", "10", "450", "0.1", "0", "4", "0", "0", "0", "0", "0", "0" };
        for (int i = 0; i < names.Length; i++)
            Assert.Equal(values[i], Value(names[i]));
    }

    // Two unused points into power raise health and damage; with none left + is gone.
    [Fact]
    public void SpendingStatPointsRaisesPower()
    {
        TestGame game = CharacterTab();
        Player player = GameManager.Instance.LocalPlayer;
        player.AssignUnussedPoints(2);
        // The points were assigned outside the panel. The tabs are switched away and back so the
        // panel is built again before the skills button is used.
        game.Run("click " + Hud + "Tabs/LeftTab", "click " + Hud + "Tabs/RightTab", "click " + Stats + "SkillsButton",
            "click " + Points + "PowerPlus", "click " + Points + "PowerPlus", "click " + Points + "Accept");
        // Power goes from 1 to 3 after two clicks. Health 100 to 140 is 20 a point, and damage 4
        // to 6 is 1 a point.
        Assert.Equal(3, player.Stats.Power);
        Assert.Equal(0, player.UnusedStatPoints);
        Assert.Equal("3", GameObject.Find(Points + "Power").GetComponent<Text>().text);
        Assert.Equal("140", Value("Health"));
        Assert.Equal("6", Value("Damage"));

        // With no points left the + button is gone, so the click cannot find it and Run throws.
        Assert.Throws<ArgumentException>(() => game.Run("click " + Points + "PowerPlus"));
        Assert.Equal(3, player.Stats.Power);

        // Health comes back at power 3's rate (1 + 0.5 × 2 a second); a point spent later sets block chance from its base.
        player.Stats.ApplyDamage(50);
        float health = player.Stats.Health;
        game.Run("wait 2");
        // Power 3 gives 1 + 0.5 × 2 = 2 health a second, so 4 over 2 s. The precision 0 allows
        // rounding.
        Assert.Equal(health + 4f, player.Stats.Health, 0);
        player.AssignUnussedPoints(1);
        game.Run("click " + Hud + "Tabs/LeftTab", "click " + Hud + "Tabs/RightTab", "click " + Stats + "SkillsButton",
            "click " + Points + "PowerPlus", "click " + Points + "Accept");
        // Power is now 4, and the chance is 0.1 + 0.05 × (4 − 1) = 0.25, checked to 3 decimals.
        Assert.Equal(0.1f + 0.05f * 3, player.Stats.BlockChance, 3);
    }

    // The edit-name button and the input rename the player on the HUD; an empty name keeps the old one.
    [Fact]
    public void RenamingShowsTheNewName()
    {
        TestGame game = CharacterTab();
        Player player = GameManager.Instance.LocalPlayer;
        // Nothing follows the path, so an empty name is typed and the default name stays.
        game.Run("click " + Hud + "CharacterBase/EditNameButton", "type " + Hud + "CharacterBase/NameInput ");
        Assert.Equal("Miner", player.PlayerName);

        game.Run("click " + Hud + "CharacterBase/EditNameButton", "type " + Hud + "CharacterBase/NameInput Petya");
        Assert.Equal("Petya", player.PlayerName);
        Assert.Equal("Petya", GameObject.Find(Hud + "CharacterBase/Player Name").GetComponent<Text>().text);
        // After renaming, the input is hidden, so Find no longer sees it.
        Assert.Null(GameObject.Find(Hud + "CharacterBase/NameInput"));
    }

    // Food dropped on the portrait is eaten and heals over the next seconds; a pickaxe there is ignored.
    [Fact]
    public void FoodOnThePortraitHealsOverTime()
    {
        TestGame game = CharacterTab("Items/Food/Bread");
        Player player = GameManager.Instance.LocalPlayer;
        player.Stats.ApplyDamage(50);
        // The item in hot slot 0 is not eaten: it stays in its slot and health has not risen.
        game.Run("drag \"" + Hud + "Hot Inventory/Hot Inventory Slot 0/InventorySlotItem(Clone)\" " + Hud + "CharacterBase/Portrait");
        Assert.NotNull(player.HotInventory[0]);
        Assert.True(player.Stats.Health < 55);

        game.Run("drag " + Slot(0) + " " + Hud + "CharacterBase/Portrait");
        // Right after eating, health is still under 60: the healing comes over the next seconds,
        // reaching above 80 after 5 s.
        Assert.True(player.Stats.Health < 60);
        // Unity's == also counts a destroyed object as null, which Assert.Null would not.
        Assert.True(player.Inventory[0] == null);
        game.Run("wait 5");
        Assert.True(player.Stats.Health > 80);
    }

    // Experience past a level boundary (as a battle gives it) raises the level, grants a point and shows the new-level window back in the mine.
    [Fact]
    public void ExperiencePastALevelRaisesItAndShowsTheWindow()
    {
        TestGame game = TestGame.NewGame();
        Player player = GameManager.Instance.LocalPlayer;
        // 40 stays below level 2. 40 + 35 = 75 reaches it, and the 25 left over count toward the
        // 150 of level 2, shown as 25/150 on the slider.
        player.ApplyExperience(40);
        Assert.Equal(1, player.Level);
        player.ApplyExperience(35);
        Assert.Equal(2, player.Level);
        Assert.Equal(1, player.UnusedStatPoints);

        GameManager.Instance.GoToMine();
        // The new-level window is shown only after returning to the mine.
        game.Run("wait 3");
        Assert.True(player.PlayerHUD.newLevelWindow.activeSelf);
        game.Run("click " + Hud + "NewLevelWindow/OkButton");
        Assert.False(player.PlayerHUD.newLevelWindow.activeSelf);
        game.Run("click " + Hud + "InventoryButton", "click " + Hud + "Tabs/RightTab");
        Assert.Equal("2", GameObject.Find(Stats + "Level").GetComponent<Text>().text);
        Assert.Equal(25f / 150f, GameObject.Find(Stats + "Experience").GetComponent<Slider>().value, 3);
        // The button label carries the unspent point count in parentheses.
        Assert.Equal("Навыки(1)", GameObject.Find(Stats + "SkillsButton/Text").GetComponent<Text>().text);
    }
}
