using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Game.scenes.global.ui.pop_ups;
using Game.scenes.global.ui.pop_ups.pending_frogs;
using Godot;
using Xunit;
using Xunit.Abstractions;

[assembly: TestCollectionOrderer("FrogTanks.Tests.TutorialFirstOrderer", "Game.Tests")]
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FrogTanks.Tests;

/// <summary>
/// The game booted once per test process, as the host boots it, with its own user:// folder.
/// Tests in the "game" collection act on that one game in turn.
/// </summary>
public static class TheGame
{
    public static readonly string RepoRoot = FindRoot();
    public static readonly string ProjectDir = Path.Combine(RepoRoot, "src", "Game");
    private static SceneTree tree;
    private static readonly object Gate = new();

    public static SceneTree Tree
    {
        get
        {
            lock (Gate)
            {
                if (tree == null)
                {
                    Environment.SetEnvironmentVariable("XDG_DATA_HOME", NewFolder());
                    tree = HeadlessHost.Boot(ProjectDir);
                    Frames(5);
                    PopupsAtBoot = Player.PopupUI.GetChildren().Select(p => p.GetType().Name).ToList();
                    PendingAtBoot = Game.scenes.global.GlobalCurrentRunManager.SaveData.Frogs.Where(f => f.Pending).Select(f => f.FrogDataId).ToList();
                    TankAtBoot = Game.scenes.global.GlobalCurrentRunManager.SaveData.LastTankViewed;
                }
                return tree;
            }
        }
    }

    /// <summary>What the new game showed right after it started, before any test acted.</summary>
    public static List<string> PopupsAtBoot, PendingAtBoot;
    public static string TankAtBoot;

    public static string UserDir => OS.GetUserDataDir();

    public static string SavePath(string dataHome, string file) => Path.Combine(dataHome, "godot", "app_userdata", "Frog Tanks", file);

    public static T ReadJson<T>(string file)
    {
        using var stream = File.OpenRead(file);
        return (T)new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(T)).ReadObject(stream);
    }

    public static void WriteJson<T>(string file, T value)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        using var stream = File.Create(file);
        new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(T)).WriteObject(stream, value);
    }

    public static void Frames(int count) => HeadlessHost.RunFrames(count);

    public static void Seconds(double seconds) => Frames((int)Math.Ceiling(seconds * 60));

    public static T Node<T>(string path) where T : class => Tree.Root.GetNode<T>(path);

    public static IEnumerable<T> All<T>() where T : Node => Tree.Root.GetChildren().SelectMany(Descendants).OfType<T>();

    private static IEnumerable<Node> Descendants(Node node) => new[] { node }.Concat(node.GetChildren().SelectMany(Descendants));

    /// <summary>A player's click on a button: button_down, pressed, button_up.</summary>
    public static void Click(BaseButton button)
    {
        button.Click();
        Frames(1);
    }

    /// <summary>A player's tap of an input action: pressed on one frame, released on the next.</summary>
    public static void Tap(string action)
    {
        Input.ParseInputEvent(new InputEventAction { Action = action, Pressed = true });
        Frames(1);
        Input.ParseInputEvent(new InputEventAction { Action = action, Pressed = false });
        Frames(1);
    }

    public static string NewFolder()
    {
        string folder = Path.Combine(Path.GetTempPath(), "frog-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        return folder;
    }

    /// <summary>Runs the host in a child process with its own user data folder; returns what it printed.</summary>
    public static string RunHost(string dataHome, int frames, int fps = 60)
    {
        var info = new ProcessStartInfo("dotnet")
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            WorkingDirectory = RepoRoot,
        };
        foreach (var arg in new[] { Path.Combine(AppContext.BaseDirectory, "godot-headless.dll"), "--path", ProjectDir, "--quit-after", frames.ToString(), "--fixed-fps", fps.ToString() })
            info.ArgumentList.Add(arg);
        info.Environment["XDG_DATA_HOME"] = dataHome;
        using var process = Process.Start(info);
        var stderr = process.StandardError.ReadToEndAsync();
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return output + stderr.Result;
    }

    private static string FindRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (dir != null && !File.Exists(Path.Combine(dir.FullName, "Game.csproj")))
            dir = dir.Parent;
        return dir?.FullName ?? throw new InvalidOperationException("Game.csproj not found above the test folder.");
    }
}

[CollectionDefinition("game", DisableParallelization = true)]
public class GameCollection { }

/// <summary>
/// The tutorial collection runs before the other in-game tests: the tutorial's first step follows
/// the first tank's World, which later tests replace (tank switches, resets).
/// </summary>
[CollectionDefinition("game: tutorial first", DisableParallelization = true)]
public class TutorialCollection { }

public class TutorialFirstOrderer : ITestCollectionOrderer
{
    public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections) =>
        collections.OrderBy(c => c.DisplayName.Contains("tutorial first") ? 0 : 1).ThenBy(c => c.DisplayName);
}

/// <summary>Steps a player takes, through the game's own buttons and actions.</summary>
public static class Player
{
    public static Node PopupUI => TheGame.Node<Node>("/root/Game/UI/PopupUI");

    public static T Popup<T>() where T : Node =>
        PopupUI.GetChildren().OfType<T>().LastOrDefault(p => !p.IsQueuedForDeletion());

    public static T Child<T>(Node parent, string path) where T : class => parent.GetNode<T>(path);

    public static void ClickUI(string button) => TheGame.Click(TheGame.Node<BaseButton>("/root/Game/UI/" + button));

    /// <summary>Closes the start menu with its Start button, and lets its fade-out run.</summary>
    public static void CloseStartMenu()
    {
        var options = Popup<OptionsPopup>();
        if (options != null)
        {
            TheGame.Click(Child<BaseButton>(options, "StartButton"));
            TheGame.Seconds(1.5);
        }
    }

    /// <summary>Opens every pending frog card in the pending-frogs popup, as the popup shows them.</summary>
    /// <summary>Closes whatever popups are up, as a player would, until the menu buttons are back.</summary>
    public static void Settle()
    {
        _ = TheGame.Tree;
        for (int i = 0; i < 40; i++)
        {
            TheGame.Seconds(0.5);
            if (Popup<PendingFrogsPopup>() != null)
                OpenPendingFrogs();
            else if (Popup<OptionsPopup>() is { } options)
                TheGame.Click(Child<BaseButton>(options, "StartButton"));
            else if (Game.scenes.global.GlobalPopupManager.CurrentlyHasPopup)
            {
                Record();
                TheGame.Tap("Back");
            }
            else if (Game.scenes.global.GlobalFrogManager.HasPendingFrogs())
            {
                // Pending frogs show when a popup closes: open and close the frog list.
                ClickUI("CurrentFrogsButton");
                TheGame.Seconds(0.5);
                TheGame.Tap("Back");
            }
            else
                break;
        }
        TheGame.Seconds(1);
    }

    /// <summary>The objective and new-frog popups that Settle saw and closed, in order.</summary>
    public static readonly List<string> Seen = new();

    private static void Record()
    {
        if (Popup<Game.scenes.global.ui.objective.ObjectivePopup>() is { } objective)
            Seen.Add(Child<RichTextLabel>(objective, "ObjectiveTitleText").Text);
        if (Popup<Game.scenes.global.ui.new_frog.NewFrogPopup>() is { } newFrog)
            Seen.Add(string.Join("|", new[] { "FrogName", "Rarity", "PackName" }.Select(n => Child<RichTextLabel>(newFrog, n).Text)));
    }

    /// <summary>A player's click on a frog in the tank: Select released over it, reported by its pickable body.</summary>
    public static void ClickFrog(Game.scenes.entities.FrogEntity frog)
    {
        Input.ParseInputEvent(new InputEventAction { Action = "Select", Pressed = true });
        TheGame.Frames(1);
        var release = new InputEventAction { Action = "Select", Pressed = false };
        Input.ParseInputEvent(release);
        TheGame.Frames(1);
        frog.EmitSignal(CollisionObject2D.SignalName.InputEvent, TheGame.Tree.Root, release, 0);
        TheGame.Frames(1);
    }

    /// <summary>Resets the run from the options' reset page.</summary>
    public static void ResetRun()
    {
        Settle();
        ClickUI("OptionsButton");
        TheGame.Seconds(0.5);
        var options = Popup<OptionsPopup>();
        TheGame.Click(Child<BaseButton>(options, "OptionsButton"));
        TheGame.Click(Child<BaseButton>(options, "ResetPageButton"));
        TheGame.Click(Child<BaseButton>(options, "ResetPageYesButton"));
        TheGame.Seconds(3);
        Settle();
    }

    /// <summary>Opens the shop with its max-frogs upgrade unlocked: the tutorial's last step, as a finished save holds it; the tank reload rebuilds the shop.</summary>
    public static Game.scenes.global.ui.pop_ups.shop.ShopUpgradeOption OpenShopAtTheUpgrade()
    {
        Save.Objectives["SELL_FROG"] = true;
        TheGame.Tap("Tank1");
        TheGame.Seconds(3);
        Settle();
        ClickUI("ShopButton");
        TheGame.Seconds(0.5);
        return TheGame.All<Game.scenes.global.ui.pop_ups.shop.ShopUpgradeOption>().Single(o => !o.IsQueuedForDeletion());
    }

    public static Game.scripts.Save.GameSaveData Save => Game.scenes.global.GlobalCurrentRunManager.SaveData;

    /// <summary>Opens the shop's frog page and presses a pack's buy button (gold is the caller's to arrange).</summary>
    public static void BuyPack(string packId)
    {
        Settle();
        ClickUI("ShopButton");
        TheGame.Seconds(0.5);
        var shop = Popup<ShopPopup>();
        TheGame.Click(Child<BaseButton>(shop, "%FrogButton"));
        var option = TheGame.All<Game.scenes.global.ui.pop_ups.shop.ShopFrogPackOption>().First(o => o.Pack.FrogPackData.Id == packId);
        TheGame.Click(Child<BaseButton>(option, "BuyButton"));
        TheGame.Tap("Back");
        TheGame.Tap("Back");
        TheGame.Seconds(1);
    }

    /// <summary>Buys packs of FROG_PACK_1, opens them and waits for them to grow up.</summary>
    public static void AddAdultFrogs(int count)
    {
        for (int i = 0; i < count; i++)
        {
            Save.CurrentGold += 10;
            BuyPack("FROG_PACK_1");
        }
        Settle();
        TheGame.Seconds(100);
        Settle();
    }

    public static System.Collections.Generic.List<FrogSaveData> TankFrogs =>
        Save.Frogs.Where(f => !f.Pending && f.WorldId == Game.scenes.global.GlobalCurrentRunManager.CurrentlyViewedWorld).ToList();

    public static int OpenPendingFrogs()
    {
        int opened = 0;
        for (int i = 0; i < 20; i++)
        {
            TheGame.Seconds(0.6);
            var popup = Popup<PendingFrogsPopup>();
            var card = popup == null ? null : TheGame.All<PendingFrogCard>().FirstOrDefault(c => !c.IsQueuedForDeletion());
            if (card == null)
            {
                if (popup == null)
                    break;
                continue;
            }
            TheGame.Click(Child<BaseButton>(card, "Button"));
            opened++;
        }
        TheGame.Seconds(2);
        return opened;
    }
}
