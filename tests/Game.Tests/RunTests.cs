/*
 * Tests the economy and reset rules of a run on the shared game. It covers passive income over a
 * minute, a safety frog that is queued when a sale or purchase leaves no frogs and under ten gold,
 * and pack odds falling back to plain rarity weights after a reset. The prestige test captures
 * standard error around its whole walk: from the shop's locked prestige button, through growing
 * the last undiscovered kind, to a new run whose frog quality is scaled by the prestige count.
 */
using System;
using System.IO;
using System.Linq;
using Game.scenes.global;
using Game.scenes.global.ui.pop_ups;
using Game.scenes.global.ui.pop_ups.frogs;
using Godot;
using Xunit;

namespace FrogTanks.Tests;

[Collection("game")]
public class RunTests
{
    [Fact]
    public void PassiveIncomeIsCurrentIncomePerMinuteScaledByFrogIncome()
    {
        Player.Settle();
        // Adds an adult only when the tank has none, since the test needs income above zero.
        if (!Player.TankFrogs.Any(f => f.TimeLeftUntilGrown <= 0))
            Player.AddAdultFrogs(1);
        var save = Player.Save;
        // The gain per minute is CURRENT_INCOME raised by FROG_INCOME as a percentage; for
        // example, 6 income with 50 FROG_INCOME gives 6 * 1.5 = 9 gold.
        double perMinute = save.Stats["CURRENT_INCOME"] * (1 + save.Stats["FROG_INCOME"] / 100);
        Assert.True(perMinute > 0);
        double gold = save.CurrentGold;
        TheGame.Seconds(60);
        // The gain over exactly 60 seconds is compared to three decimal places.
        Assert.Equal(perMinute, save.CurrentGold - gold, 3);
    }

    [Fact]
    public void SellingTheLastFrogWithUnderTenGoldQueuesASafetyFrog()
    {
        Player.ResetRun();
        var frog = Assert.Single(Player.Save.Frogs);
        Assert.False(frog.Pending);
        Player.Save.CurrentGold = 0;
        Player.ClickUI("CurrentFrogsButton");
        TheGame.Seconds(0.5);
        var sell = Player.Child<BaseButton>(GlobalFrogManager.FrogCards[frog.Id], "SellButton");
        // The sale takes two clicks on the same SellButton, and afterwards the sold frog's timer
        // must be gone.
        TheGame.Click(sell);
        TheGame.Click(sell);
        Assert.False(GlobalFrogManager.FrogTimers.ContainsKey(frog.Id), "the sold baby's timer stays listed");
        var safety = Assert.Single(Player.Save.Frogs);
        Assert.True(safety.Pending);
        Assert.Equal("TREE_FROG_1", safety.FrogDataId);
        Player.Settle();
    }

    [Fact]
    public void AResetDropsTheOldRunsRarityBonusFromThePackOdds()
    {
        Player.Settle();
        var pack = GlobalDataManager.Packs["FROG_PACK_1"];
        // The last frog's AccumulatedWeight is compared with the plain sum of every frog's rarity
        // ShopDropWeight, so it serves as the pack's total weight.
        double Total() => pack.AvailableFrogs.Last().AccumulatedWeight;
        double plain = pack.FrogDatas.Sum(f => GlobalDataManager.GetRarityByFrogData(f).ShopDropWeight);
        // The rarity stat raised as an upgrade raises it.
        Player.Save.Stats["FROG_RARITY"] = 100;
        GlobalEventManager.Raise("FROG_RARITY", new StatChangedEvent { NewValue = 100 });
        Assert.True(Total() > plain);
        // After ResetRun the stat is 0 again and the total must equal the plain sum exactly, so no
        // bonus from the old run remains.
        Player.ResetRun();
        Assert.Equal(0, Player.Save.Stats["FROG_RARITY"]);
        Assert.Equal(plain, Total());
    }

    [Fact]
    public void NoSafetyFrogAtTenGoldButOneWhenAPurchaseLeavesLess()
    {
        Player.ResetRun();
        var frog = Assert.Single(Player.Save.Frogs);
        // Gold is set so that the sale brings it to at least 10; for example, a price of 5 starts
        // gold at 5 and ends at 10, while a price of 10 or more starts it at 0.
        Player.Save.CurrentGold = frog.BabySellPrice >= 10 ? 0 : 10 - frog.BabySellPrice;
        Player.ClickUI("CurrentFrogsButton");
        TheGame.Seconds(0.5);
        var sell = Player.Child<BaseButton>(GlobalFrogManager.FrogCards[frog.Id], "SellButton");
        TheGame.Click(sell);
        TheGame.Click(sell);
        // At 10 gold no safety frog is queued, so the frog list ends empty.
        Assert.Empty(Player.Save.Frogs);
        Player.Settle();

        // The max-frogs upgrade (unlocked by the finished tutorial) leaves under 10 gold.
        var upgrade = Player.OpenShopAtTheUpgrade();
        // Price plus 5 leaves 5 gold after the buy, with no frogs left, so a safety frog must be
        // queued.
        Player.Save.CurrentGold = GlobalDataManager.UpgradeDataRaw["MAX_FROGS_UPGRADE"].Price + 5;
        TheGame.Click(Player.Child<BaseButton>(upgrade, "BuyButton"));
        var safety = Assert.Single(Player.Save.Frogs);
        Assert.True(safety.Pending);
        Player.Settle();
    }

    [Fact]
    public void PrestigeUnlocksAtEnoughFrogsDiscoveredThenStartsANewRunOneHigherAndRaisesLaterFrogsStats()
    {
        // Standard error is redirected for the whole walk and restored in finally even when an
        // assert throws, so any exception text printed during prestige fails the test, even if it
        // was never thrown to the test.
        var errors = new StringWriter();
        var stderr = Console.Error;
        Console.SetError(errors);
        try
        {
            Prestige();
        }
        finally
        {
            Console.SetError(stderr);
        }
        Assert.DoesNotContain("Exception", errors.ToString());
    }

    private static void Prestige()
    {
        Player.ResetRun();
        // Every kind but the second pack's found, as a save that has found them holds it; the tank reload rebuilds the shop.
        foreach (var kind in Player.Save.DiscoveredFrogs.Keys.Where(k => k != "POND_FROG_1").ToList())
            Player.Save.DiscoveredFrogs[kind] ??= "COMMON";
        TheGame.Tap("Tank1");
        TheGame.Seconds(3);
        Player.Settle();
        Player.ClickUI("ShopButton");
        TheGame.Seconds(0.5);
        var shop = Player.Popup<ShopPopup>();
        Assert.True(Player.Child<Control>(shop, "MainPage").Visible);
        Assert.False(Player.Child<Control>(shop, "FrogPage").Visible);
        // The needed count is the prestige threshold minus the kinds discovered; with POND_FROG_1
        // still undiscovered it must be positive and shown in the label.
        int needed = GlobalDataManager.SetupDataRaw.PrestigeNeededFrogsDiscovered - Player.Save.DiscoveredFrogs.Values.Count(v => v != null);
        Assert.True(needed > 0);
        Assert.Equal($"[center]Discover {needed} more frogs[/center]", Player.Child<RichTextLabel>(shop, "PrestigeFrogCount").Text);
        TheGame.Click(Player.Child<BaseButton>(shop, "%PrestigeButton"));
        // While prestige is locked, the button must not open the prestige page.
        Assert.False(Player.Child<Control>(shop, "PrestigePage").Visible);
        TheGame.Tap("Back");
        TheGame.Seconds(1);
        Assert.False(GlobalPopupManager.CurrentlyHasPopup);

        // The last kind, grown, unlocks prestige.
        Player.Seen.Clear();
        Player.Save.CurrentGold += GlobalDataManager.ShopFrogPackDataRaw["FROG_PACK_2"].Price;
        Player.BuyPack("FROG_PACK_2");
        Player.Settle();
        // Waits for the newest frog's time left to grow plus two seconds.
        TheGame.Seconds(Player.Save.Frogs.Last().TimeLeftUntilGrown + 2);
        Player.Settle();
        Assert.Contains($"[center]{GlobalDataManager.ObjectiveDataRaw["PRESTIGE_UNLOCKED"].ObjectiveTitlePopupText}[/center]", Player.Seen);

        var objectives = Player.Save.Objectives.ToDictionary(p => p.Key, p => p.Value);
        double prestige = Player.Save.Stats["PRESTIGE"];
        Player.ClickUI("ShopButton");
        TheGame.Seconds(0.5);
        shop = Player.Popup<ShopPopup>();
        TheGame.Click(Player.Child<BaseButton>(shop, "%PrestigeButton"));
        Assert.True(Player.Child<Control>(shop, "PrestigePage").Visible);
        TheGame.Click(Player.Child<BaseButton>(shop, "PrestigeYesButton"));
        TheGame.Seconds(3);
        Assert.Equal(prestige + 1, Player.Save.Stats["PRESTIGE"]);
        Assert.Equal(objectives, Player.Save.Objectives);
        // After prestige the gold must equal the starting money, compared to zero decimal places.
        Assert.Equal(GlobalDataManager.SetupDataRaw.StartingMoney, Player.Save.CurrentGold, 0);

        // The safety frog grows with its quality raised by PrestigeFrogStatIncrease per prestige.
        Player.Settle();
        // The new run must hold exactly one frog, the safety frog.
        var frog = Player.Save.Frogs.Single();
        TheGame.Seconds(frog.TimeLeftUntilGrown + 2);
        Assert.False(frog.Pending, $"pending {frog.Pending} left {frog.TimeLeftUntilGrown} timers {GlobalFrogManager.FrogTimers.Count}");
        var quality = Assert.Single(frog.Qualities);
        var range = GlobalDataManager.QualityStatRangeDataRaw.Values.Single(r => r.QualityId == quality.QualityId && r.QualityStatId == quality.QualityType);
        double increase = Player.Save.Stats["PRESTIGE"] * GlobalDataManager.SetupDataRaw.PrestigeFrogStatIncrease;
        // The expected value is the range minimum scaled by PRESTIGE times
        // PrestigeFrogStatIncrease as a percentage; for example, a minimum of 10 at prestige 1
        // with an increase of 5 gives 10 * 1.05 = 10.5, compared to six decimal places.
        Assert.Equal(range.MinimumValue * (1 + increase / 100), quality.QualityValue, 6);
        Player.Settle();
    }
}
