/*
 * Spawns hit effect instances at a global position under the current world's effects layer, using
 * a scene loaded once per manager instance.
 */
using Godot;
using Game.scenes.effects;
using Game.scenes.global;

namespace Game.scenes.main.managers;

public partial class MainEffectsManager : Node
{
    PackedScene HitEffectScene = GD.Load<PackedScene>("res://scenes/main/effects/hit-effect/HitEffect.tscn");
    public override void _Notification(int what)
    {
    }

    public void CreateHitEffect(Vector2 position)
    {
        var hitEffect = HitEffectScene.Instantiate<HitEffect>();
        hitEffect.GlobalPosition = position;
        GlobalCurrentRunManager.CurrentWorld.EffectsLayer.AddChild(hitEffect);
    }
}
