/*
 * Shows one frog pack in the shop and handles buying it. On instantiation it wires its child
 * nodes, hides the stat-increase labels, and hooks the buy button and the frog-discovery event;
 * _Ready then colours the blob from the pack data and sets up the labels. UpdateButton picks one
 * of three states: locked for demo, locked until enough frogs are discovered, or open for
 * purchase. While the pack is discovery-locked, each new frog updates the remaining count, and
 * reaching the target shows an unlock notice and re-runs UpdateButton. A purchase checks the tank
 * limit and money, then queues the pack's frogs as pending and raises PACK_PURCHASED.
 */
using System.Linq;
using Game.scenes.global.ui.shared;
using Game.scripts;
using Godot;
using GodotUtilities;
using ZallaRo;

namespace Game.scenes.global.ui.pop_ups.shop;

public partial class ShopFrogPackOption : MarginContainer
{
    /// <summary>
    /// Must be assigned before _Ready, since _Ready and UpdateButton read its FrogPackData.
    /// </summary>
    public FrogPack Pack;

    [Node] private RichTextLabel Title;
    [Node] private RichTextLabel Price;
    [Node] private Button BuyButton;
    [Node] private HBoxContainer Locked;
    [Node] private BlobPanelContainer FrogPackBlob;
    [Node] private RichTextLabel FrogStatIncreasePercent;
    [Node] private RichTextLabel FrogStatIncrease;

    /// <summary>
    /// True only while the pack waits for more discovered frogs; it gates both the buy handler and
    /// the discovery handler.
    /// </summary>
    private bool IsDiscoveredFrogsLocked;

    public override void _Notification(int what)
    {
        if (what == NotificationSceneInstantiated)
        {
            // Binds the [Node] fields to child nodes, so it must run before any of those fields is
            // touched below.
            this.WireNodes();
            FrogStatIncrease.Visible = false;
            FrogStatIncreasePercent.Visible = false;

            BuyButton.ButtonUp += BuyButtonPressed;
            // Subscribed on every instantiation; the handler is detached once the pack unlocks or
            // is locked for demo, and on tree exit only while still locked.
            GlobalFrogManager.Instance.NewFrogType += NewFrogDiscovered;
        }
        else if (what == NotificationExitTree)
        {
            if (IsDiscoveredFrogsLocked)
            {
                GlobalFrogManager.Instance.NewFrogType -= NewFrogDiscovered;
            }
        }
    }

    public override void _Ready()
    {
        base._Ready();

        FrogPackBlob.ChangeColor(Pack.FrogPackData.Color);
        FrogPackBlob.WireButton(BuyButton);

        UpdateButton();
    }

    private void UpdateButton()
    {
        if (GlobalFeatureManager.IsDemo() && Pack.FrogPackData.LockForDemo)
        {
            // Demo lock is permanent for this entry, so the buy handler is detached rather than
            // guarded by IsDiscoveredFrogsLocked, and the discovery event is no longer needed.
            BuyButton.ButtonUp -= BuyButtonPressed;
            GlobalFrogManager.Instance.NewFrogType -= NewFrogDiscovered;

            Title.Text = "[center]Locked for demo![/center]";
            Price.Text = string.Empty;
            Locked.Visible = true;
            return;
        }

        // Only non-null entries count as discovered frogs.
        var discovered = GlobalCurrentRunManager.SaveData.DiscoveredFrogs.Values.Where(p => p != null).Count();

        if (Pack.FrogPackData.LevelUnlocked > discovered)
        {
            // With LevelUnlocked 10 and 7 discovered, the title reads "Discover 3 more frogs".
            Title.Text = $"[center]Discover {Pack.FrogPackData.LevelUnlocked - discovered} more frogs[/center]";
            Price.Text = string.Empty;
            Locked.Visible = true;
            IsDiscoveredFrogsLocked = true;
        }
        else
        {
            Locked.Visible = false;
            IsDiscoveredFrogsLocked = false;
            // Once unlocked the pack stays unlocked, so discovery updates are no longer needed.
            GlobalFrogManager.Instance.NewFrogType -= NewFrogDiscovered;

            Title.Text = "[center]" + Pack.FrogPackData.Name + "[/center]";
            Price.Text = "[center]$" + GlobalDoubleFormatter.DisplayFormat(Pack.FrogPackData.Price) + "[/center]";

            // Prestige level times the per-prestige bonus adds to the pack's own percentage. With
            // prestige 2, a bonus of 5 and a pack value of 10, the total is 20 and shows "+20%".
            // The int cast drops fractions, so 12.7 shows "+12%".
            var prestigeStatIncrease = GlobalCurrentRunManager.SaveData.Stats["PRESTIGE"] * GlobalDataManager.SetupDataRaw.PrestigeFrogStatIncrease;
            var increase = Pack.FrogPackData.FrogStatIncreasePercentage + prestigeStatIncrease;

            // At zero, both labels stay hidden as set on instantiation.
            if (increase != 0)
            {
                FrogStatIncrease.Visible = true;
                FrogStatIncreasePercent.Visible = true;
                FrogStatIncreasePercent.Text = $"[center]+{(int)increase}%[/center]";
            }
        }
    }

    private void NewFrogDiscovered(string frogId)
    {
        if (IsDiscoveredFrogsLocked)
        {
            var discovered = GlobalCurrentRunManager.SaveData.DiscoveredFrogs.Values.Where(p => p != null).Count();
            // Refreshes the countdown on every discovery; if the target is reached, UpdateButton
            // overwrites this title with the pack name.
            Title.Text = $"[center]Discover {Pack.FrogPackData.LevelUnlocked - discovered} more frogs[/center]";

            // UpdateButton clears the lock flag and detaches this handler, so the unlock notice is
            // shown once.
            if (GlobalCurrentRunManager.SaveData.DiscoveredFrogs.Values.Where(p => p != null).Count() >= Pack.FrogPackData.LevelUnlocked)
            {
                GlobalObjectiveManager.DisplayPackUnlocked();
                UpdateButton();
            }
        }
    }

    private void BuyButtonPressed()
    {
        // Guards clicks while discovery-locked, because the handler stays attached in that state.
        if (IsDiscoveredFrogsLocked)
        {
            return;
        }

        if (GlobalFrogManager.IsPackOverAmount())
        {
            GlobalPopupManager.DisplayFeedText("Too many frogs in tank!");
            return;
        }

        // The purchase happens only here, after the tank check, so a full tank costs no money.
        if (!GlobalCurrentRunManager.MakePurchase(Pack.FrogPackData.Price, false))
        {
            GlobalPopupManager.DisplayFeedText("Not enough money to make purchase!");
            return;
        }

        GlobalSoundManager.PlayPurchased();
        GlobalCurrentRunManager.UI.SpawnClickExplosionAtMouse(Pack.FrogPackData.Color);
        GlobalPopupManager.CreateGoldAdjustmentEffect(-Pack.FrogPackData.Price);

        var frogsToAdd = Pack.OpenPack();

        // During this objective the opened contents are replaced by the single TREE_FROG_1 entry;
        // OpenPack still runs first.
        if (GlobalObjectiveManager.IsObjectiveActive("BUY_FIRST_FROG"))
        {
            frogsToAdd.Clear();
            frogsToAdd.Add(GlobalDataManager.FrogDataRaw["TREE_FROG_1"]);
        }

        foreach (var data in frogsToAdd)
        {
            // Each frog is queued as pending and tagged with the pack's Id.
            GlobalFrogManager.AddPendingFrog(data, Pack.FrogPackData.Id);
        }

        GlobalEventManager.Raise("PACK_PURCHASED", new PackPurchasedEvent() { FrogPack = Pack });
    }
}
