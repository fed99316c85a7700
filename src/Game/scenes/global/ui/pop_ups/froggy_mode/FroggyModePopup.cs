/*
 * Shows a popup with one frog's growth progress and qualities, sliding it in when ready and out
 * when closed. _Ready sets the XP bar's maximum from the frog pack's growth time. For a grown frog
 * it shows the real stats at once. For a growing frog it subscribes to that frog's timer in
 * GlobalFrogManager.FrogTimers and shows "???" placeholder labels. Timer ticks move the bar, and
 * completion swaps the placeholders for the real values. Leaving the tree unsubscribes from the
 * timer, and the back button releases frog control and plays the closing tween.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Godot;
using GodotUtilities;
using ZallaRo;

namespace Game.scenes.@global.ui.pop_ups.froggy_mode;

public partial class FroggyModePopup : MarginContainer
{
    /// <summary>
    /// Each quality label, whether placeholder or real, is instanced from this scene.
    /// </summary>
    private PackedScene QualityBonusScene =
        ResourceLoader.Load<PackedScene>("res://scenes/global/ui/pop-ups/froggy-mode/FroggyModeFrogQuality.tscn");

    [Node] Button BackButton = default!;
    [Node] ProgressBar ExperienceBar = default!;
    [Node] RichTextLabel ExperienceText = default!;
    [Node] RichTextLabel FrogName = default!;
    [Node] RichTextLabel FrogIncomePerMinute = default!;
    [Node] VBoxContainer FrogStatContainer = default!;

    /// <summary>
    /// Must be assigned before the node enters the tree, because _Ready and the exit-tree handler
    /// read it.
    /// </summary>
    public FrogSaveData FrogSaveData;
    private Tween Tween = default!;

    [Node] protected PanelContainer Background = default!;
    [Node] protected MarginContainer TweenContainer = default!;
    /// <summary>
    /// Holds only the placeholder labels so SetAdultValues can remove them. The real quality labels
    /// are not tracked.
    /// </summary>
    private List<RichTextLabel> BabyQualities = new();

    [Signal]
    public delegate void ClosedEventHandler();

    public override void _Notification(int what)
    {
        // This notification arrives before _Ready, so the nodes are wired and the button is hooked
        // before _Ready uses them.
        if (what == NotificationSceneInstantiated)
        {
            this.WireNodes();
            BackButton.ButtonUp += BackButtonPressed;
        }
        else if (what == NotificationExitTree)
        {
            // Uses TryGetValue so a missing timer entry is tolerated. Removing handlers that
            // FrogFullyGrown already removed does nothing.
            if (GlobalFrogManager.FrogTimers.TryGetValue(FrogSaveData.Id, out var timer))
            {
                timer.TimeComplete -= FrogFullyGrown;
                timer.ElapsedTime -= ElapsedTime;
            }
        }
    }

    public override void _Ready()
    {
        int maxGrowth = GlobalDataManager.ShopFrogPackDataRaw[FrogSaveData.PackPurchasedFrom].GetGrowthTime(FrogSaveData);

        ExperienceBar.MaxValue = maxGrowth;

        // A frog with zero or negative time left counts as grown and never subscribes to a timer.
        if (FrogSaveData.TimeLeftUntilGrown <= 0)
        {
            SetAdultValues();
        }
        else
        {
            SetFrogName();
            // For a growing frog, a timer entry must exist under its id, or this indexer throws.
            GlobalFrogManager.FrogTimers[FrogSaveData.Id].TimeComplete += FrogFullyGrown;
            GlobalFrogManager.FrogTimers[FrogSaveData.Id].ElapsedTime += ElapsedTime;

            if (FrogSaveData.PendingQualities.Count > 0)
            {
                foreach (var pendingQuality in FrogSaveData.PendingQualities)
                {
                    var qualityStatBonus = QualityBonusScene.Instantiate<RichTextLabel>();
                    qualityStatBonus.Text = "[center]???[/center]";

                    var qualityStatDataRaw = GlobalDataManager.QualityStatDataRaw[pendingQuality.QualityType];
                    var qualityDataRaw = GlobalDataManager.QualityDataRaw[pendingQuality.QualityId];

                    // Godot multiplies every channel, alpha included, so (0.5, 0.5, 0.5, 1)
                    // becomes (0.6, 0.6, 0.6, 1.2).
                    qualityStatBonus.Modulate = qualityDataRaw.Color * 1.2f;

                    // Currency is checked first, so a stat flagged as both currency and percent
                    // shows as currency.
                    if (qualityStatDataRaw.IsCurrency)
                    {
                        qualityStatBonus.Text = $"[center]+$??? {qualityStatDataRaw.Name}[/center]";
                    }
                    else if (qualityStatDataRaw.IsPercent)
                    {
                        qualityStatBonus.Text = $"[center]+???% {qualityStatDataRaw.Name}[/center]";
                    }
                    else
                    {
                        qualityStatBonus.Text = $"[center]+??? {qualityStatDataRaw.Name}[/center]";
                    }

                    FrogStatContainer.AddChild(qualityStatBonus);
                    BabyQualities.Add(qualityStatBonus);
                }
            }
            else
            {
                // With no pending qualities, a single generic placeholder stands in.
                var qualityStatBonus = QualityBonusScene.Instantiate<RichTextLabel>();
                qualityStatBonus.Text = "[center]???[/center]";
                FrogStatContainer.AddChild(qualityStatBonus);
                BabyQualities.Add(qualityStatBonus);
            }
        }

        StartDisplay();
    }

    private void ElapsedTime(int time)
    {
        ExperienceBar.Value = time;
        // For example, a tick of 30 against a maximum of 120 shows the two values, each passed
        // through DisplayFormat, as "30/120 xp".
        ExperienceText.Text = $"[center]{GlobalDoubleFormatter.DisplayFormat(time)}/{GlobalDoubleFormatter.DisplayFormat(ExperienceBar.MaxValue)} xp[/center]";
    }

    private async void FrogFullyGrown(FrogSaveData saveData)
    {
        GlobalFrogManager.FrogTimers[FrogSaveData.Id].TimeComplete -= FrogFullyGrown;
        GlobalFrogManager.FrogTimers[FrogSaveData.Id].ElapsedTime -= ElapsedTime;

        // Defers the rebuild to the next process frame, so it runs outside the timer's event call.
        await ToSignal(GetTree(), "process_frame");

        SetAdultValues();
    }

    private void SetAdultValues()
    {
        if (BabyQualities.Count > 0)
        {
            // Iterates over a copy of the list. QueueFree only deletes each label at the end of
            // the frame.
            foreach (var babyQualityRichTextLabel in BabyQualities.ToList())
            {
                babyQualityRichTextLabel.QueueFree();
            }
            BabyQualities.Clear();
        }

        SetFrogName();

        foreach (var quality in FrogSaveData.Qualities)
        {
            var qualityDataRaw = GlobalDataManager.QualityDataRaw[quality.QualityId];
            var qualityStatBonus = QualityBonusScene.Instantiate<RichTextLabel>();
            qualityStatBonus.Text = $"[center]{qualityDataRaw.Name}[/center]";
            qualityStatBonus.Modulate = qualityDataRaw.Color * 1.2f;

            var qualityStatDataRaw = GlobalDataManager.QualityStatDataRaw[quality.QualityType];

            if (qualityStatDataRaw.IsCurrency)
            {
                qualityStatBonus.Text = $"[center]+${GlobalDoubleFormatter.DisplayFormat(quality.QualityValue)} {qualityStatDataRaw.Name}[/center]";
            }
            else if (qualityStatDataRaw.IsPercent)
            {
                // Percent and plain values are cut to whole numbers, so 12.7 shows as 12. Currency
                // values keep the formatter's output instead.
                qualityStatBonus.Text = $"[center]+{(int)quality.QualityValue}% {qualityStatDataRaw.Name}[/center]";
            }
            else
            {
                qualityStatBonus.Text = $"[center]+{(int)quality.QualityValue} {qualityStatDataRaw.Name}[/center]";
            }

            FrogStatContainer.AddChild(qualityStatBonus);
        }

        // Scales base income by the FROG_INCOME stat as a percentage: a base of 10 with a stat of
        // 25 gives 10 × 1.25 = 12.5.
        double incomePerMinute = (GlobalCurrentRunManager.GetIncomeOverTime(FrogSaveData) * (1d + GlobalCurrentRunManager.SaveData.Stats["FROG_INCOME"] / 100d));
        FrogIncomePerMinute.Text = "[center]$" + GlobalDoubleFormatter.DisplayFormat(incomePerMinute) + " per minute[/center]";

        // A grown frog always shows a full bar, whatever the last tick was.
        ExperienceBar.Value = ExperienceBar.MaxValue;
        ExperienceText.Text = $"[center]{GlobalDoubleFormatter.DisplayFormat(ExperienceBar.MaxValue)}/{GlobalDoubleFormatter.DisplayFormat(ExperienceBar.MaxValue)} xp[/center]";
    }

    private void SetFrogName()
    {
        // A null entry means the frog is undiscovered, so its name is hidden. The key must exist
        // in DiscoveredFrogs.
        if (GlobalCurrentRunManager.SaveData.DiscoveredFrogs[FrogSaveData.FrogDataId] == null)
        {
            FrogName.Visible = false;
        }
        else
        {
            FrogName.Text = $"[center]{GlobalDataManager.GetFrogDataFromFrogSave(FrogSaveData).Name}[/center]";
        }
    }

    private void BackButtonPressed()
    {
        // Without a control component the press is ignored and the button stays visible.
        if (GlobalCurrentRunManager.CurrentControlledFrog.FrogControlComponent == null)
        {
            return;
        }

        // Hiding the button blocks a second press while the close animation runs.
        BackButton.Visible = false;

        GlobalCurrentRunManager.UI.SpawnClickExplosionAtMouse(new Color(1, 1, 1));
        GlobalCurrentRunManager.CurrentControlledFrog.ReleaseControl();
        StartDestroy();
    }

    protected void StartDisplay()
    {
        Tween = GlobalTweenFactory.Create();

        // Starts 700 pixels above its resting place and fully transparent.
        TweenContainer.AddThemeConstantOverride("margin_top", -700);
        TweenContainer.Modulate = new Color(1, 1, 1, 0);

        // The 0.3s fade and the 0.4s quartic slide run together.
        Tween.SetParallel();
        Tween.TweenProperty(TweenContainer, "modulate", new Color(1, 1, 1, 1), 0.30f);
        Tween.TweenProperty(TweenContainer, "theme_override_constants/margin_top", 0, 0.40f).SetTrans(Tween.TransitionType.Quart);
    }

    public void StartDestroy()
    {
        // Disposes the opening tween so it cannot keep animating against the closing one.
        GlobalTweenFactory.DisposeProperly(Tween);
        Tween = GlobalTweenFactory.Create();

        Tween.SetParallel();
        Tween.TweenProperty(TweenContainer, "modulate", new Color(1, 1, 1, 0), 0.30f);
        Tween.TweenProperty(TweenContainer, "theme_override_constants/margin_top", -700, 0.40f).SetTrans(Tween.TransitionType.Quart);

        // Turning parallel off makes the callback wait until both closing tweens have finished.
        Tween.SetParallel(false);
        Tween.TweenCallback(Callable.From(Destroy));

        // Closed fires as soon as closing starts, before the node is freed.
        EmitSignal(SignalName.Closed);
    }

    public void Destroy()
    {
        GlobalTweenFactory.DisposeProperly(Tween);
        QueueFree();
    }
}
