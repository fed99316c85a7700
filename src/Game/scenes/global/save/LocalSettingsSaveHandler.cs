/*
 * Serializes GlobalCurrentRunManager.SettingsSaveData to JSON and overwrites the user settings
 * file that LocalSettingsLoadHandler reads. It runs once in _Ready and then frees itself.
 */
using Godot;
using System.IO;
using System.Runtime.Serialization.Json;

namespace Game.scenes.global.save;

public partial class LocalSettingsSaveHandler : Node
{
    public override void _Ready()
	{
		GD.Print("starting to save options locally..");
		SaveOptions();
    }

    public void SaveOptions()
    {
        SettingsSaveData saveData = GlobalCurrentRunManager.SettingsSaveData;

        using (MemoryStream ms = new())
        {
            DataContractJsonSerializer ser = new(typeof(SettingsSaveData));
            ser.WriteObject(ms, saveData);
            // Rewinds the stream after writing so the reader starts at the beginning of the JSON
            // and not at its end.
            ms.Position = 0;
            StreamReader sr = new(ms);
            
            using var saveGame = Godot.FileAccess.Open("user://settings_save_game.save", Godot.FileAccess.ModeFlags.Write);
            saveGame.StoreString(sr.ReadToEnd());
            saveGame.Close();
        }

        GD.Print("save options local successful");
        QueueFree();
    }
}
