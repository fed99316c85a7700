/*
 * Shows one saved stat as a card with a title, a formatted value and a description, or hides the
 * card when the stat is zero and set to hide on the stats page. Nodes are wired at scene
 * instantiation, so _Ready can fill the labels from StatData and the current save's Stats entry.
 */
using Game.data;
using Godot;
using GodotUtilities;
using ZallaRo;

namespace Game.scenes.global.ui.pop_ups.stat_values;

[Scene]
public partial class StatCard : MarginContainer
{
    [Export] public StatData StatData;
	[Node] private RichTextLabel Title;
	[Node] private RichTextLabel Value;
	[Node] private RichTextLabel Description;

    public override void _Notification(int what)
    {
        if (what == NotificationSceneInstantiated)
        {
            this.WireNodes();
        }
    }

    public override void _Ready()
    {
        if (StatData.HideOnStatsPageIfZero && (GlobalCurrentRunManager.SaveData.Stats[StatData.Id] == 0))
        {
            Visible = false;
            return;
        }

        Title.Text = StatData.Name ?? "";
        // An empty description becomes a single space rather than empty text.
        Description.Text = StatData.Description == string.Empty ? " " : StatData.Description;
        
        if (StatData.IsCurrency)
        {
            Value.Text = "[center] $" + GlobalDoubleFormatter.DisplayFormat(GlobalCurrentRunManager.SaveData.Stats[StatData.Id]) + " [/center]";
        }
        else if (StatData.IsPercent)
        {
            // The "0" format drops the fraction, so a stored 12.6 shows as "%13".
            Value.Text = "[center] %" + GlobalCurrentRunManager.SaveData.Stats[StatData.Id].ToString("0") + " [/center]";
        }
        else
        {
            // "0.##" keeps at most two decimals and drops trailing zeros, e.g. 3.456 shows as
            // "3.46" and 5 as "5".
            Value.Text = "[center] " + GlobalCurrentRunManager.SaveData.Stats[StatData.Id].ToString("0.##") + " [/center]";
        }
    }
}
