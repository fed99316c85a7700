/*
 * Reads the settings file from user storage, deserializes its JSON into SettingsSaveData and
 * installs it as GlobalCurrentRunManager.SettingsSaveData. LocalSettingsLoadComplete is emitted
 * whether or not a file exists, so listeners can go on either way.
 */
using Godot;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Game.scenes.global.save;

public partial class LocalSettingsLoadHandler : Node
{
    [Signal]
    public delegate void LocalSettingsLoadCompleteEventHandler();
    
    public override void _Ready()
	{
		GD.Print("starting to load settings locally..");
		LoadGame();
    }

    public void LoadGame()
    {
        // With no file, the current settings stay as they are and this node is not freed.
        if (!Godot.FileAccess.FileExists("user://settings_save_game.save"))
        {
            EmitSignal(SignalName.LocalSettingsLoadComplete);
            return; // Error! We don't have a save to load.
        }
        
        Godot.FileAccess saveGame = Godot.FileAccess.Open("user://settings_save_game.save", Godot.FileAccess.ModeFlags.Read);
        string saveGameString = saveGame.GetAsText();
        saveGame.Close();
        saveGame.Dispose();

        DataContractJsonSerializer ser = new(typeof(SettingsSaveData));
        // The text is turned back into UTF-8 bytes because the serializer reads from a stream.
        MemoryStream ms = new(Encoding.UTF8.GetBytes(saveGameString));
        SettingsSaveData newSettingsData = (SettingsSaveData)ser.ReadObject(ms);
        
        GlobalCurrentRunManager.SettingsSaveData = newSettingsData;
        GD.Print("load local settings successful");
        EmitSignal(SignalName.LocalSettingsLoadComplete);
        QueueFree();
    }
}
