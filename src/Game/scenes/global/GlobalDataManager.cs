using Game.data;
using Game.data.frogs;
using Game.scripts;
using Godot;
using System;
using System.Collections.Generic;

namespace Game.scenes.@global;
public partial class GlobalDataManager : Node
{
    /// <summary>
    /// Each table is filled by LoadData through Dictionary.Add, so two resources of one type with
    /// the same Id throw ArgumentException.
    /// </summary>
    public static Dictionary<string, FrogData> FrogDataRaw { get; private set; } = new();
    public static Dictionary<string, AchievementData> AchievementDataRaw { get; private set; } = new();
    public static Dictionary<string, TankData> TankDataRaw { get; private set; } = new();
    public static Dictionary<string, ShopFrogPackData> ShopFrogPackDataRaw { get; private set; } = new();
    public static Dictionary<string, RarityData> RarityDataRaw { get; private set; } = new();
    public static Dictionary<string, QualityData> QualityDataRaw { get; private set; } = new();
    public static Dictionary<string, UpgradeData> UpgradeDataRaw { get; private set; } = new();
    public static Dictionary<string, StatData> StatDataRaw { get; private set; } = new();
    public static Dictionary<string, ObjectiveData> ObjectiveDataRaw { get; private set; } = new();

    /// <summary>
    /// Keyed by pack Id; ALL_FROGS_PACK is never stored here but in AllFrogsPack.
    /// </summary>
    public static Dictionary<string, FrogPack> Packs { get; private set; } = new();
    public static FrogPack AllFrogsPack { get; private set; } = new();
    public static FrogQualityHelper QualityHelper { get; private set; } = new();
    public static FrogQualityStatHelper QualityStatHelper { get; private set; } = new();
    /// <summary>
    /// Holds a single resource, null until loaded; if several SetupData files exist, the last one
    /// visited by LoadData wins.
    /// </summary>
    public static SetupData SetupDataRaw { get; private set; }
    public static Dictionary<string, QualityStatData> QualityStatDataRaw { get; private set; } = new();
    public static Dictionary<string, QualityStatRangeData> QualityStatRangeDataRaw { get; private set; } = new();

    private readonly string BaseDirectory = "res://data";

    public override void _Notification(int what)
    {
        // PopulateFrogPacks reads FrogDataRaw and ShopFrogPackDataRaw, and PopulateQualityHelper
        // reads QualityDataRaw, so PopulateRawData has to run before both.
        if (what == NotificationEnterTree)
        {
            PopulateRawData();
            PopulateFrogPacks();
            PopulateQualityHelper();
            PopulateQualityStatHelper();

            // The instance id serves as listener id; Listen keeps the first callback for an id, so
            // entering the tree again does not subscribe twice.
            GlobalEventManager.Listen("FROG_RARITY", GetInstanceId().ToString(), FrogRarityChanged);
            GlobalEventManager.Listen("FROG_QUALITY", GetInstanceId().ToString(), FrogQualityChanged);
        }
    }

    /// <summary>
    /// The event payload is not read; any FROG_QUALITY event triggers a full recalculation.
    /// </summary>
    private void FrogQualityChanged(IGameEvent obj)
    {
        CalculateQuality();
    }

    public static void CalculateQuality()
    {
        QualityHelper.Calculate();
    }

    private void FrogRarityChanged(IGameEvent obj)
    {
        CalculatePacks();
    }

    /// <summary>
    /// Recalculates every shop pack and then the combined pack; being static, it can also be called
    /// directly without raising an event.
    /// </summary>
    public static void CalculatePacks()
    {
        foreach (FrogPack p in Packs.Values)
        {
            p.Calculate();
        }

        AllFrogsPack.Calculate();
    }

    private void PopulateQualityStatHelper()
    {
        QualityStatHelper.Setup();
    }

    /// <summary>
    /// Only qualities flagged Applyable are handed to the helper; the rest stay available solely
    /// through QualityDataRaw lookups.
    /// </summary>
    private void PopulateQualityHelper()
    {
        foreach (var quality in QualityDataRaw.Values)
        {
            if (quality.Applyable)
            {
                QualityHelper.AddQuality(quality);
            }
        }
    }

    private void PopulateFrogPacks()
    {
        // Maps each real pack Id to the frogs assigned to it; filled before any FrogPack is built.
        Dictionary<string, List<FrogData>> PackId_FrogData = new();
        List<FrogData> allFrogsFromPacks = new();

        // Generate frog list for each pack
        foreach (var packData in ShopFrogPackDataRaw.Values)
        {
            // The combined pack gets no entry, so a frog whose ShopPackDataId is ALL_FROGS_PACK is
            // rejected below like any unknown id.
            if (packData.Id == "ALL_FROGS_PACK")
            {
                continue;
            }

            PackId_FrogData.Add(packData.Id, new List<FrogData>());
        }

        // Add frogs to their pack's frog pack
        foreach (var frogData in FrogDataRaw.Values)
        {
            // Frogs with an unknown pack id are logged and left out of both their pack and
            // AllFrogsPack.
            if (!PackId_FrogData.ContainsKey(frogData.ShopPackDataId))
            {
                GD.PrintErr($"Frog with name {frogData.Id} has an incorrect shop ID of {frogData.ShopPackDataId} and will not be available in any packs.");
                continue;
            }
            PackId_FrogData[frogData.ShopPackDataId].Add(frogData);
            // Only frogs that landed in a real pack reach the combined pack.
            allFrogsFromPacks.Add(frogData);
        }

        // Create the packs
        foreach (var pack in PackId_FrogData)
        {
            FrogPack newPack = new();
            // This index cannot miss, since every key in PackId_FrogData was taken from
            // ShopFrogPackDataRaw.
            newPack.FrogPackData = ShopFrogPackDataRaw[pack.Key];

            foreach (var frogData in pack.Value)
            {
                newPack.AddFrogToPack(frogData);
            }

            Packs.Add(pack.Key, newPack);
        }

        // Throws KeyNotFoundException if no loaded pack resource has the Id ALL_FROGS_PACK.
        AllFrogsPack.FrogPackData = ShopFrogPackDataRaw["ALL_FROGS_PACK"];
        foreach (var frogData in allFrogsFromPacks)
        {
            AllFrogsPack.AddFrogToPack(frogData);
        }
    }

    private void PopulateRawData()
    {
        LoadData(BaseDirectory);
    }

    /// <summary>
    /// Walks the directory tree depth-first, recursing into each subdirectory before continuing
    /// with the current listing.
    /// </summary>
    private void LoadData(string path)
    {
        using var dir = DirAccess.Open(path);
        if (dir is not null)
        {
            dir.ListDirBegin();
            string fileName = dir.GetNext();

            // GetNext returns an empty string once the listing is exhausted.
            while (fileName != "")
            {
                if (dir.CurrentIsDir())
                {
                    LoadData(path + "/" + fileName);
                }
                else if (fileName.EndsWith(".tres") || fileName.EndsWith(".tres.remap"))
                {
                    // Exported builds can list a resource as .tres.remap; stripping the suffix and
                    // loading the original path lets GD.Load follow the remap.
                    Resource res = GD.Load(path + "/" + fileName.Replace(".remap", string.Empty));
                    // The first matching type wins, and resources of any other type are loaded but
                    // discarded.
                    if (res is FrogData)
                    {
                        FrogDataRaw.Add((res as FrogData).Id, res as FrogData);
                    }
                    else if (res is ShopFrogPackData)
                    {
                        ShopFrogPackDataRaw.Add((res as ShopFrogPackData).Id, res as ShopFrogPackData);
                    }
                    else if (res is RarityData)
                    {
                        RarityDataRaw.Add((res as RarityData).Id, res as RarityData);
                    }
                    else if (res is QualityData)
                    {
                        QualityDataRaw.Add((res as QualityData).Id, res as QualityData);
                    }
                    else if (res is AchievementData)
                    {
                        AchievementDataRaw.Add((res as AchievementData).Id, res as AchievementData);
                    }
                    else if (res is TankData)
                    {
                        TankDataRaw.Add((res as TankData).Id, res as TankData);
                    }
                    else if (res is UpgradeData)
                    {
                        UpgradeDataRaw.Add((res as UpgradeData).Id, res as UpgradeData);
                    }
                    else if (res is StatData)
                    {
                        StatDataRaw.Add((res as StatData).Id, res as StatData);
                    }
                    else if (res is ObjectiveData)
                    {
                        ObjectiveDataRaw.Add((res as ObjectiveData).Id, res as ObjectiveData);
                    }
                    else if (res is SetupData)
                    {
                        SetupDataRaw = res as SetupData;
                    }
                    else if (res is QualityStatData)
                    {
                        QualityStatDataRaw.Add((res as QualityStatData).Id, res as QualityStatData);
                    }
                    else if (res is QualityStatRangeData)
                    {
                        QualityStatRangeDataRaw.Add((res as QualityStatRangeData).Id, res as QualityStatRangeData);
                    }
                }

                fileName = dir.GetNext();
            }
        }
        else
        {
            // Loading continues with whatever tables are filled; if the base directory fails, the
            // pack setup later throws when it looks up ALL_FROGS_PACK.
            GD.Print("An error occurred when trying to access the path.");
        }
    }

    #region Helpers
    /// <summary>
    /// These lookups index directly, so an id missing from its table throws KeyNotFoundException.
    /// </summary>
    public static RarityData GetRarityByFrogSave(FrogSaveData frogSave)
    {
        return RarityDataRaw[frogSave.RarityId];
    }

    public static RarityData GetRarityByFrogData(FrogData frogData)
    {
        return RarityDataRaw[frogData.RarityId];
    }

    public static QualityData GetHighestQualityByFrogSave(FrogSaveData frogSave)
    {
        // Starts from the "NO" quality, so a frog with no qualities gets "NO". With qualities of
        // Order 2 and 5, the Order-5 one is returned. On equal Order the earlier one is kept,
        // since the comparison is strict.
        QualityData highestQuality = QualityDataRaw["NO"];
        foreach (var qualitySave in frogSave.Qualities)
        {
            if (QualityDataRaw[qualitySave.QualityId].Order > highestQuality.Order)
            {
                highestQuality = QualityDataRaw[qualitySave.QualityId];
            }
        }
        return highestQuality;
    }

    public static QualityData GetQualityByQualityId(string qualityId)
    {
        // A null or empty id is treated as "NO" instead of throwing.
        if (string.IsNullOrEmpty(qualityId))
        {
            return QualityDataRaw["NO"];
        }

        return QualityDataRaw[qualityId];
    }

    internal static FrogData GetFrogDataFromFrogSave(FrogSaveData frogSave)
    {
        return FrogDataRaw[frogSave.FrogDataId];
    }

    /// <summary>
    /// Uses PackPurchasedFrom on the save, not the ShopPackDataId of the frog definition used by
    /// GetFrogPackDataFromFrogData.
    /// </summary>
    internal static ShopFrogPackData GetFrogPackDataFromFrogSave(FrogSaveData frog)
    {
        return ShopFrogPackDataRaw[frog.PackPurchasedFrom];
    }

    internal static ShopFrogPackData GetFrogPackDataFromFrogData(FrogData frog)
    {
        return ShopFrogPackDataRaw[frog.ShopPackDataId];
    }
    #endregion
}
