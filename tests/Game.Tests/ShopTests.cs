/*
 * Drives the running game through the shop the way a player would: it clicks the shop button, the
 * frog page and a pack's buy button, then checks the save, the pending-frog icons, the purchase
 * event and the tank cap. All tests share one game, so each one starts from Player.Settle. Any
 * stat a test bends, such as MAX_FROGS, is put back before the asserts. Gold is set high before
 * buying. Gold checks use ranges because income keeps arriving while frames run.
 */
using System.Linq;
using Game.scenes.entities;
using Game.scenes.global;
using Game.scenes.global.ui.pop_ups;
using Game.scenes.global.ui.pop_ups.shop;
using Godot;
using Xunit;

namespace FrogTanks.Tests;

/// <summary>
/// Under xUnit, tests in the "game" collection run one at a time, so they never drive the shared
/// game at the same time.
/// </summary>
[Collection("game")]
public class ShopTests
{
    [Fact]
    public void BuyingAFrogPackQueuesAPendingFrogOfThatPack()
    {
        Player.Settle();
        Player.Save.CurrentGold = 1000;
        bool raised = false;
        // The listener is registered under the key "test" and removed right after the purchase, so
        // it does not outlive this test.
        GlobalEventManager.Listen("PACK_PURCHASED", "test", _ => raised = true);
        var icons = TheGame.Node<Node>("/root/Game/UI/PendingFrogHolder");
        int frogs = Player.Save.Frogs.Count;
        int iconCount = icons.GetChildCount();

        Player.ClickUI("ShopButton");
        // Gives the popup half a second to open before its buttons are looked up.
        TheGame.Seconds(0.5);
        TheGame.Click(Player.Child<BaseButton>(Player.Popup<ShopPopup>(), "%FrogButton"));
        var option = TheGame.All<ShopFrogPackOption>().First(o => o.Pack.FrogPackData.Id == "FROG_PACK_1");
        double gold = Player.Save.CurrentGold;
        TheGame.Click(Player.Child<BaseButton>(option, "BuyButton"));
        GlobalEventManager.Ignore("PACK_PURCHASED", "test");

        // The drop must lie between 9.5 and 10. That is the 10-gold pack price, less up to half a
        // gold of income earned while the click is handled.
        Assert.InRange(gold - Player.Save.CurrentGold, 9.5, 10);
        var bought = Player.Save.Frogs.Last();
        Assert.Equal(frogs + 1, Player.Save.Frogs.Count);
        Assert.True(bought.Pending);
        Assert.Equal("FROG_PACK_1", bought.PackPurchasedFrom);
        // One pending frog adds exactly one icon under PendingFrogHolder.
        Assert.Equal(iconCount + 1, icons.GetChildCount());
        Assert.True(raised);

        // Short of gold: refused.
        Player.Save.CurrentGold = 3;
        TheGame.Click(Player.Child<BaseButton>(option, "BuyButton"));
        Assert.Equal(frogs + 1, Player.Save.Frogs.Count);
        // Gold stays between 3 and 3.5, so no price was taken; the only change is income from the
        // frames that ran.
        Assert.InRange(Player.Save.CurrentGold, 3, 3.5);
        Player.Settle();
    }

    [Fact]
    public void APackThatWouldOverfillTheTankIsRefused()
    {
        Player.Settle();
        double max = Player.Save.Stats["MAX_FROGS"];
        // Sets the cap to the number of frogs already in the viewed tank, so the tank counts as
        // full and any new frog would overfill it.
        Player.Save.Stats["MAX_FROGS"] = Player.Save.Frogs.Count(f => f.WorldId == GlobalCurrentRunManager.CurrentlyViewedWorld);
        Player.Save.CurrentGold = 1000;
        int frogs = Player.Save.Frogs.Count;
        Player.BuyPack("FROG_PACK_1");
        // The cap is restored before the asserts, so a failing check cannot leave the lowered cap
        // for later tests.
        Player.Save.Stats["MAX_FROGS"] = max;
        Assert.Equal(frogs, Player.Save.Frogs.Count);
        // 1000 less the 10-gold price would be 990, so anything above 995 means no price was
        // taken.
        Assert.True(Player.Save.CurrentGold > 995, "no pack price was taken");
    }

    [Fact]
    public void AQueuedFrogCountsOnceAgainstTheCapAfterTheTankReloads()
    {
        Player.Settle();
        TheGame.Tap("Tank1");
        TheGame.Seconds(3);
        Player.Settle();
        // A frog queued with no popup shown, as a finished breeding queues its baby; the reload recounts the tank.
        GlobalFrogManager.AddPendingFrog(GlobalDataManager.FrogDataRaw["TREE_FROG_1"]);
        // Reloading the tank recounts its frogs, including the frog just queued.
        TheGame.Tap("Tank1");
        TheGame.Seconds(3);
        double max = Player.Save.Stats["MAX_FROGS"];
        // The cap leaves room for exactly one frog beyond those the save places in this tank. The
        // first purchase must therefore succeed and the second must be refused; if the queued frog
        // counted twice, the first purchase would already fail.
        Player.Save.Stats["MAX_FROGS"] = Player.Save.Frogs.Count(f => f.WorldId == GlobalCurrentRunManager.CurrentlyViewedWorld) + 1;
        Player.Save.CurrentGold = 1000;
        int frogs = Player.Save.Frogs.Count;
        Player.ClickUI("ShopButton");
        TheGame.Seconds(0.5);
        TheGame.Click(Player.Child<BaseButton>(Player.Popup<ShopPopup>(), "%FrogButton"));
        var buy = Player.Child<BaseButton>(TheGame.All<ShopFrogPackOption>().First(o => o.Pack.FrogPackData.Id == "FROG_PACK_1"), "BuyButton");
        TheGame.Click(buy);
        Assert.Equal(frogs + 1, Player.Save.Frogs.Count);
        // The second click finds the cap reached and adds no frog.
        TheGame.Click(buy);
        Assert.Equal(frogs + 1, Player.Save.Frogs.Count);
        Player.Save.Stats["MAX_FROGS"] = max;
        Player.Settle();
    }

    [Fact]
    public void APendingFrogOpensIntoTheTankAndGrowsUpWithQualitiesAndIncome()
    {
        // Adds the 10 gold the pack costs, so the purchase is not refused for gold.
        Player.Save.CurrentGold += 10;
        Player.BuyPack("FROG_PACK_1");
        var frog = Player.Save.Frogs.Last();
        // Settle opens the pending frog into the tank, which is why Pending is false afterwards.
        Player.Settle();

        Assert.False(frog.Pending);
        Assert.Contains(TheGame.All<FrogEntity>(), e => e.FrogSaveData == frog);
        Assert.True(GlobalFrogManager.FrogCards.ContainsKey(frog.Id));
        Assert.True(GlobalFrogManager.FrogTimers.ContainsKey(frog.Id));

        // Waits two seconds past the growth time so the grow step has run.
        TheGame.Seconds(frog.TimeLeftUntilGrown + 2);
        Assert.Equal(0, frog.TimeLeftUntilGrown);
        Assert.NotEmpty(frog.Qualities);
        Assert.True(frog.SellPrice > 0);
        // CURRENT_INCOME must equal the summed income of every opened, grown frog, compared to six
        // decimal places.
        double adultsIncome = Player.Save.Frogs.Where(f => !f.Pending && f.TimeLeftUntilGrown <= 0).Sum(GlobalCurrentRunManager.GetIncomeOverTime);
        Assert.Equal(adultsIncome, Player.Save.Stats["CURRENT_INCOME"], 6);
        Assert.False(string.IsNullOrEmpty(Player.Save.DiscoveredFrogs[frog.FrogDataId]));
        Player.Settle();
    }

    [Fact]
    public void MaxFrogsUpgradeRaisesMaxFrogsAndItsPriceUpToItsLimit()
    {
        Player.Settle();
        var upgrade = GlobalDataManager.UpgradeDataRaw["MAX_FROGS_UPGRADE"];
        var option = Player.OpenShopAtTheUpgrade();
        var buy = Player.Child<BaseButton>(option, "BuyButton");
        // Gold is set high enough that no click below is refused for its price.
        Player.Save.CurrentGold = 100000;
        double max = Player.Save.Stats["MAX_FROGS"];
        int bought = Player.Save.Upgrades["MAX_FROGS_UPGRADE"];
        double gold = Player.Save.CurrentGold;
        TheGame.Click(buy);
        // Each purchase adds the upgrade's Value to MAX_FROGS.
        Assert.Equal(max + upgrade.Value, Player.Save.Stats["MAX_FROGS"]);
        Assert.Equal(bought + 1, Player.Save.Upgrades["MAX_FROGS_UPGRADE"]);
        double firstPrice = gold - Player.Save.CurrentGold;
        gold = Player.Save.CurrentGold;
        TheGame.Click(buy);
        // The second purchase costs more than the first, so the price rises with each level
        // bought.
        Assert.True(gold - Player.Save.CurrentGold > firstPrice);
        // After ten more clicks, twelve in all, the count must sit at TotalCanBePurchased; clicks
        // past the limit leave it there.
        for (int i = 0; i < 10; i++)
            TheGame.Click(buy);
        Assert.Equal(upgrade.TotalCanBePurchased, Player.Save.Upgrades["MAX_FROGS_UPGRADE"]);
        Player.Settle();
    }
}
