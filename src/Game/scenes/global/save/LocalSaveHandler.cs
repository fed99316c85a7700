/*
 * Writes the shared GlobalCurrentRunManager.SaveData to the user save file as JSON when the node
 * enters the tree. It then frees itself. The file it writes is the same one LocalLoadHandler
 * reads.
 */
using Godot;
using GodotUtilities;
using System.IO;
using System.Runtime.Serialization.Json;

namespace Game.scenes.global.save;

[Scene]
public partial class LocalSaveHandler : Godot.Node
{
    #region exported

    #endregion

    #region nodes

    #endregion

    #region functionality
    public override void _Ready()
    {
        GD.Print("starting to save locally..");

        this.SaveGame();
    }

    public void SaveGame()
    {
        var save = GlobalCurrentRunManager.SaveData;
        // This stamps the shared object itself, not a copy, with whole seconds truncated to int.
        save.UnixSaveTime = (int)Time.GetUnixTimeFromSystem();

        using (MemoryStream ms = new MemoryStream())
        {
            DataContractJsonSerializer ser = new DataContractJsonSerializer((typeof(scripts.Save.GameSaveData)));
            ser.WriteObject(ms, save);
            // Rewinds after writing, because the stream sits at its end and ReadToEnd would
            // otherwise return an empty string.
            ms.Position = 0;

            StreamReader sr = new StreamReader(ms);

            // Write mode truncates the existing file, so the whole previous save is replaced.
            var file = Godot.FileAccess.Open("user://save_game.save", Godot.FileAccess.ModeFlags.Write);
            file.StoreString(sr.ReadToEnd());
            file.Close();
            file.Dispose();
        }

        GD.Print("save local successful");
        this.QueueFree();
    }
    #endregion
}
