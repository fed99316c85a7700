/*
 * Picks a random quality in proportion to each quality's Weight. Qualities are added with
 * AddQuality, Calculate builds running totals from them, and GetQuality rolls against those
 * totals, falling back to COMMON when nothing matches.
 */
using Game.data;
using Game.data.frogs;
using Game.scenes.global;
using System;
using System.Collections.Generic;
using Godot;

namespace Game.scripts
{
    public class FrogQualityHelper
    {

        public ShopFrogPackData FrogPackData;
        private struct QualityEntry
        {
            public QualityData Quality;
            public double AccumulatedWeight;
        }

        private List<QualityEntry> AvailableQualities = new List<QualityEntry>();
        private int AccumulatedWeight = 0;

        private List<QualityData> QualityDatas = new List<QualityData>();

        public void AddQuality(QualityData quality)
        {
            QualityDatas.Add(quality);
        }

        public void Calculate()
        {
            // The totals are rebuilt from scratch, so calling Calculate again does not
            // double-count.
            AccumulatedWeight = 0;
            AvailableQualities.Clear();

            foreach (QualityData quality in QualityDatas)
            {
                // Weights of 70, 20 and 10 give totals of 70, 90 and 100; a roll of 85 selects the
                // second quality.
                AccumulatedWeight += quality.Weight;
                AvailableQualities.Add(new QualityEntry() { Quality = quality, AccumulatedWeight = AccumulatedWeight });
            }
        }

        public QualityData GetQuality()
        {
            return SelectQuality();
        }

        private QualityData SelectQuality()
        {
            Random random = new Random();
            double cumulativeWeight = random.NextDouble() * AccumulatedWeight;
            foreach (QualityEntry entry in AvailableQualities)
            {
                if (entry.AccumulatedWeight >= cumulativeWeight)
                {
                    return entry.Quality;
                }
            }
            GD.Print("returning default quality");
            // Reached when no qualities were calculated, because the roll is then 0 against an
            // empty list.
            return GlobalDataManager.QualityDataRaw["COMMON"];
        }
    }
}
