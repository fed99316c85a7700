/*
 * Drives the options popup through the running game shared by the "game" collection. Each test
 * opens the popup from the main UI, clicks through its pages and controls, and checks the
 * AudioServer buses, the DisplayServer window state or the save data that each click changes. The
 * settings test deletes the settings file before closing the popup, so the file checked afterwards
 * can only have come from that close. SettingsRestartTests instead writes a settings file into a
 * new folder and starts a separate host over it.
 */
using System.IO;
using System.Linq;
using Game.scenes.global;
using Game.scenes.global.ui.pop_ups;
using Game.scenes.main.entities;
using Godot;
using Xunit;

namespace FrogTanks.Tests;

/// <summary>
/// Being in the shared "game" collection stops xunit from running these tests in parallel with the
/// other classes that drive the same game.
/// </summary>
[Collection("game")]
public class OptionsTests
{
    /// <summary>
    /// Settles the game, clicks the main UI's options button and waits half a second before looking
    /// up the popup, which callers then search for the controls they click.
    /// </summary>
    private static OptionsPopup OpenOptions()
    {
        Player.Settle();
        Player.ClickUI("OptionsButton");
        TheGame.Seconds(0.5);
        return Player.Popup<OptionsPopup>();
    }

    [Fact]
    public void EachControlAppliesItsSettingAndClosingWritesTheSettingsFile()
    {
        var options = OpenOptions();
        TheGame.Click(Player.Child<BaseButton>(options, "OptionsButton"));
        TheGame.Click(Player.Child<BaseButton>(options, "AudioButton"));
        // The arrays pair up by index, so slider i must drive bus i; a new slider needs its bus
        // name at the same position.
        string[] sliders = { "MasterVolumeSlider", "SoundEffectsSlider", "UIVolumeSlider", "MusicVolumeSlider", "CroakingVolumeSlider" };
        string[] buses = { "Master", "SoundEffects", "UISoundEffects", "Music", "FrogSoundEffects" };
        for (int i = 0; i < sliders.Length; i++)
        {
            var slider = Player.Child<HSlider>(options, sliders[i]);
            int bus = AudioServer.GetBusIndex(buses[i]);
            // At -12 the value goes straight to the bus and leaves it unmuted, while at -30 the
            // bus must be muted; this pins both sides of the mute cut-off without fixing where it
            // lies.
            slider.Value = -12;
            Assert.Equal(-12, AudioServer.GetBusVolumeDb(bus));
            Assert.False(AudioServer.IsBusMute(bus));
            slider.Value = -30;
            Assert.True(AudioServer.IsBusMute(bus));
        }
        // Master ends at -3 so that the written file can be checked for that value later; the
        // other sliders stay at -30.
        Player.Child<HSlider>(options, "MasterVolumeSlider").Value = -3;

        TheGame.Click(Player.Child<BaseButton>(options, "AudioBackButton"));
        TheGame.Click(Player.Child<BaseButton>(options, "GraphicsButton"));
        var settings = GlobalCurrentRunManager.SettingsSaveData;
        // Fullscreen is clicked off only when the saved settings have it on, so the windowed check
        // holds whatever state earlier tests left.
        if (settings.FullscreenEnabled)
            TheGame.Click(Player.Child<BaseButton>(options, "FullscreenButton"));
        Assert.Equal(DisplayServer.WindowMode.Windowed, DisplayServer.WindowGetMode());
        TheGame.Click(Player.Child<BaseButton>(options, "WindowSizeLargerButton"));
        // One larger click is expected to give a window of 1520 by 855.
        Assert.Equal(new Vector2I(1440 + 5 * 16, 810 + 5 * 9), DisplayServer.WindowGetSize());
        TheGame.Click(Player.Child<BaseButton>(options, "WindowSizeSmallerButton"));
        TheGame.Click(Player.Child<BaseButton>(options, "WindowSizeSmallerButton"));
        // One larger click followed by two smaller ones must leave the stored WindowSize at -5.
        Assert.Equal(-5, settings.WindowSize);
        // VSync and borderless are toggled from whatever the saved settings hold, so each assert
        // expects the opposite of the value read just before the click.
        bool vsync = settings.VsyncEnabled;
        TheGame.Click(Player.Child<BaseButton>(options, "VSyncButton"));
        Assert.Equal(vsync ? DisplayServer.VSyncMode.Disabled : DisplayServer.VSyncMode.Enabled, DisplayServer.WindowGetVsyncMode());
        bool borderless = settings.BorderlessEnabled;
        TheGame.Click(Player.Child<BaseButton>(options, "BorderlessButton"));
        Assert.Equal(!borderless, DisplayServer.WindowGetFlag(DisplayServer.WindowFlags.Borderless));
        // Fullscreen goes back on last and must be the exclusive mode, not the plain Fullscreen
        // mode.
        TheGame.Click(Player.Child<BaseButton>(options, "FullscreenButton"));
        Assert.Equal(DisplayServer.WindowMode.ExclusiveFullscreen, DisplayServer.WindowGetMode());

        string file = Path.Combine(TheGame.UserDir, "settings_save_game.save");
        // With the file deleted, the one read after Back can only have been written by closing the
        // popup.
        File.Delete(file);
        TheGame.Tap("Back");
        TheGame.Seconds(1);
        // One second after Back the popup must be gone, and the new JSON must hold both the -3
        // master volume and the toggled borderless flag.
        Assert.Null(Player.Popup<OptionsPopup>());
        var written = TheGame.ReadJson<SettingsSaveData>(file);
        Assert.Equal(-3, written.MasterVolume);
        Assert.Equal(!borderless, written.BorderlessEnabled);
    }

    [Fact]
    public void ExitSavesTheGameAndQuits()
    {
        var options = OpenOptions();
        string file = Path.Combine(TheGame.UserDir, "save_game.save");
        // Deleting the save first means the file can exist after the exit click only because that
        // click wrote it.
        File.Delete(file);
        TheGame.Click(Player.Child<BaseButton>(options, "ExitButton"));
        Assert.True(TheGame.Tree.QuitRequested);
        Assert.True(File.Exists(file));
        Player.Settle();
    }

    [Fact]
    public void FullResetStartsANewRunInTank1KeepingObjectivesAndAchievements()
    {
        Player.Settle();
        // ToDictionary takes copies, so the comparison after the reset is against the values from
        // before it, not against dictionaries the reset may change.
        var objectives = GlobalCurrentRunManager.SaveData.Objectives.ToDictionary(p => p.Key, p => p.Value);
        var achievements = GlobalCurrentRunManager.SaveData.Achievements.ToDictionary(p => p.Key, p => p.Value);
        // 777 gold marks the old run, so the reset is seen to replace it with the starting money.
        GlobalCurrentRunManager.SaveData.CurrentGold = 777;
        var options = OpenOptions();
        TheGame.Click(Player.Child<BaseButton>(options, "OptionsButton"));
        TheGame.Click(Player.Child<BaseButton>(options, "ResetPageButton"));
        TheGame.Click(Player.Child<BaseButton>(options, "ResetPageYesButton"));
        TheGame.Seconds(3);
        var save = GlobalCurrentRunManager.SaveData;
        // The gold is compared to one decimal place.
        Assert.Equal(GlobalDataManagerStartingMoney(), save.CurrentGold, 1);
        Assert.Equal("TANK_1", save.LastTankViewed);
        Assert.Equal(0, save.Stats["PRESTIGE"]);
        Assert.Equal(objectives, save.Objectives);
        Assert.Equal(achievements, save.Achievements);
        // Exactly one World may remain outside the deletion queue, so the reset replaced the tank
        // instead of adding a second one.
        Assert.Single(TheGame.All<World>(), w => !w.IsQueuedForDeletion());
        Assert.Contains(save.Frogs, f => f.Pending && f.FrogDataId == "TREE_FROG_1");
        Player.Settle();
    }

    private static double GlobalDataManagerStartingMoney() => GlobalDataManager.SetupDataRaw.StartingMoney;
}

/// <summary>
/// With no collection attribute this class is outside the shared "game" collection; it starts its
/// own host in a fresh folder.
/// </summary>
public class SettingsRestartTests
{
    [Fact]
    public void NextStartLoadsAndAppliesTheSettingsFile()
    {
        string home = TheGame.NewFolder();
        // A WindowSize of 15 is written so that it can be found later in the host output as a line
        // of its own.
        TheGame.WriteJson(TheGame.SavePath(home, "settings_save_game.save"),
            new SettingsSaveData { WindowSize = 15, FullscreenEnabled = false, MasterVolume = -7, CroakDensity = 12 });
        string output = TheGame.RunHost(home, 3);
        Assert.Contains("load local settings successful", output);
        // Carriage returns are stripped so that "\n15\n" also matches output with Windows line
        // endings.
        Assert.Contains("\n15\n", output.Replace("\r", ""));
    }
}
