/*
 * Shows a frog pack card with a heading and an icon for each frog in the pack. The heading is a
 * demo-lock message, a countdown of frogs still to discover, or the pack name. On instantiation
 * the card wires its nodes and subscribes to the frog manager's new-frog event, and it
 * unsubscribes on predelete. _Ready sets the text, tints the panel and builds the icons.
 * UpdatePackText sets IsDiscoveredFrogsLocked, which gates both NewFrogDiscovered and LeveledUp,
 * so they refresh the heading only while the countdown is showing.
 */
using System.Linq;
using Game.data;
using Game.scenes.global.ui.shared;
using Game.scripts;
using Godot;
using GodotUtilities;
using ZallaRo;

namespace Game.scenes.global.ui.pop_ups.stats;

[Scene]
public partial class StatPackCard : BlobPanelContainer
{
    [Node] private RichTextLabel PackName;
    [Node] private GridContainer FrogHolder;
    [Node] private MarginContainer FrogContainer;
    /// <summary>
    /// Loaded once per card with cache reuse, then instantiated once per frog in InitializeFrogs.
    /// </summary>
    private PackedScene StatFrogIconScene = (PackedScene)ResourceLoader.Load("res://scenes/global/ui/pop-ups/stats/StatFrogIcon.tscn", null, ResourceLoader.CacheMode.Reuse);

    public ShopFrogPackData PackData;

    /// <summary>
    /// True only while the countdown text is shown, and set only by UpdatePackText.
    /// </summary>
    private bool IsDiscoveredFrogsLocked = false;

    public override void _Notification(int what)
    {
        if (what == NotificationSceneInstantiated)
        {
            this.WireNodes();
            GlobalFrogManager.Instance.NewFrogType += NewFrogDiscovered;
        }

        // The handler is detached whether the card is locked, unlocked or locked for demo.
        if (what == NotificationPredelete)
        {
            GlobalFrogManager.Instance.NewFrogType -= NewFrogDiscovered;
        }
    }

    public override void _Ready()
    {
        base._Ready();

        UpdatePackText();
        // Multiplying by 0.9 scales every channel of the pack color, alpha included.
        ChangeColor(PackData.Color * .9f);
        InitializeFrogs();
    }

    private void NewFrogDiscovered(string frogId)
    {
        if (IsDiscoveredFrogsLocked)
        {
            // Only non-null entries count as discovered. For example, LevelUnlocked 10 with 7
            // discovered shows "Discover 3 more frogs".
            var NumberOfFrogsDiscovered = GlobalCurrentRunManager.SaveData.DiscoveredFrogs.Values.Where(p => p != null).Count();

            PackName.Text = $"[center]Discover {PackData.LevelUnlocked - NumberOfFrogsDiscovered} more frogs[/center]";
        
            // Once the count reaches LevelUnlocked, UpdatePackText shows the pack name and clears
            // the flag.
            if (GlobalCurrentRunManager.SaveData.DiscoveredFrogs.Values.Where(p => p != null).Count() >= PackData.LevelUnlocked)
            {
                UpdatePackText();
            }
        }
    }

    private void LeveledUp(int level)
    {
        if (IsDiscoveredFrogsLocked && level >= PackData.LevelUnlocked)
        {
            UpdatePackText();
        }
    }

    private void UpdatePackText()
    {
        // The demo branch never sets the flag, so discovery and level-up handlers leave the demo
        // text alone.
        if (GlobalFeatureManager.IsDemo() && PackData.LockForDemo)
        {
            PackName.Text = "[center]Locked for demo![/center]";
            FrogContainer.Visible = false;
        }
        else
        {
            var NumberOfFrogsDiscovered = GlobalCurrentRunManager.SaveData.DiscoveredFrogs.Values.Where(p => p != null).Count();

            if (PackData.LevelUnlocked > NumberOfFrogsDiscovered)
            {
                PackName.Text = $"[center]Discover {PackData.LevelUnlocked - NumberOfFrogsDiscovered} more frogs[/center]";

                IsDiscoveredFrogsLocked = true;
            }
            else
            {
                IsDiscoveredFrogsLocked = false;
                PackName.Text = $"[center]{PackData.Name}[/center]";
            }
        }
    }

    private void InitializeFrogs()
    {
        // A pack with no entry in GlobalDataManager.Packs gets no icons.
        if (!GlobalDataManager.Packs.ContainsKey(PackData.Id))
        {
            return;
        }

        // Icons are added in ascending rarity Order.
        var frogs = GlobalDataManager.Packs[PackData.Id].AvailableFrogs.ToList().OrderBy(p => GlobalDataManager.GetRarityByFrogData(p.Frog).Order);

        foreach (var frogEntry in frogs)
        {
            var frogIcon = StatFrogIconScene.Instantiate<StatFrogIcon>();
            frogIcon.FrogData = frogEntry.Frog;
            FrogHolder.AddChild(frogIcon);
        }
    }
}
