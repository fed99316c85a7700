/*
 * Holds the value range of each quality stat for each quality id and rolls random stat values from
 * those ranges. Setup loads every stat and its ranges from GlobalDataManager, and must run before
 * either roll method. GetQualityRoleByQualityId picks a random stat, while
 * GetValueByQualityIdAndQualityType uses the stat named by its id.
 */
using Game.data;
using Game.data.frogs;
using Game.scenes.global;
using System;
using System.Collections.Generic;
using System.Linq;
using Godot;

namespace Game.scripts
{
    public class FrogQualityRole
    {
        public QualityStatData QualityStatData { get; set; }
        public double Value { get; set; }
    }

    public class FrogQualityStatHelper
    {
        public struct StatEntry
        {
            public QualityStatData QualityStatData;
            public Dictionary<string, QualityStatRangeData> RangeData;
        }

        public List<StatEntry> StatEntries = new List<StatEntry>();


        public void Setup()
        {
            foreach (QualityStatData data in GlobalDataManager.QualityStatDataRaw.Values)
            {
                SetupStat(data);
            }
        }

        private void SetupStat(QualityStatData qualityStat)
        {
            StatEntry entry = new StatEntry()
            {
                QualityStatData = qualityStat,
                RangeData = GetStatRanges(qualityStat)
            };
            
            StatEntries.Add(entry);
        }
        
        private Dictionary<string,QualityStatRangeData> GetStatRanges(QualityStatData qualityStat)
        {
            Dictionary<string, QualityStatRangeData> rangeDatas = new Dictionary<string, QualityStatRangeData>();
            
            foreach (QualityStatRangeData data in GlobalDataManager.QualityStatRangeDataRaw.Values.Where(p => p.QualityStatId == qualityStat.Id))
            {
                
                // Dictionary.Add throws if two range rows for the same stat share a quality id.
                rangeDatas.Add(data.QualityId, data);
            }

            return rangeDatas;
        }

        public FrogQualityRole GetQualityRoleByQualityId(string qualityId)
        {

            Random random = new Random();
            // If no entries were set up, index 0 is out of range and this throws.
            StatEntry entry = StatEntries[random.Next(StatEntries.Count)];

            
            
            // A min of 1, a max of 3 and a roll of 0.25 give 0.25*2+1 = 1.5. A quality id with no
            // range throws KeyNotFoundException.
            double value = random.NextDouble() * (entry.RangeData[qualityId].MaximumValue - entry.RangeData[qualityId].MinimumValue) + entry.RangeData[qualityId].MinimumValue;
 
            // Rounds to two decimals, so 1.4567 becomes 1.46.
            value = Math.Round(value,2);
            
            return new FrogQualityRole()
            {
                QualityStatData = entry.QualityStatData,
                Value = value
            };
        }
        
        public double GetValueByQualityIdAndQualityType(string qualityId, string qualityType)
        {

            Random random = new Random();
            // When no id matches, FirstOrDefault returns a default struct whose RangeData is null,
            // so the lookup below throws.
            StatEntry entry = StatEntries.FirstOrDefault(p => p.QualityStatData.Id == qualityType);
            
            double value = random.NextDouble() * (entry.RangeData[qualityId].MaximumValue - entry.RangeData[qualityId].MinimumValue) + entry.RangeData[qualityId].MinimumValue;
            return Math.Round(value,2);
        }
    }
}
