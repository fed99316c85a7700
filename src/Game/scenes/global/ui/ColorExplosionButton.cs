using Godot;

namespace Game.scenes.global.ui;
public partial class ColorExplosionButton : GameButton
{
    [Export]
    public Color ExplosionColor;
    // Called when the node enters the scene tree for the first time.
    public override void _Ready()
    {
        // Calling the base keeps GameButton's hover and click sounds; the explosion is added as a
        // second release handler.
        base._Ready();
        ButtonUp += ButtonJustPressed;
    }
    void ButtonJustPressed()
    {
        GlobalCurrentRunManager.UI.SpawnClickExplosionAtMouse(ExplosionColor);
    }
}
