/*
 * Checks the fresh boot state of the shared game and that saves get written. It then restarts the
 * game host on fresh home folders to check that a save is loaded and that time away pays income.
 * The boot checks read values recorded at startup, so earlier tests cannot change them. The
 * restart tests edit the save file between runs, backdating UnixSaveTime so the next start counts
 * the gap as time away. They then read the written JSON back to check frogs and gold.
 */
using System;
using System.IO;
using System.Linq;
using Game.scenes.global;
using Game.scenes.main.entities;
using Game.scripts.Save;
using Godot;
using Xunit;

namespace FrogTanks.Tests;

[Collection("game")]
public class StartTests
{
    [Fact]
    public void NewGameOpensStartMenuInTank1WithSafetyFrogPending()
    {
        // Only the access matters and the value is discarded, because the assertions below read
        // values recorded when the game booted.
        _ = TheGame.Tree;
        Assert.Equal("TANK_1", TheGame.TankAtBoot);
        Assert.Contains("OptionsPopup", TheGame.PopupsAtBoot);
        Assert.DoesNotContain("CatchupPopup", TheGame.PopupsAtBoot);
        // A new game starts with exactly one pending frog, a TREE_FROG_1.
        Assert.Equal(new[] { "TREE_FROG_1" }, TheGame.PendingAtBoot);
        Assert.Single(TheGame.All<World>());
    }

    [Fact]
    public void Temp1KeyAndWindowCloseEachWriteTheSave()
    {
        Player.Settle();
        string file = Path.Combine(TheGame.UserDir, "save_game.save");
        // Deleting the file first means its existence afterwards proves this action wrote it.
        File.Delete(file);
        TheGame.Tap("Temp1");
        Assert.True(File.Exists(file));
        Assert.Equal(GlobalCurrentRunManager.SaveData.Frogs.Count, TheGame.ReadJson<GameSaveData>(file).Frogs.Count);

        File.Delete(file);
        // Sends the window-close request through the whole tree, as the window manager would, then
        // gives the handlers one frame.
        TheGame.Tree.Root.PropagateNotification((int)Node.NotificationWMCloseRequest);
        TheGame.Frames(1);
        Assert.True(File.Exists(file));
    }
}

/// <summary>
/// Not in the "game" collection: each test starts its own game host on a new folder, apart from the
/// shared game.
/// </summary>
public class RestartTests
{
    [Fact]
    public void AutosaveAfterFiveMinutesIsLoadedByTheNextStart()
    {
        string home = TheGame.NewFolder();
        // 305 s at one frame per second runs just past the five-minute autosave.
        string first = TheGame.RunHost(home, 305, fps: 1);
        Assert.Contains("[GAME MODE] Playing Release", first);
        Assert.DoesNotContain("Exception", first);
        Assert.Contains("save local successful", first);
        var saved = TheGame.ReadJson<GameSaveData>(TheGame.SavePath(home, "save_game.save"));
        var safetyFrog = Assert.Single(saved.Frogs);
        // No frog has been opened, so the safety frog is still pending in the autosave.
        Assert.True(safetyFrog.Pending);

        string second = TheGame.RunHost(home, 305, fps: 1);
        Assert.Contains("load local successful", second);
        var reloaded = TheGame.ReadJson<GameSaveData>(TheGame.SavePath(home, "save_game.save"));
        Assert.Equal(safetyFrog.Id, Assert.Single(reloaded.Frogs).Id);
        // Gold is unchanged across the second run, and the single frog keeps its Id, so loading
        // did not create a second safety frog.
        Assert.Equal(saved.CurrentGold, reloaded.CurrentGold);
    }

    /// <summary>An hour away with an adult frog and a frog 100 s from grown (its qualities fixed by breeding).</summary>
    private static GameSaveData SaveAnHourAgo(string home, int secondsAway)
    {
        // The first run creates the save file that is edited below.
        TheGame.RunHost(home, 305, fps: 1);
        string file = TheGame.SavePath(home, "save_game.save");
        var save = TheGame.ReadJson<GameSaveData>(file);
        // The two frogs differ only in Id and TimeLeftUntilGrown.
        FrogSaveData Frog(string id, int left) => new()
        {
            Id = id, FrogDataId = "TREE_FROG_1", WorldId = "TANK_1", BornInWorldId = "TANK_1", RarityId = "COMMON",
            PackPurchasedFrom = "FROG_PACK_1", TimeLeftUntilGrown = left, BabySellPrice = 5,
        };
        var adult = Frog("adult", 0);
        adult.Qualities.Add(new FrogSaveQuality { QualityId = "COMMON", QualityType = "LOCAL_FROG_INCOME_VALUE_STAT", QualityValue = 0 });
        var growing = Frog("growing", 100);
        // The growing frog gets PendingQualities rather than Qualities; once grown, it is expected
        // to hold them as Qualities.
        growing.PendingQualities.Add(new FrogSaveQuality { QualityId = "COMMON", QualityType = "LOCAL_FROG_INCOME_VALUE_STAT" });
        save.Frogs = new() { adult, growing };
        save.CurrentGold = 100;
        // Backdates the save time by secondsAway, so the next start sees that much time away.
        save.UnixSaveTime = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds() - secondsAway;
        TheGame.WriteJson(file, save);
        return save;
    }

    [Fact]
    public void HourAwayPaysTheAdultGrowsTheFrogAndPaysItOnceAfterGrowing()
    {
        string home = TheGame.NewFolder();
        SaveAnHourAgo(home, 3600);
        string output = TheGame.RunHost(home, 301, fps: 1);
        // This is a prefix check, because the reported time is 3600 plus the few seconds the start
        // took.
        Assert.Contains("seconds passed 36", output);
        var save = TheGame.ReadJson<GameSaveData>(TheGame.SavePath(home, "save_game.save"));
        var grown = save.Frogs.Single(f => f.Id == "growing");
        Assert.Equal(0, grown.TimeLeftUntilGrown);
        Assert.Equal("COMMON", Assert.Single(grown.Qualities).QualityId);
        // 100 + adult 6/min for the hour (360) + the grown frog 6/min x 1.02 for 3500 s (357),
        // then 5 minutes of both frogs' income in play (60.6), and the seconds the start took.
        Assert.InRange(save.CurrentGold, 877.5, 879.5);
    }

    [Fact]
    public void TimeAwayIsCappedAtTwelveHours()
    {
        string home = TheGame.NewFolder();
        SaveAnHourAgo(home, 2 * 24 * 3600);
        string output = TheGame.RunHost(home, 301, fps: 1);
        // The log reports the full 2 × 24 × 3600 = 172800 s, matched here by prefix. The
        // twelve-hour cap shows in the gold, not in this line.
        Assert.Contains("seconds passed 1728", output);
        var save = TheGame.ReadJson<GameSaveData>(TheGame.SavePath(home, "save_game.save"));
        // 100 + the adult for 12 h (4320) + the grown frog for 12 h less 100 s, then 5 minutes of play.
        Assert.InRange(save.CurrentGold, 100 + 4320 + 4310 * 1.02 + 60.6, 100 + 4320 + 4310 * 1.02 + 60.6 + 1);
    }
}
