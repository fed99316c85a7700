/*
 * Keeps achievement completion in the save data and mirrors it to Steam. On entering the tree in a
 * non-demo Steam build, it registers a stats callback and requests stats. If Steam is not
 * connected yet, it waits for the Steam manager's Connected event first. When stats arrive for
 * this game, each achievement already true in the save is set in Steam if Steam lacks it. New
 * completions go through CompleteAchievementById, and ListenForAchievements starts listeners once
 * for the achievements not yet done.
 */
namespace Game.scenes.@global;

using System.Collections.Generic;
using global::Game.data;
using Godot;
using ZaldaRix;
using ZallaRo;
using Steamworks;

public partial class GlobalAchievementManager : Node {

	/// <summary>
	/// The callback is held in a field so that its Steamworks.NET registration stays referenced for
	/// as long as this node exists.
	/// </summary>
	protected Callback<UserStatsReceived_t> UserStatsReceived;

	public override void _Notification(int what) {
		if (what == NotificationEnterTree) {
			if (!GlobalFeatureManager.IsDemo() && GlobalFeatureManager.IsSteam()) {
				if (GlobalSteamManager.IsConnectedToSteam) {
					InitializeSteamStatsReceived();
					RequestSteamStats();
				}
				else {
					GlobalSteamManager.Instance.Connected += ConnectedToSteam;
				}
			}
		}
	}

	private void ConnectedToSteam() {
		// Unsubscribing first means a later Connected event cannot register the callback or
		// request stats a second time.
		GlobalSteamManager.Instance.Connected -= ConnectedToSteam;
		InitializeSteamStatsReceived();
		RequestSteamStats();
	}

	private void InitializeSteamStatsReceived() {
		this.UserStatsReceived = Callback<UserStatsReceived_t>.Create(OnSteamUserStatsReceived);
	}

	private void RequestSteamStats() {
		SteamUserStats.RequestCurrentStats();
	}

	private void OnSteamUserStatsReceived(UserStatsReceived_t userStats) {
		if (!GlobalSteamManager.IsConnectedToSteam) {
			return;
		}

		// Stats results for another game ID, or results that failed, are ignored.
		if (((ulong)GlobalSteamManager.GameID == userStats.m_nGameID) && userStats.m_eResult == EResult.k_EResultOK) {
			foreach (KeyValuePair<string, bool> pair in GlobalCurrentRunManager.SaveData.Achievements) {
				GD.Print($"achievement {pair.Key} has a value of {pair.Value}");
				if (pair.Value) {
					CompleteAchievementInSteamIfNotComplete(pair.Key);
				}
			}
		}
	}

	internal static void CompleteAchievementById(string achievementDataId) {
		// An achievement that is already complete returns early, so the feed text appears only
		// once for each achievement.
		if (GlobalCurrentRunManager.SaveData.Achievements[achievementDataId]) {
			return;
		}

		GlobalCurrentRunManager.SaveData.Achievements[achievementDataId] = true;
		GlobalPopupManager.DisplayFeedText($"Achievement completed - {GlobalDataManager.AchievementDataRaw[achievementDataId].Name}!");
		CompleteAchievementInSteamIfNotComplete(achievementDataId);
	}

	private static void CompleteAchievementInSteamIfNotComplete(string achievementDataId) {
		// Steam is written only when GetAchievement succeeds and reports the achievement as
		// incomplete. StoreStats then commits the change.
		if (!GlobalFeatureManager.IsDemo() && GlobalFeatureManager.IsSteam() && GlobalSteamManager.IsConnectedToSteam && SteamUserStats.GetAchievement(achievementDataId, out bool complete) && !complete) {
			SteamUserStats.SetAchievement(achievementDataId);
			SteamUserStats.StoreStats();
		}
	}

	/// <summary>
	/// Static guard, so listeners are registered at most once however many times
	/// ListenForAchievements is called.
	/// </summary>
	private static bool ListeningForAchievements = false;

	internal static void ListenForAchievements() {
		if (ListeningForAchievements) {
			return;
		}

		foreach (KeyValuePair<string, AchievementData> pair in GlobalDataManager.AchievementDataRaw) {
			// In a demo, achievements marked LockForDemo get no listener. Achievements already
			// completed in the save are skipped as well.
			bool isDemoAndAchievementIsLockedForDemo = GlobalFeatureManager.IsDemo() && pair.Value.LockForDemo;
			bool achievementIsAlreadyCompleted = GlobalCurrentRunManager.SaveData.Achievements[pair.Key];

			if (!isDemoAndAchievementIsLockedForDemo && !achievementIsAlreadyCompleted) {
				pair.Value.Listen();
			}
		}

		ListeningForAchievements = true;
	}
}
