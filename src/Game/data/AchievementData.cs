/*
 * Godot resource that describes one achievement through editor-exported fields, and each subclass
 * implements Listen to decide when that achievement completes.
 */
using Godot;

namespace Game.data;

public abstract partial class AchievementData : Resource
{
    [Export]
    public string Id { get; set; }
    [Export]
    public string Name { get; set; }
    [Export]
    public bool LockForDemo { get; set; } = true;
    [Export]
    public string Description { get; set; }
    [Export]
    public int Order { get; set; }
    [Export]
    public Texture2D Texture { get; set; }

    public abstract void Listen();
}
