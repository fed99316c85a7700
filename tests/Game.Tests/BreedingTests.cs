using System.Linq;
using Game.scenes.global;
using Game.scenes.global.ui.pop_ups;
using Godot;
using Xunit;

namespace FrogTanks.Tests;

[Collection("game")]
public class BreedingTests
{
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
        var parents = Player.TankFrogs.Where(f => f.TimeLeftUntilGrown <= 0 && !f.HasBreed).Take(2).ToList();
        int bred = Player.Save.TotalFrogsBreed;
        int frogs = Player.Save.Frogs.Count;

        Player.ClickUI("BreedingButton");
        TheGame.Seconds(0.5);
        var popup = GlobalPopupManager.BreedingPopup;
        Assert.True(popup.Visible);
        PickParent(popup, "ParentOneButton", parents[0]);
        PickParent(popup, "ParentTwoButton", parents[1]);
        double gold = Player.Save.CurrentGold;
        TheGame.Click(Player.Child<BaseButton>(popup, "BreedButton"));
        double price = GlobalDataManager.SetupDataRaw.BreedingCostMultiplyer * (parents[0].SellPrice + parents[1].SellPrice);
        Assert.InRange(gold - Player.Save.CurrentGold, price - 0.5, price);
        var breeding = Assert.Single(Player.Save.Breedings.Values);
        Assert.All(parents, p => Assert.Equal(breeding.Id, p.BreedingId));

        TheGame.Seconds(breeding.MaximumTime + 2);
        Assert.Empty(Player.Save.Breedings);
        Assert.Equal(frogs + 1, Player.Save.Frogs.Count);
        var baby = Player.Save.Frogs.Last();
        Assert.True(baby.Pending);
        Assert.Equal(parents[0].FrogDataId, baby.FrogDataId);
        Assert.Equal(parents.Select(p => p.Qualities[0].QualityId), baby.PendingQualities.Select(q => q.QualityId));
        Assert.Equal(bred + 1, Player.Save.TotalFrogsBreed);
        Assert.True(Player.Save.Achievements["BREED_1"]);
        Player.Settle();
    }
}
