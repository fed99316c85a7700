/*
 * Checks the progress the player sees: the achievements popup, first-discovery and unlock popups,
 * the croakpedia, the stats page, the tutorial objectives, and achievements earned in play. Most
 * tests drive the shared running game through the Player and TheGame helpers and compare UI text
 * with the save data and the loaded game data; popup text is collected in Player.Seen, so tests
 * clear it just before the step whose popups they expect. TutorialTests has a collection of its
 * own. AchievementRunTests edits a save file between two host runs instead of using the shared
 * game.
 */
using System.Collections.Generic;
using System.Linq;
using Game.scenes.entities;
using Game.scenes.global;
using Game.scenes.global.ui.pop_ups;
using Game.scenes.global.ui.pop_ups.achievements;
using Game.scenes.global.ui.pop_ups.stat_values;
using Game.scenes.global.ui.pop_ups.stats;
using Game.scripts.Save;
using Godot;
using Xunit;
using ZallaRo;

namespace FrogTanks.Tests;

[Collection("game")]
public class ProgressTests
{
    [Fact]
    public void AchievementsPopupShowsOneCardPerAchievementCompletedFirst()
    {
        Player.Settle();
        // With gold raised to 2000, buying a pack must leave MONEY_1000 complete, so at least one
        // card is done when the popup opens.
        Player.Save.CurrentGold = 2000;
        Player.BuyPack("FROG_PACK_1");
        Assert.True(Player.Save.Achievements["MONEY_1000"]);

        Player.Settle();
        Player.ClickUI("AchievementsButton");
        TheGame.Seconds(0.5);
        var popup = Player.Popup<AchievementsPopup>();
        var cards = Player.Child<Node>(popup, "AchievementsHolder").GetChildren().OfType<AchievementCard>().ToList();
        // The popup holds exactly one card for each achievement in the loaded data.
        Assert.Equal(GlobalDataManager.AchievementDataRaw.Count, cards.Count);
        var done = cards.Select(c => Player.Save.Achievements[c.AchievementData.Id]).ToList();
        // Sorting the completion flags in descending order leaves them unchanged only if every
        // done card comes before every open one; for example [true, true, false] passes and [true,
        // false, true] fails.
        Assert.Equal(done.OrderByDescending(d => d), done);
        // The label counts only the completed cards, for example "3 achievements completed".
        Assert.Equal($"{done.Count(d => d)} achievements completed", Player.Child<RichTextLabel>(popup, "AchievementPercent").Text);
        Player.Settle();
    }

    [Fact]
    public void FirstDiscoveriesShowTheirNewFrogPopupsInTurnAndTheUnlockPopups()
    {
        Player.ResetRun();
        // Two more kinds queued as the safety frog is, so all three are new to this run.
        GlobalFrogManager.AddPendingFrog(GlobalDataManager.FrogDataRaw["TREE_FROG_2"]);
        GlobalFrogManager.AddPendingFrog(GlobalDataManager.FrogDataRaw["POND_FROG_1"]);
        Player.Settle();
        // Seen is cleared after settling, so only popups shown while the queued frogs grow are
        // counted.
        Player.Seen.Clear();
        // 250 seconds of play must be long enough for all three discovery popups and both unlock
        // popups to have appeared.
        TheGame.Seconds(250);
        Player.Settle();
        foreach (var id in new[] { "TREE_FROG_1", "TREE_FROG_2", "POND_FROG_1" })
        {
            var data = GlobalDataManager.FrogDataRaw[id];
            string name = $"[center]{data.Name}[/center]";
            // Each discovery popup is one Seen entry that starts with the frog's centred name and
            // a bar and ends with its pack's centred name, such as
            // "[center]X[/center]|…[center]Y[/center]".
            Assert.Contains(Player.Seen, s => s.StartsWith(name + "|") && s.EndsWith($"[center]{GlobalDataManager.ShopFrogPackDataRaw[data.ShopPackDataId].Name}[/center]"));
        }
        Assert.Contains($"[center]{GlobalDataManager.ObjectiveDataRaw["TANK_UNLOCKED"].ObjectiveTitlePopupText}[/center]", Player.Seen);
        Assert.Contains($"[center]{GlobalDataManager.ObjectiveDataRaw["PACK_UNLOCKED"].ObjectiveTitlePopupText}[/center]", Player.Seen);
    }

    [Fact]
    public void CroakpediaShowsEachPacksFrogsAndADiscoveredFrogsDetail()
    {
        Player.Settle();
        // Adds an adult frog only when nothing has been discovered yet, so the detail click below
        // always has a discovered icon to pick.
        if (!Player.Save.DiscoveredFrogs.Values.Any(v => v != null))
            Player.AddAdultFrogs(1);
        Player.ClickUI("CroakpediaButton");
        TheGame.Seconds(0.5);
        var popup = GlobalPopupManager.StatsPopup;
        Assert.True(popup.Visible);
        // Cards queued for deletion or outside the tree are dropped, so only the live popup's
        // cards are counted.
        var packs = TheGame.All<StatPackCard>().Where(c => !c.IsQueuedForDeletion() && c.IsInsideTree()).ToList();
        // ALL_FROGS_PACK gets no card, and both sides are sorted so that the order on screen does
        // not matter.
        Assert.Equal(GlobalDataManager.ShopFrogPackDataRaw.Keys.Where(k => k != "ALL_FROGS_PACK").OrderBy(k => k), packs.Select(p => p.PackData.Id).OrderBy(k => k));
        // The label counts the discovered kinds, those with a non-null entry.
        int discovered = Player.Save.DiscoveredFrogs.Values.Count(v => v != null);
        Assert.Equal($"{discovered} - frogs discovered", Player.Child<RichTextLabel>(popup, "DiscoveredPercent").Text);
        var icons = TheGame.All<StatFrogIcon>().Where(i => !i.IsQueuedForDeletion() && i.IsInsideTree()).ToList();
        Assert.Equal(GlobalDataManager.FrogDataRaw.Count, icons.Count);
        var found = icons.First(i => Player.Save.DiscoveredFrogs[i.FrogData.Id] != null);
        TheGame.Click(found);
        var detail = Player.Popup<StatFrogSelected>();
        Assert.NotNull(detail);
        Assert.Equal($"[center]{found.FrogData.Name}[/center]", Player.Child<RichTextLabel>(detail, "FrogName").Text);
        var hidden = icons.FirstOrDefault(i => Player.Save.DiscoveredFrogs[i.FrogData.Id] == null);
        TheGame.Tap("Back");
        if (hidden != null)
        {
            // If an undiscovered icon exists, clicking it must not open a detail popup: the number
            // of live StatFrogSelected nodes stays the same.
            int before = Player.PopupUI.GetChildren().OfType<StatFrogSelected>().Count(p => !p.IsQueuedForDeletion());
            TheGame.Click(hidden);
            Assert.Equal(before, Player.PopupUI.GetChildren().OfType<StatFrogSelected>().Count(p => !p.IsQueuedForDeletion()));
        }
        Player.Settle();
    }

    [Fact]
    public void StatsPageShowsACardPerStatWithThePlayersValuesAlsoAfterAnUpgrade()
    {
        Player.ResetRun();
        // Opens the stats page, checks it against the data folder and the save, closes it and
        // expects no popup left. It runs once on a fresh run and again after an upgrade.
        void CheckPage()
        {
            Player.ClickUI("StatButton");
            TheGame.Seconds(0.5);
            var page = Player.Popup<StatValuePopup>();
            var cards = Player.Child<Node>(page, "StatHolder").GetChildren().OfType<StatCard>().ToDictionary(c => c.StatData.Id);
            // Card ids must match the stat file names in data/stats, in ordinal order, so there is
            // one card per file and the cards appear in file-name order.
            var files = System.IO.Directory.GetFiles(System.IO.Path.Combine(TheGame.ProjectDir, "data", "stats")).OrderBy(f => f, System.StringComparer.Ordinal);
            Assert.Equal(files.Select(System.IO.Path.GetFileNameWithoutExtension), cards.Keys);
            string Value(string id) => Player.Child<RichTextLabel>(cards[id], "Value").Text;
            var stats = Player.Save.Stats;
            // Each stat has its own format inside the centre tags: MAX_FROGS shows the raw value,
            // FLY_VALUE shows a dollar sign and the GlobalDoubleFormatter text, BURPED_FLY_VALUE
            // shows a percent sign.
            Assert.Equal($"[center] {stats["MAX_FROGS"]} [/center]", Value("MAX_FROGS"));
            Assert.Equal($"[center] ${GlobalDoubleFormatter.DisplayFormat(stats["FLY_VALUE"])} [/center]", Value("FLY_VALUE"));
            Assert.Equal($"[center] %{stats["BURPED_FLY_VALUE"]} [/center]", Value("BURPED_FLY_VALUE"));
            // PRESTIGE is left out of the title check; at prestige 0 its card must be hidden.
            Assert.All(cards.Values.Where(c => c.StatData.Id != "PRESTIGE"), c => Assert.Equal(c.StatData.Name, Player.Child<RichTextLabel>(c, "Title").Text));
            Assert.Equal(0, stats["PRESTIGE"]);
            Assert.False(cards["PRESTIGE"].Visible);
            TheGame.Click(Player.Child<BaseButton>(page, "BackButton"));
            TheGame.Seconds(1);
            Assert.False(GlobalPopupManager.CurrentlyHasPopup);
        }
        CheckPage();

        var upgrade = Player.OpenShopAtTheUpgrade();
        double max = Player.Save.Stats["MAX_FROGS"];
        Player.Save.CurrentGold = 1000;
        // With 1000 gold the buy must raise MAX_FROGS, and the second page check must then show
        // the new value.
        TheGame.Click(Player.Child<BaseButton>(upgrade, "BuyButton"));
        Assert.True(Player.Save.Stats["MAX_FROGS"] > max);
        Player.Settle();
        CheckPage();
    }
}

/// <summary>
/// A collection of its own keeps these tests apart from the shared "game" collection.
/// </summary>
[Collection("game: tutorial first")]
public class TutorialTests
{
    /// <summary>
    /// Holds the CreateFly action for half a second, then releases it and steps two frames so that
    /// the release is handled.
    /// </summary>
    private static void SpawnFlies()
    {
        Input.ActionPress("CreateFly");
        TheGame.Seconds(0.5);
        Input.ActionRelease("CreateFly");
        TheGame.Frames(2);
    }

    [Fact]
    public void TutorialObjectivesStartInOrderAndEachCompletesOnItsEvent()
    {
        Player.Settle();
        // The steps are listed in the order the tutorial must make them active; each pairs an
        // objective id with the action that should complete it.
        var steps = new (string Id, System.Action Act)[]
        {
            ("TUTORIAL_SPAWN_FLY", SpawnFlies),
            ("BUY_FIRST_FROG", () => { Player.Save.CurrentGold += 10; Player.BuyPack("FROG_PACK_1"); }),
            ("CLICK_PENDING_FROG", Player.Settle),
            ("FIRST_FROG_GROWN", () => TheGame.Seconds(100)),
            ("FROGGY_MODE_UNLOCKED", () => { }),
            ("SELL_FROG", () =>
            {
                Player.Settle();
                // Clicks an adult frog, waits a second and taps Back; that sequence must complete
                // SELL_FROG.
                Player.ClickFrog(TheGame.All<FrogEntity>().First(f => f.FrogSaveData.TimeLeftUntilGrown <= 0));
                TheGame.Seconds(1);
                TheGame.Tap("Back");
            }),
        };
        foreach (var (id, act) in steps)
        {
            // Steps that are already complete are skipped, so the test also runs on a save partway
            // through the tutorial; the first incomplete step must be the active one.
            if (GlobalObjectiveManager.IsObjectiveComplete(id))
                continue;
            Assert.True(GlobalObjectiveManager.IsObjectiveActive(id), id + " should be the active step");
            // Seen is cleared before the action, so the objective's title popup counts only if it
            // appears during this step.
            Player.Seen.Clear();
            act();
            Assert.True(GlobalObjectiveManager.IsObjectiveComplete(id), id + " should be complete");
            Player.Settle();
            Assert.Contains($"[center]{GlobalDataManager.ObjectiveDataRaw[id].ObjectiveTitlePopupText}[/center]", Player.Seen);
        }
        // Every step id must end up as a key in the saved objectives.
        Assert.True(Player.Save.Objectives.Keys.Count(k => steps.Any(s => s.Id == k)) == steps.Length);
    }

}

/// <summary>
/// Outside any collection, so it runs its own host in a fresh folder and never touches the shared
/// game.
/// </summary>
public class AchievementRunTests
{
    /// <summary>
    /// A save with two adult parents of epic quality breeding, two kinds of frog about to grow up
    /// with epic qualities, and 2000 gold: playing it completes the achievements those earn.
    /// </summary>
    [Fact]
    public void DiscoveryEpicMoneyAndBreedingAchievementsCompleteInPlay()
    {
        string home = TheGame.NewFolder();
        // A first host run in the new folder creates a real save_game.save to edit.
        TheGame.RunHost(home, 305, fps: 1);
        string file = TheGame.SavePath(home, "save_game.save");
        var save = TheGame.ReadJson<GameSaveData>(file);
        // Builds a common tank-1 frog with one EPIC income quality: applied with value 10 when
        // epicNow, otherwise placed in PendingQualities with value 0.
        FrogSaveData Frog(string id, string kind, int left, bool epicNow)
        {
            var frog = new FrogSaveData
            {
                Id = id, FrogDataId = kind, WorldId = "TANK_1", BornInWorldId = "TANK_1", RarityId = "COMMON",
                PackPurchasedFrom = "FROG_PACK_1", TimeLeftUntilGrown = left, SellPrice = 20, BabySellPrice = 5,
            };
            var epic = new FrogSaveQuality { QualityId = "EPIC", QualityType = "LOCAL_FROG_INCOME_VALUE_STAT", QualityValue = epicNow ? 10 : 0 };
            if (epicNow) frog.Qualities.Add(epic); else frog.PendingQualities.Add(epic);
            return frog;
        }
        var mum = Frog("mum", "TREE_FROG_1", 0, true);
        var dad = Frog("dad", "TREE_FROG_1", 0, true);
        // The parents share breeding id b1, and the breeding record below names them by id, so the
        // link runs both ways.
        mum.BreedingId = dad.BreedingId = "b1";
        mum.HasBreed = dad.HasBreed = true;
        // Replaces every frog: two epic adults that are breeding plus two babies of different
        // kinds, 20 from grown, so growing them discovers two kinds.
        save.Frogs = new List<FrogSaveData> { mum, dad, Frog("a", "TREE_FROG_1", 20, false), Frog("b", "TREE_FROG_2", 20, false) };
        save.Breedings = new Dictionary<string, BreedingSaveData>
        {
            ["b1"] = new BreedingSaveData { Id = "b1", TankId = "TANK_1", FrogSaveOneId = "mum", FrogSaveTwoId = "dad", TimeLeftUntilCompleted = 10, MaximumTime = 60 },
        };
        save.CurrentGold = 2000;
        save.UnixSaveTime = (int)System.DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        TheGame.WriteJson(file, save);

        // The second run plays the edited save, and the save it writes back is the one checked.
        TheGame.RunHost(home, 301, fps: 1);
        var played = TheGame.ReadJson<GameSaveData>(file);
        foreach (var id in new[] { "MONEY_1000", "FROGS_DISCOVERED_2", "TREE_FROGS_PACK", "EPIC_FROG_1", "BREED_1", "DOUBLE_EPIC_BREED" })
            Assert.True(played.Achievements[id], id);
        // Nothing in this setup earns GOLDEN_FLY_1, so it must stay incomplete, and exactly one
        // breeding must be counted.
        Assert.False(played.Achievements["GOLDEN_FLY_1"]);
        Assert.Equal(1, played.TotalFrogsBreed);
    }
}
