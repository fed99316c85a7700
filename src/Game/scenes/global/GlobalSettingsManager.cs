/*
 * Pushes the saved settings in GlobalCurrentRunManager.SettingsSaveData onto Godot's audio buses
 * and the game window. When the node enters the tree, it looks up the bus indices once and stores
 * them in static fields, which all the static volume setters read. ApplySettingsData applies every
 * setting, and the public setters reapply one option after its value changes. The window size is
 * stored as a step count that scales a 1440x810 base by 16 by 9 pixels per step.
 */
using Godot;
using Steamworks;

namespace Game.scenes.global;

public partial class GlobalSettingsManager : Node
{
	/// <summary>
	/// Base size is in a 16:9 ratio, and AdjustWindowSize adds WindowSize steps of 16 by 9 pixels
	/// to it.
	/// </summary>
	private static Vector2I DefaultWindowSize = new Vector2I(1440, 810);
	private static int MasterBusIndex;
	private static int SoundEffectsIndex;
	private static int FrogSoundEffectsIndex;
	private static int UISoundEffectsIndex;
	private static int MusicIndex;

    public override void _Notification(int what)
    {
        if (what == NotificationEnterTree)
        {
            // Until this runs, every index field keeps its default of 0, so a setter called
            // earlier targets bus 0.
            MasterBusIndex = AudioServer.GetBusIndex("Master");
            SoundEffectsIndex = AudioServer.GetBusIndex("SoundEffects");
            UISoundEffectsIndex = AudioServer.GetBusIndex("UISoundEffects");
            FrogSoundEffectsIndex = AudioServer.GetBusIndex("FrogSoundEffects");
            MusicIndex = AudioServer.GetBusIndex("Music");
            GD.Print($"BUSES {MasterBusIndex} - {SoundEffectsIndex} - {UISoundEffectsIndex} - {FrogSoundEffectsIndex} - {MusicIndex}");
        }
    }

	private void WindowSizeChanged()
	{
	}

	public static void ApplySettingsData()
	{
		ApplyVolumeSettings();
		ApplyDisplaySettings();
	}

	private static void ApplyVolumeSettings()
	{
		SetMasterVolume();
		SetSoundEffectsVolume();
		SetCroakVolume();
		SetMusicVolume();
		SetUISoundEffectsVolume();
	}

	public static void SetMasterVolume()
	{
		SetVolume(GlobalCurrentRunManager.SettingsSaveData.MasterVolume, MasterBusIndex);
	}

	public static void SetSoundEffectsVolume()
	{
		SetVolume(GlobalCurrentRunManager.SettingsSaveData.SoundEffectsVolume, SoundEffectsIndex);
	}

	public static void SetCroakVolume()
	{
		SetVolume(GlobalCurrentRunManager.SettingsSaveData.CroakVolume, FrogSoundEffectsIndex);
	}

	public static void SetUISoundEffectsVolume()
	{
		SetVolume(GlobalCurrentRunManager.SettingsSaveData.UISoundEffectsVolume, UISoundEffectsIndex);
	}

	public static void SetMusicVolume()
	{
		SetVolume(GlobalCurrentRunManager.SettingsSaveData.MusicVolume, MusicIndex);
	}

	private static void SetVolume(int volume, int bus)
	{
		// The int is used directly as decibels, and -30 or lower mutes the bus instead: -30 mutes,
		// while -29 unmutes and sets -29 dB.
		if (volume <= -30) {
			AudioServer.SetBusMute(bus, true);
		}
		else
		{
			AudioServer.SetBusMute(bus, false);
			AudioServer.SetBusVolumeDb(bus, volume);
		}
	}

	private static void ApplyDisplaySettings()
	{
		ApplyVsync();
		ApplyFullscreen();
		ApplyBorderless();
		// Runs after the mode and border changes, so the size is set on the window in its final
		// state.
		AdjustWindowSize();
	}

	public static void ApplyVsync()
	{
		var vsynchEnabled = GlobalCurrentRunManager.SettingsSaveData.VsyncEnabled;

		// Only switches between Disabled and Enabled, and any other current vsync mode is left
		// unchanged.
		if (DisplayServer.WindowGetVsyncMode() == DisplayServer.VSyncMode.Disabled && vsynchEnabled)
			DisplayServer.WindowSetVsyncMode(DisplayServer.VSyncMode.Enabled);
		else if (DisplayServer.WindowGetVsyncMode() == DisplayServer.VSyncMode.Enabled && !vsynchEnabled)
			DisplayServer.WindowSetVsyncMode(DisplayServer.VSyncMode.Disabled);
	}

	public static void ApplyFullscreen()
	{
		var fullscreenEnabled = GlobalCurrentRunManager.SettingsSaveData.FullscreenEnabled;

		if (DisplayServer.WindowGetMode() == DisplayServer.WindowMode.ExclusiveFullscreen && !fullscreenEnabled)
		{
			DisplayServer.WindowSetMode(DisplayServer.WindowMode.Windowed);
			// On leaving fullscreen, the window is resized to the base size plus the saved offset.
			AdjustWindowSize();
			
		}
		else if (DisplayServer.WindowGetMode() != DisplayServer.WindowMode.ExclusiveFullscreen && fullscreenEnabled)
		{
			DisplayServer.WindowSetMode(DisplayServer.WindowMode.ExclusiveFullscreen);
		}
	}

    public static void ApplyBorderless()
    {
        var borderless = GlobalCurrentRunManager.SettingsSaveData.BorderlessEnabled;

        // Acts only when the flag differs from the setting, so an unchanged setting causes no
        // resize.
        if (DisplayServer.WindowGetFlag(DisplayServer.WindowFlags.Borderless) != borderless){
			DisplayServer.WindowSetFlag(DisplayServer.WindowFlags.Borderless, borderless);
			AdjustWindowSize();
		}
    }


	internal static void ApplyWindowBigger()
	{
		// Caps the step count at 50: from 45 it rises to 50, and at 50 it stays there.
		if (GlobalCurrentRunManager.SettingsSaveData.WindowSize + 5 > 50)
			return;
		GlobalCurrentRunManager.SettingsSaveData.WindowSize += 5;
		AdjustWindowSize();
	}

	internal static void ApplyWindowSmaller()
	{
		if (GlobalCurrentRunManager.SettingsSaveData.WindowSize - 1 < -50)
			return;
		GlobalCurrentRunManager.SettingsSaveData.WindowSize -= 5;
		AdjustWindowSize();
	}

	private static void AdjustWindowSize()
	{
		GD.Print(GlobalCurrentRunManager.SettingsSaveData.WindowSize);
		// A WindowSize of 10 gives 1600x900, and -10 gives 1280x720.
		DisplayServer.WindowSetSize(new Vector2I(
			DefaultWindowSize.X + GlobalCurrentRunManager.SettingsSaveData.WindowSize * 16,
			DefaultWindowSize.Y + GlobalCurrentRunManager.SettingsSaveData.WindowSize * 9));
	}

}
