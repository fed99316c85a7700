/*
 * Fades a frog icon in after a delay. _Ready tints the texture with the save's rarity color, then
 * runs a one-shot tween that disposes of itself when done.
 */
using Godot;
using GodotUtilities;
using ZallaRo;

namespace Game.scenes.global.ui;

[Scene]
public partial class PendingFrogIcon : MarginContainer
{
    private Tween Tween;
    public FrogSaveData FrogSaveData;
    public float Delay;
    [Node]
    private TextureRect FrogTexture;

    public override void _Notification(int what)
    {
        if (what == NotificationSceneInstantiated)
        {
            this.WireNodes();
        }
    }

    public override void _Ready()
    {
        // FrogSaveData and Delay must be set before the node enters the tree, because _Ready reads
        // both here.
        FrogTexture.Modulate = GlobalDataManager.GetRarityByFrogSave(FrogSaveData).Color;
        Tween = GlobalTweenFactory.Create();
        Modulate = new Color(1, 1, 1, 0);
        // Tweening to the transparent color it already has acts as a wait: Delay 5 gives a
        // 0.5-second hold before the 0.25-second fade-in.
        Tween.TweenProperty(this, "modulate", new Color(1, 1, 1, 0), Delay / 10f);
        Tween.TweenProperty(this, "modulate", new Color(1, 1, 1, 1), 0.25f);
        Tween.SetParallel(false);
        Tween.TweenCallback(Callable.From(Finished));
    }

    void Finished()
    {
        GlobalTweenFactory.DisposeProperly(Tween);
    }
}
