/*
 * Checks tank buying in the shop, and tank switching through the popup and the Tank1/Tank4 keys,
 * on the shared game. The tests set TanksUnlocked entries and gold directly, so each one starts
 * from Player.Settle. A tank purchase needs both enough discovered frogs and enough gold. The
 * TankPurchased event reports the bought tank's Id.
 */
using System.Linq;
using Game.scenes.entities;
using Game.scenes.global;
using Game.scenes.global.ui.pop_ups;
using Game.scenes.global.ui.pop_ups.shop;
using Game.scenes.global.ui.pop_ups.switch_tank;
using Game.scenes.main.entities;
using Godot;
using Xunit;

namespace FrogTanks.Tests;

[Collection("game")]
public class TankTests
{
    /// <summary>
    /// Opens the shop and switches to the page whose button name is given.
    /// </summary>
    private static void OpenShopPage(string pageButton)
    {
        Player.Settle();
        Player.ClickUI("ShopButton");
        TheGame.Seconds(0.5);
        TheGame.Click(Player.Child<BaseButton>(Player.Popup<ShopPopup>(), pageButton));
    }

    [Fact]
    public void BuyingATankNeedsItsDiscoveriesAndGoldThenUnlocksIt()
    {
        Player.Settle();
        // Makes sure at least one frog is discovered, which counts as a non-null entry in
        // DiscoveredFrogs.
        if (!Player.Save.DiscoveredFrogs.Values.Any(v => v != null))
            Player.AddAdultFrogs(1);
        int discovered = Player.Save.DiscoveredFrogs.Values.Count(v => v != null);
        // Relocks TANK_2 so it can be bought again.
        Player.Save.TanksUnlocked["TANK_2"] = false;
        string purchased = null;
        GlobalCurrentRunManager.TankPurchasedEventHandler handler = id => purchased = id;
        GlobalCurrentRunManager.Instance.TankPurchased += handler;
        OpenShopPage("%NewTanksButton");
        // Picks the single live option for a tank, ignoring options from a page being freed.
        ShopTankPurchaseOption Option(string id) => TheGame.All<ShopTankPurchaseOption>().Single(o => !o.IsQueuedForDeletion() && o.TankData.Id == id);

        var tank4 = GlobalDataManager.TankDataRaw["TANK_4"];
        // TANK_4's refusal can only be checked while it is still locked and discoveries fall
        // short. Gold is set above its price, so only discoveries can block it.
        if (discovered < tank4.FrogsDiscovered && !Player.Save.TanksUnlocked["TANK_4"])
        {
            Player.Save.CurrentGold = tank4.Price + 50;
            TheGame.Click(Player.Child<BaseButton>(Option("TANK_4"), "BuyButton"));
            Assert.False(Player.Save.TanksUnlocked["TANK_4"]);
        }

        var tank2 = GlobalDataManager.TankDataRaw["TANK_2"];
        var buy = Player.Child<BaseButton>(Option("TANK_2"), "BuyButton");
        // One gold short, the purchase is refused.
        Player.Save.CurrentGold = tank2.Price - 1;
        TheGame.Click(buy);
        Assert.False(Player.Save.TanksUnlocked["TANK_2"]);
        Player.Save.CurrentGold = tank2.Price + 50;
        TheGame.Click(buy);
        GlobalCurrentRunManager.Instance.TankPurchased -= handler;
        Assert.True(Player.Save.TanksUnlocked["TANK_2"]);
        // The price plus 50, less the price, leaves 50; the comparison uses zero decimal places to
        // allow for income.
        Assert.Equal(50, Player.Save.CurrentGold, 0);
        Assert.Equal("TANK_2", purchased);
        Player.Settle();
    }

    [Fact]
    public void SwitchingTankThroughThePopupAndTheKeysLoadsThatTanksFrogs()
    {
        Player.Settle();
        Player.Save.TanksUnlocked["TANK_2"] = true;
        Player.ClickUI("SwitchTankButton");
        TheGame.Seconds(0.5);
        var options = TheGame.All<SwitchTankOption>().Where(o => !o.IsQueuedForDeletion()).ToList();
        // The popup lists one option for each unlocked tank.
        Assert.Equal(Player.Save.TanksUnlocked.Count(t => t.Value), options.Count);
        // A switch option's button is also named BuyButton.
        TheGame.Click(Player.Child<BaseButton>(options.Single(o => o.TankData.Id == "TANK_2"), "BuyButton"));
        TheGame.Seconds(3);
        Assert.Equal("TANK_2", Player.Save.LastTankViewed);
        var world = TheGame.All<World>().Single(w => !w.IsQueuedForDeletion());
        var inTank = Player.Save.Frogs.Where(f => f.WorldId == "TANK_2" && !f.Pending).Select(f => f.Id).OrderBy(i => i);
        // The loaded world must hold an entity for each non-pending frog saved to TANK_2, and no
        // others.
        Assert.Equal(inTank, world.FrogEntities.Keys.OrderBy(i => i));

        Player.Settle();
        TheGame.Tap("Tank1");
        TheGame.Seconds(3);
        Assert.Equal("TANK_1", Player.Save.LastTankViewed);
        Assert.Single(TheGame.All<World>(), w => !w.IsQueuedForDeletion());
        // With TANK_4 locked, the Tank4 key leaves the view in TANK_1.
        Player.Save.TanksUnlocked["TANK_4"] = false;
        TheGame.Tap("Tank4");
        TheGame.Seconds(3);
        Assert.Equal("TANK_1", Player.Save.LastTankViewed);
        Player.Settle();
    }
}
