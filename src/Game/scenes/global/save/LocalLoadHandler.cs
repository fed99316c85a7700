/*
 * Loads the saved game from the single user save file when the node enters the tree. It reads the
 * file as text, deserializes that JSON into GameSaveData and stores it as
 * GlobalCurrentRunManager.SaveData. It then emits LocalLoadComplete and frees itself.
 */
using Game.scripts.Save;
using Godot;
using GodotUtilities;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Game.scenes.global.save;

[Scene]
public partial class LocalLoadHandler : Godot.Node
{
    #region exported

    #endregion

    #region nodes
    [Signal] public delegate void LocalLoadCompleteEventHandler();
    #endregion

    #region variables

    #endregion

    #region functionality
    public override void _Ready()
    {
        GD.Print("starting to load locally..");

        this.LoadGame();
    }

    public void LoadGame()
    {
        // With no save file, the completion signal still fires so listeners can continue, SaveData
        // keeps its current value, and this node is not queued for freeing.
        if (!Godot.FileAccess.FileExists("user://save_game.save"))
        {
            EmitSignal(nameof(LocalLoadComplete));
            return;
        }

        var file = Godot.FileAccess.Open("user://save_game.save", Godot.FileAccess.ModeFlags.Read);
        var saveData = file.GetAsText();
        file.Close();
        file.Dispose();
        var jsonSerializer = new DataContractJsonSerializer(typeof(GameSaveData));
        var ms = new MemoryStream(Encoding.UTF8.GetBytes(saveData));
        // Malformed or non-matching JSON throws here, after the file is closed and before any
        // completion signal.
        var save = (GameSaveData)jsonSerializer.ReadObject(ms);

        // Replaces the shared save object, which LocalSaveHandler later reads back and writes out.
        GlobalCurrentRunManager.SaveData = save;

        GD.Print("load local successful");

        // The signal is emitted before QueueFree, so handlers still see a live node.
        EmitSignal(nameof(LocalLoadComplete));

        this.QueueFree();
    }
    #endregion
}
