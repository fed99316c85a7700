/*
 * Makes a weighted random draw over a pack's frogs. Frogs are registered with AddFrogToPack,
 * Calculate turns them into running weight totals, and OpenPack picks one frog against those
 * totals. Calculate must run after frogs are added, and again after the FROG_RARITY stat changes,
 * because the weights are fixed at that point.
 */
using Game.data;
using Game.data.frogs;
using Game.scenes.global;
using System;
using System.Collections.Generic;
using Godot;

namespace Game.scripts
{
    public class FrogPack
    {
        public ShopFrogPackData FrogPackData;
        public struct FrogEntry
        {
            public FrogData Frog;
            public double AccumulatedWeight;
        }

        public List<FrogEntry> AvailableFrogs = new List<FrogEntry>();
        /// <summary>
        /// The sum of all frog weights, which is the upper bound of the random roll.
        /// </summary>
        private int AccumulatedWeight = 0;

        public List<FrogData> FrogDatas = new List<FrogData>();

        public void AddFrogToPack(FrogData frog)
        {
            FrogDatas.Add(frog);
        }

        public void Calculate()
        {
            AccumulatedWeight = 0;
            AvailableFrogs.Clear();
            
            foreach(FrogData frog in FrogDatas)
            {
                CalculateFrog(frog);
            }
            
        }

        private void CalculateFrog(FrogData frog)
        {
            // An override of 0 means the rarity's shop drop weight is used instead.
            int weight = frog.ShopDropWeightOverride == 0 ? GlobalDataManager.GetRarityByFrogData(frog).ShopDropWeight : frog.ShopDropWeightOverride;

            if (frog.RarityId == "RARE" || frog.RarityId == "EPIC")
            {
                // FROG_RARITY is rounded up in steps of 100: with weight 10, a stat of 50 gives
                // ceil(0.5)=1 and a weight of 20, and a stat of 150 gives 2 and a weight of 30.
                weight += (int)(weight *
                               (Math.Ceiling(
	                               GlobalCurrentRunManager.SaveData.Stats["FROG_RARITY"] / 100.0)));
            }
            
            AccumulatedWeight += weight;
            AvailableFrogs.Add(new FrogEntry() { Frog = frog, AccumulatedWeight = AccumulatedWeight });
        }

        public List<FrogData> OpenPack()
        {
            return new List<FrogData>() { SelectFrog() };
        }

        private FrogData SelectFrog()
        {
            Random random = new Random();
            // For weights 5, 3 and 2 the stored totals are 5, 8 and 10; a roll of 6.2 passes the 5
            // and stops at 8, which selects the second frog.
            double cumulativeWeight = random.NextDouble() * AccumulatedWeight;
            foreach (FrogEntry entry in AvailableFrogs)
            {
                if (entry.AccumulatedWeight >= cumulativeWeight)
                {
                    return entry.Frog;
                }
            }
            // This is reached when the pack has no entries.
            GD.Print("returning null frog");
            return null;
        }
    }
}
