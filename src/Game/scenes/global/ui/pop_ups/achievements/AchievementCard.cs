/*
 * Fills an achievement panel from its data once it is ready. It wires the child nodes when the
 * scene is instantiated, then shows either the name and description or a demo lock message. It
 * hides the description's container when that text is empty and darkens the icon when the save
 * data marks the achievement as not earned. AchievementData must be set before the node enters the
 * tree.
 */
using Game.data;
using Godot;
using GodotUtilities;
using ZallaRo;

namespace Game.scenes.global.ui.pop_ups.achievements;

[Scene]
public partial class AchievementCard : PanelContainer {
    public AchievementData AchievementData;
    
    [Node] private RichTextLabel AchievementName;
    [Node] private RichTextLabel AchievementDescription;
    [Node] private TextureRect AchievementIcon;

    public override void _Notification(int what) {
        if ( what == NotificationSceneInstantiated ) {
            this.WireNodes();
        }
    }

    public override void _Ready() {
        base._Ready();
        
        if ( GlobalFeatureManager.IsDemo() && AchievementData.LockForDemo ) {
            AchievementName.Text        = $"Locked for demo!";
            AchievementDescription.Text = string.Empty;
        }
        else {
            AchievementName.Text        = AchievementData.Name;
            AchievementDescription.Text = AchievementData.Description;    
        }        
        AchievementIcon.Texture     = AchievementData.Texture;

        // This checks the label's text rather than the data, so it hides the container both for
        // the demo lock and for an empty description.
        if ( string.IsNullOrEmpty(AchievementDescription.Text) ) {
            AchievementDescription.GetParent<Control>().Visible = false;
        }

        if ( !GlobalCurrentRunManager.SaveData.Achievements[AchievementData.Id] ) {
            // Multiplying by this translucent black tint dims the icon.
            AchievementIcon.Modulate = new Color("000000bc");
        }
    }
}
