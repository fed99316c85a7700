/*
 * Saves and loads game progress and settings by adding handler scenes under the scene root, and
 * keeps the loaded save data in step with the current game data tables. The node stores itself in
 * the static Instance when it becomes ready, so every static method that adds a handler or emits a
 * signal needs that to have happened first. Loads attach a completion callback before the handler
 * is added deferred, and that callback re-emits LoadComplete or LoadSettingsComplete from the
 * singleton. Saves are triggered by a timer in _Process and by the window close request. The Add
 * and cleanup methods fill in missing keys and migrate old frog records on
 * GlobalCurrentRunManager.SaveData, which must already exist when they run.
 */
using Godot;
using Game.scripts.Save;
using Game.scenes.global.save;
using System;
using System.Linq;

namespace Game.scenes.global
{
    public partial class GlobalSaveManager : Node
    {
        /// <summary>
        /// Assigned in _Notification on ready; every static method here dereferences it, so calling
        /// them before then throws a null reference exception.
        /// </summary>
        public static GlobalSaveManager Instance;

        [Signal]
        public delegate void LoadCompleteEventHandler();
        [Signal]
        public delegate void LoadSettingsCompleteEventHandler();

        /// <summary>
        /// Loaded once when the class is first used; each save or load creates a fresh instance of
        /// the matching scene.
        /// </summary>
        public static PackedScene LocalSaveHandlerScene = ResourceLoader.Load<PackedScene>("res://scenes/global/save/LocalSaveHandler.tscn");
        public static PackedScene LocalLoadHandlerScene = ResourceLoader.Load<PackedScene>("res://scenes/global/save/LocalLoadHandler.tscn");

        public static PackedScene LocalSettingsSaveHandlerScene = ResourceLoader.Load<PackedScene>("res://scenes/global/save/LocalSettingsSaveHandler.tscn");
        public static PackedScene LocalSettingsLoadHandlerScene = ResourceLoader.Load<PackedScene>("res://scenes/global/save/LocalSettingsLoadHandler.tscn");

        /// <summary>
        /// Seconds since the last autosave; it is static, so all instances share one counter.
        /// </summary>
        private static double SaveTime = 0;
        private static double MaxSaveTime = 5 * 60; //5 minutes
        public override void _Notification(int what)
        {
            if (what == NotificationReady) // NotificationReady
            {
                Instance = this;
            }
            else if (what == NotificationWMCloseRequest)
            {
                // SaveGame only adds a save handler node, and the writing is left to that handler.
                SaveGame();
            }
        }

        public override void _Process(double delta)
        {
            // Accumulates frame time. Once it passes 300 seconds, the counter resets to 0 and a
            // save runs; at 60 frames per second that is about every 18000 frames.
            SaveTime += delta;
            if (SaveTime > MaxSaveTime)
            {
                SaveTime = 0;
                SaveGame();
            }
        }

        public static void GetStartingData()
        {
            // New-game save: gold comes from the setup data, and the current Unix time is
            // truncated to an int.
            GlobalCurrentRunManager.SaveData = new GameSaveData()
            {
                SaveVersion = 1,
                CurrentGold = GlobalDataManager.SetupDataRaw.StartingMoney,
                UnixSaveTime = (int)Time.GetUnixTimeFromSystem(),
                LastTankViewed = "TANK_1"
            };
        }

        public static void SaveGame()
        {
            LocalSaveHandler instance = LocalSaveHandlerScene.Instantiate<LocalSaveHandler>();
            // Added with AddChild right away, while the load methods below defer the add.
            Instance.GetNode("/root").AddChild(instance);
        }

        public static void LoadGame()
        {
            LocalLoadHandler instance = LocalLoadHandlerScene.Instantiate<LocalLoadHandler>();
            // Subscribed before the handler enters the tree, so its completion cannot be missed.
            instance.LocalLoadComplete += LocalLoadComplete;
            // CallDeferred adds the handler at the end of the frame, which lets LoadGame run while
            // the root is still setting up its children.
            Instance.GetNode("/root").CallDeferred("add_child", instance);
        }

        private static void LocalLoadComplete()
        {
            Instance.EmitSignal(SignalName.LoadComplete);
        }

        internal static void AddFrogsToDiscover()
        {
            foreach (var frog in GlobalDataManager.FrogDataRaw)
            {
                if (!GlobalCurrentRunManager.SaveData.DiscoveredFrogs.ContainsKey(frog.Key))
                {
                    // Frogs missing from DiscoveredFrogs are added with a null value, and existing
                    // entries keep theirs.
                    GlobalCurrentRunManager.SaveData.DiscoveredFrogs.Add(frog.Key, null);
                }
            }
        }

        internal static void AddAchievements()
        {
            foreach (var achievement in GlobalDataManager.AchievementDataRaw)
            {
                if (!GlobalCurrentRunManager.SaveData.Achievements.ContainsKey(achievement.Key))
                {
                    // New achievements start false, and existing entries keep the player's state.
                    GlobalCurrentRunManager.SaveData.Achievements.Add(achievement.Key, false);
                }
            }
        }

        public static void RemoveOldAchievements()
        {
            // ToList snapshots the pairs, so removing from the dictionary inside the loop does not
            // break the enumeration.
            foreach (var pair in GlobalCurrentRunManager.SaveData.Achievements.ToList())
            {
                if (!GlobalDataManager.AchievementDataRaw.ContainsKey(pair.Key))
                {
                    GD.Print("Removing old achievement " + pair.Key);
                    GlobalCurrentRunManager.SaveData.Achievements.Remove(pair.Key);
                }
            }
        }

        internal static void CleanUpMissingDataFromFrogs()
        {
            // Updates older frog records in place to the current layout.
            foreach (FrogSaveData save in GlobalCurrentRunManager.SaveData.Frogs.ToList())
            {
                if (String.IsNullOrEmpty(save.PackPurchasedFrom))
                {
                    GD.Print("Found outdated frog - updated frog with shop frog pack id " + save.FrogDataId);
                    // Fills a missing pack id from the frog's game data entry.
                    save.PackPurchasedFrom = GlobalDataManager.GetFrogDataFromFrogSave(save).ShopPackDataId;
                }
                if (String.IsNullOrEmpty(save.RarityId))
                {
                    GD.Print("Found outdated frog - updated frog with rarity");
                    // Throws if FrogDataId is no longer a key in FrogDataRaw.
                    save.RarityId = GlobalDataManager.FrogDataRaw[save.FrogDataId].RarityId;
                }
                // Moves the single legacy quality into the Qualities list and clears the old
                // fields, so a second run does not add it twice.
                if (!String.IsNullOrEmpty(save.QualityId))
                {
                    save.Qualities.Add(new FrogSaveQuality()
                    {
                        QualityId = save.QualityId,
                        QualityType = save.QualityType,
                        QualityValue = save.QualityValue,
                    });
                    //delete single frog quality
                    save.QualityId = null;
                    save.QualityType = null;
                    save.QualityValue = 0;
                }
                // Pending qualities are moved the same way, but they carry no value field.
                if(!String.IsNullOrEmpty(save.PendingQualityId))
                {
                    save.PendingQualities.Add(new FrogSaveQuality()
                    {
                        QualityId = save.PendingQualityId,
                        QualityType = save.PendingQualityType,
                    });
                    //delete single pending frog quality
                    save.PendingQualityId = null;
                    save.PendingQualityType = null;
                }
            }
        }

        public static void AddTanksUnlocked()
        {
            foreach (var tank in GlobalDataManager.TankDataRaw)
            {
                if (!GlobalCurrentRunManager.SaveData.TanksUnlocked.ContainsKey(tank.Key))
                {
                    // The key is added as false and then overwritten with UnlockedByDefault, so a
                    // new tank gets its default, while existing entries keep the player's unlock
                    // state.
                    GlobalCurrentRunManager.SaveData.TanksUnlocked.Add(tank.Key, false);
                    GlobalCurrentRunManager.SaveData.TanksUnlocked[tank.Key] = (tank.Value.UnlockedByDefault);
                }
            }
        }

        public static void AddStats()
        {
            foreach (var stat in GlobalDataManager.StatDataRaw)
            {
                if (!GlobalCurrentRunManager.SaveData.Stats.ContainsKey(stat.Key))
                {
                    // Missing stats start at that stat's DefaultValue.
                    GlobalCurrentRunManager.SaveData.Stats.Add(stat.Key, stat.Value.DefaultValue);
                }
            }
        }

        public static void AddUpgrades()
        {
            foreach (var upgrade in GlobalDataManager.UpgradeDataRaw)
            {
                if (!GlobalCurrentRunManager.SaveData.Upgrades.ContainsKey(upgrade.Key))
                {
                    // Missing upgrades start at 0.
                    GlobalCurrentRunManager.SaveData.Upgrades.Add(upgrade.Key, 0);
                }
            }
        }

        public static void LoadSettings()
        {
            LocalSettingsLoadHandler instance = LocalSettingsLoadHandlerScene.Instantiate<LocalSettingsLoadHandler>();
            instance.LocalSettingsLoadComplete += LocalSettingsLoadComplete;
            Instance.GetNode("/root").CallDeferred("add_child", instance);
        }

        private static void LocalSettingsLoadComplete()
        {
            // A null value here means the handler loaded no settings; defaults are set before the
            // signal, so listeners always receive settings.
            if (GlobalCurrentRunManager.SettingsSaveData == null)
            {
                GetStartingSettingsSaveData();
            }
            Instance.EmitSignal(SignalName.LoadSettingsComplete);
        }

        private static void GetStartingSettingsSaveData()
        {
            // Fullscreen and vsync start on and borderless off; the master volume is 0 and the
            // other volumes are -10.
            GlobalCurrentRunManager.SettingsSaveData = new SettingsSaveData
            {
                BorderlessEnabled = false,
                FullscreenEnabled = true,
                VsyncEnabled = true,
                MasterVolume = 0,
                MusicVolume = -10,
                SoundEffectsVolume = -10,
                CroakVolume = -10,
                UISoundEffectsVolume = -10,
                CroakDensity = 12,
            };
        }

        public static void SaveSettings()
        {
            LocalSettingsSaveHandler instance = LocalSettingsSaveHandlerScene.Instantiate<LocalSettingsSaveHandler>();
            // Added immediately, like SaveGame; the writing is left to the handler.
            Instance.GetNode("/root").AddChild(instance);
        }
    }
}
