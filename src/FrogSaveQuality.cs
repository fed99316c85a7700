/*
 * Holds one quality entry, an id, a type and a numeric value, as used in a frog save's quality
 * lists.
 */
using Godot;

public partial class FrogSaveQuality : RefCounted {
    public string QualityId;
    public string QualityType;
    public double QualityValue;
}
