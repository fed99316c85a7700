using Game.scenes.global;
using Game.scenes.global.ui;
using Game.scenes.main.entities;
using Godot;

namespace Game.scenes.main;

/// <summary>
/// The game's start, listed first among the autoloads. It lays out the two scenes the game can't
/// start or reload a tank without, under the paths project.godot and the tank data name: the main
/// scene (GlobalPopupManager before UI, so PopupUI exists when the manager enters the tree) and
/// the tank scene (a World with a spawn point). Every other node comes from the scripts.
/// </summary>
public partial class GameStart : Node
{
    public override void _EnterTree()
    {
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
