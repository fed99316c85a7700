/*
 * Shows one tank as a choice in the move-frog pop-up and moves the frog there when its button is
 * released. The pop-up sets TankData, MoveFrogPopup and Frog before adding it to the tree, since
 * _Ready reads TankData to decide the labels and the click handler uses all three.
 */
using Godot;
using GodotUtilities;
using System.Linq;
using ZallaRo;
using Game.data;
using Game.scenes.global.ui.shared;

namespace Game.scenes.global.ui.pop_ups.frogs
{
public partial class MoveFrogOption: BlobPanelContainer
{
  public TankData TankData;
  [Node] private RichTextLabel Title;
  [Node] private RichTextLabel CurrentTank;
  [Node] private Button BuyButton;
  public MoveFrogPopup MoveFrogPopup { get; internal set; }
  public global::Game.scenes.entities.FrogEntity Frog { get; internal set; }
  private bool IsTankFull = false;

  public override void _Notification(int what)
  {
    if (what == NotificationSceneInstantiated)
    {
      this.WireNodes();
      BuyButton.ButtonUp += ButtonPressed;
    }
  }

  void ButtonPressed()
  {
    if (GlobalCurrentRunManager.CurrentlyViewedWorld == TankData.Id) {
      return;
    }

    // The frog was already moved if the pop-up is fading out.
    if (MoveFrogPopup.IsClosing) {
      return;
    }

    GlobalCurrentRunManager.UI.SpawnClickExplosionAtMouse(TankData.Color);

    // Fullness is computed once in _Ready, so it does not change while the pop-up stays open.
    if (IsTankFull) {
      GlobalPopupManager.DisplayFeedText("Selected tank is already full!");
      return;
    }

    // Closing first sets IsClosing, so later clicks on any option stop at the check above.
    MoveFrogPopup.StartDestroy();
    GlobalFrogManager.MoveFrog(Frog.FrogSaveData, TankData);
  }

  public override void _Ready()
  {
    base._Ready();

    // Full when the frogs whose WorldId matches this tank reach MAX_FROGS; with a limit of 5, five
    // frogs here make it full.
    IsTankFull = GlobalCurrentRunManager.SaveData.Frogs
      .Where(p => p.WorldId == TankData.Id)
      .Count() >= GlobalCurrentRunManager.SaveData.Stats["MAX_FROGS"];
  
    Title.Text = "[center]" + TankData.Name + "[/center]";
    if (TankData.Id == GlobalCurrentRunManager.SaveData.LastTankViewed) {
      CurrentTank.Text = "[center](current tank)[/center]";
    } else if (IsTankFull) {
      CurrentTank.Text = "[center]full[/center]";
    } else {
      CurrentTank.Visible = false;
    }

    ChangeColor(TankData.Color);
    WireButton(BuyButton);
  }
}

}
