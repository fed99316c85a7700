using Godot;
using System;

namespace Game.data;

/// <summary>
/// A Stat or Attribute managed by <see cref="StatsComponent"/>
/// </summary>
public partial class StatData : Resource
{
    /// <summary>
    /// Used as the key to look the stat up from code.
    /// </summary>
    [Export] public string Id { get; set; }                                 // A varible/code friendly string 
    [Export] public string Name { get; set; }                               // A human readable name of the stat
    [Export] public string Description { get; set; }                        // A description of what the stat does/changes
    /// <summary>
    /// Starting value for the stat before any changes.
    /// </summary>
    [Export] public double DefaultValue { get; set; }                       // The default value for the stat, probably 0 for every stat
    [Export] public bool IsCurrency { get; set; }                           // Whether this number represents money
    [Export] public bool IsPercent { get; set; }                            // If this number should be displayed as a percent
    /// <summary>
    /// Used on the stats page to skip stats whose value is zero.
    /// </summary>
    [Export] public bool HideOnStatsPageIfZero { get; set; }                // Sometimes stats are hidden of they have no value, like "Starfish Earned This Match" for most modes.
}
