/*
 * Tests the frog list popup and each card's buttons on the one shared game of the "game"
 * collection. Each test first tops up the grown frogs in the viewed tank and opens the list
 * through its menu button. It then clicks sort, lock, sell, sell-all or move and checks the save,
 * the cards and the frog entities. Locks, the sell bonus and MAX_FROGS are put back after use, and
 * every test ends with Settle so the next one starts with no popup up.
 */
using System.Collections.Generic;
using System.Linq;
using Game.scenes.entities;
using Game.scenes.global;
using Game.scenes.global.ui.pop_ups;
using Game.scenes.global.ui.pop_ups.frogs;
using Game.scenes.main.entities;
using Godot;
using Xunit;

namespace FrogTanks.Tests;

[Collection("game")]
public class FrogListTests
{
    private static CurrentFrogsPopup OpenFrogList()
    {
        Player.Settle();
        Player.ClickUI("CurrentFrogsButton");
        TheGame.Seconds(0.5);
        return GlobalPopupManager.CurrentFrogsPopup;
    }

    private static FrogCard Card(FrogSaveData frog) => GlobalFrogManager.FrogCards[frog.Id];

    /// <summary>
    /// Counts every grown frog in the viewed tank, bred or not, and buys and grows only the
    /// shortfall.
    /// </summary>
    private static void EnsureAdults(int count)
    {
        Player.Settle();
        int adults = Player.TankFrogs.Count(f => f.TimeLeftUntilGrown <= 0);
        if (adults < count)
            Player.AddAdultFrogs(count - adults);
    }

    [Fact]
    public void SortButtonsOrderTheCardsAndLockDisablesSellAndMove()
    {
        EnsureAdults(2);
        var popup = OpenFrogList();
        var holder = Player.Child<Node>(popup, "FrogHolder");
        // Reads the cards in the holder's child order, so each check sees the order left by the
        // last sort.
        List<FrogSaveData> Shown() => holder.GetChildren().OfType<FrogCard>().Select(c => c.Frog.FrogSaveData).ToList();

        TheGame.Click(Player.Child<BaseButton>(popup, "SortSellValueButton"));
        var bySell = Shown();
        // A sequence equals its own descending sort only when it never rises, so ties pass too.
        Assert.Equal(bySell.OrderByDescending(f => f.SellPrice).Select(f => f.SellPrice), bySell.Select(f => f.SellPrice));
        TheGame.Click(Player.Child<BaseButton>(popup, "SortIncomePerDayButton"));
        var byIncome = Shown().Select(GlobalCurrentRunManager.GetIncomeOverTime).ToList();
        Assert.Equal(byIncome.OrderByDescending(i => i), byIncome);
        TheGame.Click(Player.Child<BaseButton>(popup, "SortRarityButton"));
        var byRarity = Shown().Select(f => GlobalDataManager.GetRarityByFrogSave(f).Order).ToList();
        Assert.Equal(byRarity.OrderByDescending(o => o), byRarity);

        var frog = Player.TankFrogs.First();
        var card = Card(frog);
        // Locking disables Sell and Move; the second click unlocks the frog, so later tests find
        // it free.
        TheGame.Click(Player.Child<BaseButton>(card, "LockButton"));
        Assert.True(frog.Locked);
        Assert.True(Player.Child<BaseButton>(card, "SellButton").Disabled);
        Assert.True(Player.Child<BaseButton>(card, "MoveButton").Disabled);
        TheGame.Click(Player.Child<BaseButton>(card, "LockButton"));
        Assert.False(frog.Locked);
        Assert.False(Player.Child<BaseButton>(card, "SellButton").Disabled);
        Player.Settle();
    }

    [Fact]
    public void SellingOneFrogTakesTwoClicksAndPaysItsPrice()
    {
        EnsureAdults(1);
        var frog = Player.TankFrogs.First(f => f.TimeLeftUntilGrown <= 0);
        // Income before the sale, used to check that the sale takes exactly this frog's income off
        // it.
        double income = Player.Save.Stats["CURRENT_INCOME"];
        var card = Card(frog);
        OpenFrogList();
        var sell = Player.Child<BaseButton>(card, "SellButton");
        // One click only arms the sale. The test also expects an armed click to lapse within four
        // seconds, so the click after the wait arms it again and the click straight after that
        // sells.
        TheGame.Click(sell);
        Assert.Contains(frog, Player.Save.Frogs);
        TheGame.Seconds(4);
        TheGame.Click(sell);
        Assert.Contains(frog, Player.Save.Frogs);
        double gold = Player.Save.CurrentGold;
        TheGame.Click(sell);
        Assert.DoesNotContain(frog, Player.Save.Frogs);
        // Gold rises by the sell price, or by up to one more.
        Assert.InRange(Player.Save.CurrentGold - gold, frog.SellPrice, frog.SellPrice + 1);
        Assert.Equal(income - GlobalCurrentRunManager.GetIncomeOverTime(frog), Player.Save.Stats["CURRENT_INCOME"], 6);
        Assert.False(GlobalFrogManager.FrogCards.ContainsKey(frog.Id));
        // One frame lets the frog's entity be freed or queued for deletion.
        TheGame.Frames(1);
        Assert.DoesNotContain(TheGame.All<FrogEntity>(), e => e.FrogSaveData == frog && !e.IsQueuedForDeletion());
        Player.Settle();
    }

    [Fact]
    public void TheSellBonusStatScalesBabyAndAdultPricesByItsPercent()
    {
        EnsureAdults(1);
        Player.Save.CurrentGold += 10;
        // The pack adds a baby, a frog still growing, beside the adult.
        Player.BuyPack("FROG_PACK_1");
        Player.Settle();
        var adult = Player.TankFrogs.First(f => f.TimeLeftUntilGrown <= 0);
        var baby = Player.TankFrogs.First(f => f.TimeLeftUntilGrown > 0);
        // The stat changed as an upgrade changes it: set, then announced.
        void SellBonus(double value)
        {
            Player.Save.Stats["FROG_SELL_MULTI"] = value;
            GlobalEventManager.Raise("FROG_SELL_MULTI", new StatChangedEvent { NewValue = value });
        }
        // The bonus is set to zero first, so the base prices are read with no bonus.
        SellBonus(0);
        double adultPrice = adult.SellPrice, babyPrice = baby.BabySellPrice;
        // A bonus of 25 means 25 percent: a base price of 8 becomes 10.
        SellBonus(25);
        Assert.Equal(adultPrice * 1.25, adult.SellPrice, 6);
        Assert.Equal(babyPrice * 1.25, baby.BabySellPrice, 6);
        // Back to zero for the tests that follow.
        SellBonus(0);
        Player.Settle();
    }

    [Fact]
    public void SellAllSkipsLockedFrogsAndSellAllBabiesKeepsAdults()
    {
        EnsureAdults(2);
        Player.Save.CurrentGold += 10;
        Player.BuyPack("FROG_PACK_1");
        Player.Settle();
        var kept = Player.TankFrogs.First(f => f.TimeLeftUntilGrown <= 0);
        var popup = OpenFrogList();
        // The locked adult must survive both sell-all buttons.
        TheGame.Click(Player.Child<BaseButton>(Card(kept), "LockButton"));

        var babies = Player.TankFrogs.Where(f => f.TimeLeftUntilGrown > 0).ToList();
        var adults = Player.TankFrogs.Where(f => f.TimeLeftUntilGrown <= 0).ToList();
        Assert.NotEmpty(babies);
        var sellBabies = Player.Child<BaseButton>(popup, "SellAllBabyFrogsButton");
        // Each sell-all takes two clicks, like a single sale.
        TheGame.Click(sellBabies);
        TheGame.Click(sellBabies);
        Assert.All(babies, b => Assert.DoesNotContain(b, Player.Save.Frogs));
        Assert.All(adults, a => Assert.Contains(a, Player.Save.Frogs));

        var sellAll = Player.Child<BaseButton>(popup, "SellAllFrogsButton");
        TheGame.Click(sellAll);
        TheGame.Click(sellAll);
        // Everything else in the tank is sold, so only the locked frog stays.
        Assert.Equal(new[] { kept }, Player.TankFrogs);
        TheGame.Click(Player.Child<BaseButton>(Card(kept), "LockButton"));
        Player.Settle();
    }

    [Fact]
    public void MoveSendsAFrogToAnotherUnlockedTankButNotToTheCurrentOrAFullOne()
    {
        EnsureAdults(1);
        // Unlocking TANK_2 in the save gives the move popup a second tank.
        Player.Save.TanksUnlocked["TANK_2"] = true;
        var frog = Player.TankFrogs.First();
        OpenFrogList();
        TheGame.Click(Player.Child<BaseButton>(Card(frog), "MoveButton"));
        var move = Player.Popup<MoveFrogPopup>();
        var options = TheGame.All<MoveFrogOption>().Where(o => !o.IsQueuedForDeletion()).ToList();
        // There is one option per unlocked tank, the current tank included.
        Assert.Equal(Player.Save.TanksUnlocked.Count(t => t.Value), options.Count);

        // Choosing the tank the frog is already in leaves it there.
        TheGame.Click(Player.Child<BaseButton>(options.Single(o => o.TankData.Id == "TANK_1"), "BuyButton"));
        Assert.Equal("TANK_1", frog.WorldId);
        TheGame.Click(Player.Child<BaseButton>(options.Single(o => o.TankData.Id == "TANK_2"), "BuyButton"));
        Assert.Equal("TANK_2", frog.WorldId);
        // Once moved away, the frog's card leaves the list.
        Assert.False(GlobalFrogManager.FrogCards.ContainsKey(frog.Id));
        TheGame.Seconds(1);
        // A second later, no live entity shows the moved frog.
        Assert.DoesNotContain(TheGame.All<FrogEntity>(), e => e.FrogSaveData == frog && !e.IsQueuedForDeletion());
        Player.Settle();

        // A full tank refuses.
        var other = Player.TankFrogs.FirstOrDefault();
        // If the move left no frog in the viewed tank, one adult is added.
        if (other == null)
        {
            Player.AddAdultFrogs(1);
            other = Player.TankFrogs.First();
        }
        double max = Player.Save.Stats["MAX_FROGS"];
        // Setting MAX_FROGS to TANK_2's current count makes that tank full.
        Player.Save.Stats["MAX_FROGS"] = Player.Save.Frogs.Count(f => f.WorldId == "TANK_2");
        OpenFrogList();
        TheGame.Click(Player.Child<BaseButton>(Card(other), "MoveButton"));
        var fullOption = TheGame.All<MoveFrogOption>().Single(o => !o.IsQueuedForDeletion() && o.TankData.Id == "TANK_2");
        TheGame.Click(Player.Child<BaseButton>(fullOption, "BuyButton"));
        // Restored before the assert, so a failure does not leave the shared game's cap changed.
        Player.Save.Stats["MAX_FROGS"] = max;
        Assert.Equal("TANK_1", other.WorldId);
        Player.Settle();
    }
}
