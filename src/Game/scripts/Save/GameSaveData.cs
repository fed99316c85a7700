/*
 * The persisted state of a run: frogs, breedings, currency, unlocks, stats and progress flags. The
 * game loop reads and replaces it through GlobalCurrentRunManager.SaveData.
 */
using System.Collections.Generic;
using Game.scripts;
using Godot;

namespace Game.scripts.Save
{
    public class GameSaveData
    {
        public Dictionary<string, BreedingSaveData> Breedings =
            new System.Collections.Generic.Dictionary<string, BreedingSaveData>();

        public int SaveVersion;


        public List<FrogSaveData> Frogs = new List<FrogSaveData>();
        public double CurrentExperience;
        public double CurrentGold;
        public Dictionary<string, string> DiscoveredFrogs = new Dictionary<string, string>();
        public Dictionary<string, bool> Achievements = new Dictionary<string, bool>();
        public Dictionary<string, bool> TanksUnlocked = new Dictionary<string, bool>();
        public Dictionary<string, int> Upgrades = new Dictionary<string, int>();
        /// <summary>
        /// Keyed by stat name; the code reads and writes entries such as PRESTIGE, FROG_RARITY and
        /// CURRENT_INCOME.
        /// </summary>
        public Dictionary<string, double> Stats = new Dictionary<string, double>();
        /// <summary>
        /// The tank id that is reopened on start and updated each time LoadWorld runs.
        /// </summary>
        public string LastTankViewed;
        public Dictionary<string, bool> Objectives = new Dictionary<string, bool>();
        public int UnixSaveTime;
        public int GoldenFliesEaten;
        public int TotalEpicFrogsDiscovered;
        public int TotalFrogsBreed;
    }
}
