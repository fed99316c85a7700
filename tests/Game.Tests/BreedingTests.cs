/*
 * Drives breeding through the game's own buttons and checks the save it leaves. The first test
 * uses the one shared game of the "game" collection: it picks two unbred adults as parents in the
 * breeding popup, pays, waits the breeding out, then checks the pending baby, the counters, the
 * objective popup and the parents' cards. The second test edits a save between two runs of the
 * host in child processes, so a breeding stored partway through must finish after a restart.
 */
using System.Linq;
using Game.scenes.global;
using Game.scenes.global.ui.pop_ups;
using Game.scripts.Save;
using Godot;
using Xunit;

namespace FrogTanks.Tests;

[Collection("game")]
public class BreedingTests
{
    /// <summary>
    /// Clicks a parent slot, then the Select button on the chosen frog's card in the list that
    /// opens; the half-second waits let each popup open or close before the next click.
    /// </summary>
    private static void PickParent(BreedingPopup popup, string slot, FrogSaveData frog)
    {
        TheGame.Click(Player.Child<BaseButton>(popup, slot));
        TheGame.Seconds(0.5);
        var select = Player.Child<BaseButton>(GlobalFrogManager.FrogCards[frog.Id], "SelectForBreedingButton");
        Assert.True(select.Visible);
        TheGame.Click(select);
        TheGame.Seconds(0.5);
    }

    [Fact]
    public void TwoAdultsBreedFromTheBreedingButtonIntoAPendingBabyWithTheirQualities()
    {
        Player.Settle();
        // Only grown frogs that have not bred can be parents, so any shortfall from two is bought
        // and grown.
        int adults = Player.TankFrogs.Count(f => f.TimeLeftUntilGrown <= 0 && !f.HasBreed);
        if (adults < 2)
            Player.AddAdultFrogs(2 - adults);
        // Enough kinds discovered, as a save that has found them holds it; the tank reload rebuilds the popup.
        foreach (var kind in Player.Save.DiscoveredFrogs.Keys.ToList())
            Player.Save.DiscoveredFrogs[kind] ??= "COMMON";
        TheGame.Tap("Tank1");
        TheGame.Seconds(3);
        Player.Settle();
        Player.Save.CurrentGold = 1000;
        // The first two eligible frogs become parents; parents[0] goes in slot one, and the baby's
        // kind and the first pending quality follow it.
        var parents = Player.TankFrogs.Where(f => f.TimeLeftUntilGrown <= 0 && !f.HasBreed).Take(2).ToList();
        int bred = Player.Save.TotalFrogsBreed;
        int frogs = Player.Save.Frogs.Count;

        Player.ClickUI("BreedingButton");
        TheGame.Seconds(0.5);
        var popup = GlobalPopupManager.BreedingPopup;
        Assert.True(popup.Visible);
        PickParent(popup, "ParentOneButton", parents[0]);
        // Backing out of the first slot's list keeps its parent, and out of the second slot's list.
        TheGame.Click(Player.Child<BaseButton>(popup, "ParentOneButton"));
        TheGame.Seconds(0.5);
        TheGame.Tap("Back");
        TheGame.Seconds(0.5);
        TheGame.Click(Player.Child<BaseButton>(popup, "ParentTwoButton"));
        TheGame.Seconds(0.5);
        // The frog already in slot one is not offered again for slot two.
        Assert.False(Player.Child<BaseButton>(GlobalFrogManager.FrogCards[parents[0].Id], "SelectForBreedingButton").Visible);
        TheGame.Tap("Back");
        TheGame.Seconds(0.5);
        Assert.Equal(GlobalDataManager.FrogDataRaw[parents[0].FrogDataId].Name, Player.Child<Button>(popup, "ParentOneButton").Text);
        PickParent(popup, "ParentTwoButton", parents[1]);
        double gold = Player.Save.CurrentGold;
        TheGame.Click(Player.Child<BaseButton>(popup, "BreedButton"));
        // The charge is the multiplier times the parents' summed sell price, and it may fall short
        // of that by up to half a unit; with a multiplier of 0.5 and prices 3 and 4, any drop from
        // 3 to 3.5 passes.
        double price = GlobalDataManager.SetupDataRaw.BreedingCostMultiplyer * (parents[0].SellPrice + parents[1].SellPrice);
        Assert.InRange(gold - Player.Save.CurrentGold, price - 0.5, price);
        var breeding = Assert.Single(Player.Save.Breedings.Values);
        Assert.All(parents, p => Assert.Equal(breeding.Id, p.BreedingId));

        // Seen is emptied so the objective check below sees only the popups this breeding raised.
        Player.Seen.Clear();
        // Two seconds past the longest the breeding can take, at 60 frames per second.
        TheGame.Seconds(breeding.MaximumTime + 2);
        Assert.Empty(Player.Save.Breedings);
        Assert.Equal(frogs + 1, Player.Save.Frogs.Count);
        var baby = Player.Save.Frogs.Last();
        Assert.True(baby.Pending);
        Assert.Equal(parents[0].FrogDataId, baby.FrogDataId);
        // The pending qualities are each parent's first quality, in slot order.
        Assert.Equal(parents.Select(p => p.Qualities[0].QualityId), baby.PendingQualities.Select(q => q.QualityId));
        Assert.Equal(bred + 1, Player.Save.TotalFrogsBreed);
        Assert.True(Player.Save.Achievements["BREED_1"]);
        Player.Settle();
        // Settle records an objective popup's title text as shown, with its centering tags.
        Assert.Contains($"[center]{GlobalDataManager.ObjectiveDataRaw["BREEDING_COMPLETE"].ObjectiveTitlePopupText}[/center]", Player.Seen);

        // The parents are mated: their cards offer Sell, Lock and Move again after a tank reload, and sell-all takes them.
        TheGame.Tap("Tank1");
        TheGame.Seconds(3);
        Player.Settle();
        Player.ClickUI("CurrentFrogsButton");
        TheGame.Seconds(0.5);
        foreach (var parent in parents)
        {
            // Finishing the breeding clears each parent's link to it.
            Assert.Null(parent.BreedingId);
            var card = GlobalFrogManager.FrogCards[parent.Id];
            Assert.True(Player.Child<Control>(card, "MatedText").Visible);
            Assert.False(Player.Child<Control>(card, "BreedingText").Visible);
            Assert.All(new[] { "SellButton", "LockButton", "MoveButton" }, b => Assert.True(Player.Child<Control>(card, b).Visible));
        }
        var sellAdults = Player.Child<BaseButton>(GlobalPopupManager.CurrentFrogsPopup, "SellAllAdultFrogsButton");
        TheGame.Click(sellAdults);
        // Sell-all needs a second click before it sells, as a single frog's sale does.
        TheGame.Click(sellAdults);
        Assert.DoesNotContain(Player.Save.Frogs, f => parents.Any(p => p.Id == f.Id));
        Player.Settle();
    }
}

/// <summary>
/// This class is outside the "game" collection: it starts its own games in child processes, each
/// with a fresh data folder that holds the save file.
/// </summary>
public class BreedingRestartTests
{
    [Fact]
    public void ABreedingRestoredAtTheNextStartCompletesAndLeavesItsParentsMated()
    {
        string home = TheGame.NewFolder();
        // The first run writes a save file for the test to edit.
        TheGame.RunHost(home, 305, fps: 1);
        string file = TheGame.SavePath(home, "save_game.save");
        var save = TheGame.ReadJson<GameSaveData>(file);
        // Hatched adults, each already linked to the breeding below through its key "breeding".
        FrogSaveData Parent(string id) => new()
        {
            Id = id, FrogDataId = "TREE_FROG_1", WorldId = "TANK_1", BornInWorldId = "TANK_1", RarityId = "COMMON",
            PackPurchasedFrom = "FROG_PACK_1", BabySellPrice = 5, BreedingId = "breeding", HasBreed = true,
            Qualities = { new FrogSaveQuality { QualityId = "COMMON", QualityType = "LOCAL_FROG_INCOME_VALUE_STAT", QualityValue = 2 } },
        };
        // Only these two frogs are kept, so a count of three after the restart means one baby.
        save.Frogs = new() { Parent("one"), Parent("two") };
        // Half its time is left, so the second run must get through the remaining 5 for the
        // breeding to complete.
        save.Breedings = new() { ["breeding"] = new BreedingSaveData { Id = "breeding", TankId = "TANK_1", FrogSaveOneId = "one", FrogSaveTwoId = "two", TimeLeftUntilCompleted = 5, MaximumTime = 10 } };
        TheGame.WriteJson(file, save);

        TheGame.RunHost(home, 305, fps: 1);
        var after = TheGame.ReadJson<GameSaveData>(file);
        Assert.Empty(after.Breedings);
        // Both parents stay marked as having bred, and their link to the breeding is cleared.
        Assert.All(after.Frogs.Where(f => f.Id is "one" or "two"), p => Assert.True(p.BreedingId == null && p.HasBreed));
        Assert.Equal(3, after.Frogs.Count);
    }
}
