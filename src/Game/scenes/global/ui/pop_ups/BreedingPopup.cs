using Godot;

namespace Game.scenes.@global.ui.pop_ups;

public partial class BreedingPopup : MarginContainer
{
    [Signal]
    public delegate void ClosedEventHandler();

    public void StartDisplay()
    {
        Visible = true;
    }

    public void DestroyAndClear()
    {
        Visible = false;
        QueueFree();
    }
}
