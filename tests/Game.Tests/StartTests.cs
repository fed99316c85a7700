using System.Linq;
using Game.scenes.global;
using Game.scenes.global.ui.pop_ups;
using Game.scenes.main.entities;
using Godot;
using Xunit;
using Xunit.Abstractions;

namespace FrogTanks.Tests;

[Collection("game")]
public class StartTests
{
    private readonly ITestOutputHelper output;
    public StartTests(ITestOutputHelper output) { this.output = output; }

    [Fact]
    public void NewGameOpensStartMenuInTank1WithSafetyFrogPending()
    {
        var tree = TheGame.Tree;
        void Dump(Node n, string indent) { output.WriteLine(indent + n.Name + " : " + n.GetType().Name); foreach (var c in n.GetChildren()) Dump(c, indent + "  "); }
        Dump(tree.Root, "");
        Assert.Equal("TANK_1", GlobalCurrentRunManager.SaveData.LastTankViewed);
        Assert.Single(TheGame.All<World>());
        Assert.Single(TheGame.All<OptionsPopup>());
        Assert.Contains(GlobalCurrentRunManager.SaveData.Frogs, f => f.Pending && f.FrogDataId == "TREE_FROG_1");
    }
}
