/*
 * Mutable save record for one frog, held as a Godot reference-counted object. It stores ids, a
 * growth timer, lock and sell prices, breeding flags, and current and pending quality data as
 * public fields with no logic of its own.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Godot;

public partial class FrogSaveData : RefCounted {
    public string Id;
    public string WorldId;
    public string BornInWorldId;
    public string FrogDataId;
    public int TimeLeftUntilGrown;
    public bool Pending = false;
    public string QualityId;
    public string QualityType;
    public double QualityValue;

    public string PendingQualityId;
    public string PendingQualityType;
    
    public bool Locked = false;
    public double SellPrice = 0;
    public double BabySellPrice = 0;
    
    public string PackPurchasedFrom;
    public string RarityId;
    
    public bool SelectedForBreeding;
    
    public bool HasBreed = false;
    public string BreedingId;

    /// <summary>
    /// Both quality lists start empty rather than null, so a fresh record can be added to or
    /// iterated without a null check.
    /// </summary>
    public List<FrogSaveQuality> Qualities = new();
    public List<FrogSaveQuality> PendingQualities = new();
}
