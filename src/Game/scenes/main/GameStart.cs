using Game.data;
using Game.scenes.global;
using Game.scenes.global.ui;
using Game.scenes.global.ui.pop_ups;
using Game.scenes.global.ui.pop_ups.stat_values;
using Game.scenes.global.ui.shared;
using Game.scenes.main.entities;
using Godot;

namespace Game.scenes.main;

/// <summary>
/// The game's start, listed first among the autoloads. It lays out the two scenes the game can't
/// start or reload a tank without, under the paths project.godot and the tank data name: the main
/// scene (GlobalPopupManager before UI, so PopupUI exists when the manager enters the tree) and
/// the tank scene (a World with a spawn point). It also lays out the two views whose layout the
/// code reads: the shop's menu buttons in their cards and the stats page's cards. Every other node
/// comes from the scripts.
/// </summary>
public partial class GameStart : Node
{
    public override void _EnterTree()
    {
        // ShopPopup._Ready wires each menu button to its card, the button's great-grandparent.
        var shop = new ShopPopup { Name = "ShopPopup" };
        var mainPage = AddOwned(shop, new MarginContainer { Name = "MainPage" });
        var holder = AddOwned(mainPage, new GridContainer { Name = "MainPageHolder", UniqueNameInOwner = true }, shop);
        var cardScene = ResourceLoader.Load<PackedScene>("res://scenes/global/ui/shared/BlobPanelContainer.tscn");
        foreach (var button in new[] { "FrogButton", "UpgradeButton", "NewTanksButton", "PrestigeButton" })
        {
            var card = AddOwned(holder, cardScene.Instantiate<BlobPanelContainer>(), shop);
            var margin = AddOwned(card, new MarginContainer(), shop);
            var column = AddOwned(margin, new VBoxContainer(), shop);
            AddOwned(column, new Button { Name = button, UniqueNameInOwner = true }, shop);
        }
        PackAs(shop, "res://scenes/global/ui/pop-ups/ShopPopup.tscn");

        // One card per stat, in file-name order.
        var stats = new StatValuePopup { Name = "StatValuePopup" };
        var statHolder = AddOwned(stats, new VBoxContainer { Name = "StatHolder" });
        var statCardScene = ResourceLoader.Load<PackedScene>("res://scenes/global/ui/pop-ups/stat-values/StatCard.tscn");
        using var statFiles = DirAccess.Open("res://data/stats");
        statFiles.ListDirBegin();
        for (string file = statFiles.GetNext(); file != ""; file = statFiles.GetNext())
        {
            var card = statCardScene.Instantiate<StatCard>();
            card.StatData = ResourceLoader.Load<StatData>("res://data/stats/" + file);
            AddOwned(statHolder, card, stats);
        }
        PackAs(stats, "res://scenes/global/ui/pop-ups/stat-values/StatValuePopup.tscn");

        var game = new Game { Name = "Game" };
        AddOwned(game, new GlobalPopupManager { Name = "GlobalPopupManager" });
        AddOwned(game, new Node { Name = "Info" });
        var ui = AddOwned(game, new UI { Name = "UI" });
        AddOwned(ui, new CanvasLayer { Name = "PopupUI" }, game);
        AddOwned(game, new GoldUI { Name = "GoldUI" });
        PackAs(game, "res://scenes/main/Game.tscn");

        var world = new World { Name = "World" };
        var spawnPoints = AddOwned(world, new Node2D { Name = "SpawnPointsHolder" });
        AddOwned(spawnPoints, new Node2D { Name = "SpawnPoint" }, world);
        PackAs(world, "res://scenes/main/World.tscn");
    }

    private static T AddOwned<T>(Node parent, T child, Node owner = null) where T : Node
    {
        parent.AddChild(child);
        child.Owner = owner ?? parent;
        return child;
    }

    private static void PackAs(Node root, string path)
    {
        var scene = new PackedScene();
        scene.Pack(root);
        scene.TakeOverPath(path);
        root.Free();
    }
}
