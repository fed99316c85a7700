using Godot;

namespace Game.data;

/// <summary>
/// The data related to each Tank, used by <see cref="ChooseTankMenu"/> and <see cref="TankSelection"/> to determine if a tank is locked,
/// that tanks stats and appearance and related scene
/// </summary>
public partial class TankData : Resource
{
    [Export] public string Id { get; set; }                         // A varible/code friendly string 
    [Export] public string Name { get; set; }                       // A human readable name of the tank
    /// <summary>
    /// Frog count required for the unlock; has no effect when LockForDemo or UnlockedByDefault is
    /// set.
    /// </summary>
    [Export] public int FrogsDiscovered { get; set; }               // The amount of frogs the player must find to unlock the tank. Ignored if either <see cref="LockForDemo"/> or <see cref="UnlockedByDefault"/> is set true.
    [Export] public bool LockForDemo { get; set; }                  // Whether or not the tank is disabled for the current demo
    [Export] public bool UnlockedByDefault { get; set; }            // Whether or not the player should start the game with the tank unlocked
    /// <summary>
    /// Cost in starfish to unlock the tank.
    /// </summary>
    [Export] public double Price { get; set; }                      // The price the player must pay with starfish to unlock the tank. Only a thing  in the full game, not the demo.
    /// <summary>
    /// Colour used to show this tank.
    /// </summary>
    [Export] public Color Color { get; set; }                       // What color is this tank
    /// <summary>
    /// Scene instanced as the playable tank when this tank is chosen.
    /// </summary>
    [Export] public PackedScene WorldScene { get; set; }            // The scene that is instanced into <see cref="MainWorld"/> or AKA the actual player tank
}
