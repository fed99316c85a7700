using Godot;

namespace Game.scenes.global.ui;
public partial class GameButton : Button
{
    // Called when the node enters the scene tree for the first time.
    public override void _Ready()
    {
        MouseEntered += ButtonMouseEntered;
        // ButtonUp fires on release, so the click sound plays when the press completes.
        ButtonUp += GameButtonPressed;
    }
    void ButtonMouseEntered()
    {
        GlobalSoundManager.PlayUIHovered();
    }
    void GameButtonPressed()
    {
        GlobalSoundManager.PlayUIClicked();
    }
}
