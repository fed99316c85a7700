/*
 * Shows one pending frog as a clickable card tinted by its rarity. On scene instantiation it wires
 * child nodes and hooks the button; _Ready then fills texture and color, so FrogSaveData must be
 * assigned before the card enters the tree. A press spawns a rarity-colored explosion at the
 * mouse, emits ButtonPressed, raises an event and frees the card.
 */
using Godot;
using GodotUtilities;
using Game.scenes.global.ui.shared;



namespace Game.scenes.global.ui.pop_ups.pending_frogs;

public partial class PendingFrogCard : BlobPanelContainer
{

    [Node] Button Button;
    [Node] TextureRect FrogTexture;
    [Node] Control TutorialArrow;

    private PackedScene ClickedPendingFrogScene = ResourceLoader.Load<PackedScene>("res://scenes/global/ui/pop-ups/pending-frogs/ClickedPendingFrogExplosion.tscn");

    public FrogSaveData FrogSaveData;
    
    [Signal]
    public delegate void ButtonPressedEventHandler();

    public override void _Notification(int what) {
        // Child nodes exist at this point, so WireNodes can fill the [Node] fields before _Ready
        // reads them.
        if(what == NotificationSceneInstantiated) {
            this.WireNodes();
            Button.ButtonUp += FrogPressed;
            if(GlobalObjectiveManager.IsObjectiveActive("CLICK_PENDING_FROG")) {
                TutorialArrow.Visible = true;
            }
        }
    }




    public override void _Ready()
	{
        base._Ready();
        FrogTexture.Texture = GlobalDataManager.GetFrogDataFromFrogSave(FrogSaveData).FrogTexture;
		// A null entry means the frog is undiscovered, so its texture is dimmed to a dark
		// translucent silhouette.
		if(GlobalCurrentRunManager.SaveData.DiscoveredFrogs[FrogSaveData.FrogDataId] == null) {
			FrogTexture.Modulate = new Color("000000bc");

		}
		Color rarityColor = GlobalDataManager.GetRarityByFrogSave(FrogSaveData).Color;
	
		ChangeColor(rarityColor);
	}

	private void FrogPressed() {
		var explosion = ClickedPendingFrogScene.Instantiate<ClickedPendingFrogExplosion>();
        explosion.Modulate = GlobalDataManager.GetRarityByFrogSave(FrogSaveData).Color;
        explosion.GlobalPosition = GetGlobalMousePosition();
        GlobalCurrentRunManager.UI.PopupUI.AddChild(explosion);
        GlobalSoundManager.PlayUIClicked();
		EmitSignal(SignalName.ButtonPressed);
		GlobalEventManager.Raise("PENDING_FROG_OPENED", new PendingFrogOpenedEvent());
		// The card is freed after the signal and the event have been sent.
		QueueFree();

    }

}
