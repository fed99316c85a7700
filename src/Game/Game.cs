/*
 * Starts the game and switches tanks. On ready it logs the build mode, then runs settings load,
 * save load and world load as a chain of one-shot event handlers, where each handler unsubscribes
 * itself before it starts the next step. Loading a tank clears the current World children,
 * refreshes the popups and instantiates the tank's world scene, and that scene's completion ends
 * the scene transition. A full reset wipes run state but keeps objectives, achievements and, when
 * asked, an increased prestige count.
 */
using System.Collections.Generic;
using Game;
using Game.scenes.global;
using Game.scenes.main.entities;
using Godot;
using GodotUtilities;
using ZallaRo;
using Timer = Godot.Timer;

namespace Game;

public partial class Game : Node2D
{
	[Node] public Node2D Audio;
	
	
	public override void _Ready()
	{
		// Runs first so that Node-attributed fields such as Audio are assigned before anything
		// uses them.
		this.WireNodes();

		// The combined demo-and-Steam case is tested first, because either single check below
		// would also match it.
		if (GlobalFeatureManager.IsDemo() && GlobalFeatureManager.IsSteam())
		{
			GD.Print("[GAME MODE] Playing Steam Demo");
		}
		else if (GlobalFeatureManager.IsDemo())
		{
			GD.Print("[GAME MODE] Playing Demo");
		}
		else if (GlobalFeatureManager.IsSteam())
		{
			GD.Print("[GAME MODE] Playing Steam Release");
		}
		else
		{
			GD.Print("[GAME MODE] Playing Release");
		}
		
		LoadSettingsSaveData();
	}


	private void LoadSettingsSaveData()
	{
		// The handler is subscribed before the call, so it is already attached even if the event
		// is raised during LoadSettings.
		GlobalSaveManager.Instance.LoadSettingsComplete += LoadSaveData;
		GlobalSaveManager.LoadSettings();
	}
	
	/// <summary>
	/// Set once by WorldLoadCompleted, so the achievement listener and the objective check run
	/// after the first world only, not on every tank switch.
	/// </summary>
	private bool FirstWorldLoaded = false;
	
	private void LoadSaveData()
	{
		// Unsubscribing makes this a one-shot step, so a later settings load does not restart the
		// game-load chain.
		GlobalSaveManager.Instance.LoadSettingsComplete -= LoadSaveData;
		GlobalSettingsManager.ApplySettingsData();
		GlobalSaveManager.Instance.LoadComplete += InitialLoadGameComplete;
		GlobalSaveManager.LoadGame();
	}
	
	private void InitialLoadGameComplete()
	{
		GlobalSaveManager.Instance.LoadComplete -= InitialLoadGameComplete;


		// A null save means nothing was loaded, so starting data is created before the patch-up
		// steps below use SaveData.
		if (GlobalCurrentRunManager.SaveData == null)
		{
			GlobalSaveManager.GetStartingData();
		}
		
		// These add and remove steps bring the loaded save in line with current game data before
		// packs and quality weights are calculated.
		GlobalSaveManager.AddFrogsToDiscover();
		GlobalSaveManager.AddAchievements();
		GlobalSaveManager.RemoveOldAchievements();
		GlobalSaveManager.CleanUpMissingDataFromFrogs();
		
		GlobalSaveManager.AddTanksUnlocked();
		GlobalSaveManager.AddStats();
		GlobalSaveManager.AddUpgrades();

		GlobalDataManager.CalculatePacks();
		GlobalDataManager.CalculateQuality();

		// Income starts at zero each time the game starts rather than being restored from the
		// save.
		GlobalCurrentRunManager.SaveData.Stats["CURRENT_INCOME"] = 0;

		GlobalCurrentRunManager.CatchupData();
		GlobalCurrentRunManager.InitializeFrogs();
		GlobalCurrentRunManager.InitializeBreeding();
		
		InitWorld(GlobalCurrentRunManager.SaveData.LastTankViewed);
		
		// If either catch-up value is above zero, the away summary is shown; otherwise the options
		// popup opens.
		if(GlobalCurrentRunManager.FrogsGrownWhileAway > 0 || GlobalCurrentRunManager.MoneyWhileAway > 0)
			GlobalPopupManager.DisplayCatchup(GlobalCurrentRunManager.MoneyWhileAway, GlobalCurrentRunManager.FrogsGrownWhileAway);
		else
			GlobalPopupManager.DisplayOptions(true);
		
		GlobalCurrentRunManager.UI.HideButtons();
	}

	public void InitWorld(string worldId)
	{
		// The world is loaded inside the transition callback, and WorldLoadCompleted ends that
		// transition later.
		GlobalSceneTransitionManager.TransitionToScene(() => { LoadWorld(worldId); });
	}
	

	public void LoadWorld(string worldId)
	{

		GD.Print("start loading world " + worldId);



		// Every World already in the tree is cleared before the new one is added.
		foreach (Node child in GetChildren())
		{
			if (child is World world)
			{
				world.Clear();
			}
		}

		GlobalFrogManager.FrogCards.Clear();
		
		GlobalCurrentRunManager.CurrentlyViewedWorld = worldId;
		GlobalCurrentRunManager.SaveData.LastTankViewed = worldId;

		GlobalFrogManager.CalculateCurrentTankTotalFrogs();
		GlobalPopupManager.LoadBreedingPopup();
		GlobalPopupManager.LoadCurrentFrogsPopup();
		GlobalPopupManager.LoadShopPopup();
		GlobalPopupManager.LoadCroakpediaPopup();
		
		// With no frogs and under 10 gold, for example 0 frogs and 7 gold, a TREE_FROG_1 is queued
		// as a pending frog for free.
		if (GlobalCurrentRunManager.SaveData.Frogs.Count == 0 && GlobalCurrentRunManager.SaveData.CurrentGold < 10)
		{
			GlobalFrogManager.AddPendingFrog(GlobalDataManager.FrogDataRaw["TREE_FROG_1"]);
			GlobalPopupManager.DisplayFeedText("Safety frog added!");
		}
		
		
		
		World newWorld = GlobalDataManager.TankDataRaw[worldId].WorldScene.Instantiate<World>();
		// Subscribing before AddChild keeps the handler attached even if the world signals
		// completion while it enters the tree.
		newWorld.WorldLoadComplete += WorldLoadCompleted;
		AddChild(newWorld);
		
	
	}

	private void WorldLoadCompleted()
	{
		if (FirstWorldLoaded == false)
		{
			GlobalAchievementManager.ListenForAchievements();
			GlobalObjectiveManager.CheckObjectives();
			FirstWorldLoaded = true;
		}
		
		
		GlobalSceneTransitionManager.EndTransition();
	}
	
	public void StartCompleteReset(bool prestige)
	{
		GlobalSceneTransitionManager.TransitionToScene(() =>
		{
			
			// The objective and achievement dictionaries are held across CompleteReset and
			// reassigned afterwards. Prestige is read before the reset and goes up by one only
			// when prestige is true, so 2 becomes 3.
			Dictionary<string, bool> objectives = GlobalCurrentRunManager.SaveData.Objectives;
			Dictionary<string, bool> achievements = GlobalCurrentRunManager.SaveData.Achievements;
			double currentPrestige = GlobalCurrentRunManager.SaveData.Stats["PRESTIGE"];
			
			CompleteReset();

			GlobalCurrentRunManager.SaveData.Objectives = objectives;
			GlobalCurrentRunManager.SaveData.Achievements = achievements;

			if (prestige)
			{
				GlobalCurrentRunManager.SaveData.Stats["PRESTIGE"] = currentPrestige + 1;
			}
			
			// LoadWorld is called directly rather than InitWorld, because this code already runs
			// inside a transition.
			LoadWorld(GlobalCurrentRunManager.SaveData.LastTankViewed);
		});
	}
	
	/// <summary>
	/// Clears live frogs, cards, pending frogs and timers before fresh starting data replaces the
	/// save; pack and quality weights are then recalculated from the new stats.
	/// </summary>
	private void CompleteReset()
	{
		GD.Print("starting reset..");
		foreach (Node child in GetChildren())
		{
			if (child is World world)
			{
				world.Clear();
			}
		}

		GlobalFrogManager.FrogCards.Clear();
		GlobalFrogManager.PendingFrogs.Clear();
		GlobalFrogManager.DeleteFrogTimers();
		
		
		GlobalSaveManager.GetStartingData();
		
		GlobalSaveManager.AddFrogsToDiscover();
		GlobalSaveManager.AddAchievements();
		GlobalSaveManager.RemoveOldAchievements();

		GlobalSaveManager.AddTanksUnlocked();
		GlobalSaveManager.AddStats();
		GlobalSaveManager.AddUpgrades();

		GlobalDataManager.CalculatePacks();
		GlobalDataManager.CalculateQuality();
	}
	
	
}
