/*
 * Keeps the on-screen gold label in sync with the current run's gold. On entering the tree it
 * binds its child nodes, subscribes to the run manager's gold event and registers itself there. It
 * unsubscribes when it leaves the tree.
 */
using Godot;
using GodotUtilities;
using ZallaRo;

namespace Game.scenes.global.ui;
public partial class GoldUI : CanvasLayer
{
    [Node]
    public MarginContainer GoldHolder;
    [Node]
    RichTextLabel Gold;
    [Node]
    ProgressBar ExperienceBar;
    [Node]
    RichTextLabel CurrentLevel;
    public override void _Notification(int what)
    {
        if (what == NotificationEnterTree)
        {
            this.WireNodes();
            GlobalCurrentRunManager.Instance.GoldChanged += GoldChangedEvent;           
            GlobalCurrentRunManager.GoldUI = this;
        }
        else if (what == NotificationExitTree)
        {
            GlobalCurrentRunManager.Instance.GoldChanged -= GoldChangedEvent;
        }
    }
    private void GoldChangedEvent(double amount)
    {
    }
    public override void _Process(double delta)
    {
        // The label is rewritten from the saved gold value every frame, not from the gold event.
        GoldChanged();
    }
    public void GoldChanged()
    {
        Gold.Text = $" ${GlobalDoubleFormatter.DisplayFormat(GlobalCurrentRunManager.SaveData.CurrentGold)} ";
    }
}
