/*
 * Holds one breeding pair's ids, tank id and countdown timers as plain fields.
 */
using Godot;

public partial class BreedingSaveData : RefCounted {
    public string Id;
    public string TankId;
    public string FrogSaveOneId;
    public string FrogSaveTwoId;
    public int TimeLeftUntilCompleted;
    public int MaximumTime;
}
