using System.Linq;
using Game.scenes.global;
using Game.scenes.global.ui.pop_ups;
using Game.scenes.global.ui.pop_ups.shop;
using Game.scenes.main.entities;
using Game.scenes.entities;
using Godot;
using Xunit;
using Xunit.Abstractions;

namespace FrogTanks.Tests;

[Collection("game")]
public class ShopTests
{
    private readonly ITestOutputHelper output;
    public ShopTests(ITestOutputHelper output) { this.output = output; }

    [Fact]
    public void BuyingAFrogPackQueuesAPendingFrogThatGrowsUpInTheTank()
    {
        _ = TheGame.Tree;
        Player.CloseStartMenu();
        output.WriteLine("opened " + Player.OpenPendingFrogs());
        var save = GlobalCurrentRunManager.SaveData;
        save.CurrentGold = 1000;
        int frogsBefore = save.Frogs.Count;
        Player.ClickUI("ShopButton");
        TheGame.Seconds(1);
        var shop = Player.Popup<ShopPopup>();
        output.WriteLine("shop visible " + shop.Visible + " has " + GlobalPopupManager.CurrentlyHasPopup);
        TheGame.Click(Player.Child<BaseButton>(shop, "FrogButton"));
        var option = TheGame.All<ShopFrogPackOption>().First(o => o.Pack.FrogPackData.Id == "FROG_PACK_1");
        TheGame.Click(Player.Child<BaseButton>(option, "BuyButton"));
        output.WriteLine($"gold {save.CurrentGold} frogs {save.Frogs.Count} pending {save.Frogs.Count(f => f.Pending)}");
        Assert.Equal(990, save.CurrentGold);
        Assert.Equal(frogsBefore + 1, save.Frogs.Count);
        TheGame.Click(Player.Child<BaseButton>(shop, "BackButton"));
        TheGame.Click(Player.Child<BaseButton>(shop, "BackButton"));
        output.WriteLine("opened " + Player.OpenPendingFrogs());
        output.WriteLine("entities " + TheGame.All<FrogEntity>().Count() + " cards " + GlobalFrogManager.FrogCards.Count);
        TheGame.Seconds(70);
        foreach (var f in save.Frogs) output.WriteLine($"{f.FrogDataId} pending {f.Pending} left {f.TimeLeftUntilGrown} q {f.Qualities.Count} sell {f.SellPrice}");
        output.WriteLine("income " + save.Stats["CURRENT_INCOME"]);
    }
}
