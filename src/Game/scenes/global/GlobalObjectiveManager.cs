/*
 * Runs the objective lifecycle. CheckObjectives starts each objective that is not an unlock
 * objective, not already completed in save data, not already active, and whose required objective
 * (if one is named) is complete. Starting one adds it to the active set, subscribes to its
 * completion, and can show a tutorial card. Completion records the id in save data, emits
 * ObjectiveComplete, drops it from the active set and rescans, so follow-up objectives start in a
 * chain.
 */
using Game.data;
using Game.scenes.global.ui.objective;
using Godot;

namespace Game.scenes.global;

public partial class GlobalObjectiveManager : Node {
	private static PackedScene ObjectiveCard = ResourceLoader.Load<PackedScene>("res://scenes/global/ui/objective/ObjectiveCard.tscn");
	public static GlobalObjectiveManager Instance;

	/// <summary>
	/// Static, keyed by objective Id, and holds objectives that have started but not finished.
	/// </summary>
	public static Godot.Collections.Dictionary<string, ObjectiveData> CurrentActiveObjectives = new();
	/// <summary>
	/// Instance is set here because the static ObjectiveCompleted needs a node to emit its signal
	/// from.
	/// </summary>
	public override void _Notification(int what) {
		if(what == NotificationSceneInstantiated) {
			Instance = this;
		}
	}

	public static void CheckObjectives() {

		foreach (var o in GlobalDataManager.ObjectiveDataRaw.Values) {
			if(o is UnlockObjectiveData) continue;
			if(GlobalCurrentRunManager.SaveData.Objectives.ContainsKey(o.Id)) continue;				
			if(CurrentActiveObjectives.ContainsKey(o.Id)) continue;
            // Example: if B requires A, B is skipped until A's id is saved as complete.
            if (!string.IsNullOrEmpty(o.RequiredObjective) && !GlobalCurrentRunManager.SaveData.Objectives.ContainsKey(o.RequiredObjective)) continue;

			GD.Print("starting objective "+o.Name);
			StartObjective(o);
        }
    }

	public static bool IsObjectiveActive(string objectiveID) {
		return CurrentActiveObjectives.ContainsKey(objectiveID);
	}
	public static bool IsObjectiveComplete(string objectiveID) {
		return GlobalCurrentRunManager.SaveData.Objectives.ContainsKey(objectiveID);
	}

	static void StartObjective(ObjectiveData objective) {
		CurrentActiveObjectives.Add(objective.Id, objective);
		// The handler is attached before CheckIfAchievedOnStartup, so an objective already met
		// when it starts still runs ObjectiveCompleted.
		objective.Completed += ObjectiveCompleted;
		objective.StartTracking();
		if(objective.IsTutorial)
		{
            ObjectiveCard Card = ObjectiveCard.Instantiate<ObjectiveCard>();
			Card.ObjectiveData = objective;
            GlobalCurrentRunManager.UI.ObjectiveContainer.AddChild(Card);
        }
		
		objective.CheckIfAchievedOnStartup();
    }

	[Signal]
	public delegate void ObjectiveCompleteEventHandler(string objectiveID);

	private static void ObjectiveCompleted(ObjectiveData objective) {
		if(!string.IsNullOrEmpty(objective.ObjectivePopupText))
		{
            // Demo-only popups appear only when IsDemo returns true; all other popups always
            // appear.
            if (!objective.IsDemoOnly || (objective.IsDemoOnly && ZallaRo.GlobalFeatureManager.IsDemo()))
				GlobalCurrentRunManager.UI.AddObjectivePopup(objective);
        }
		GlobalCurrentRunManager.SaveData.Objectives.Add(objective.Id, true);
		Instance.EmitSignal(SignalName.ObjectiveComplete, objective.Id);
		// Removal comes before the rescan, and the saved id keeps this objective from starting
		// again.
		CurrentActiveObjectives.Remove(objective.Id);
		CheckObjectives();
    }

    /// <summary>
    /// Shows popups for fixed objective ids without starting or tracking those objectives.
    /// </summary>
    public static void DisplayUpgradeUnlocked() {
        GlobalCurrentRunManager.UI.AddObjectivePopup(GlobalDataManager.ObjectiveDataRaw["UPGRADE_UNLOCKED"]);
    }

    public static void DisplayTankUnlocked() {
        GlobalCurrentRunManager.UI.AddObjectivePopup(GlobalDataManager.ObjectiveDataRaw["TANK_UNLOCKED"]);
    }
	
    public static void DisplayPackUnlocked() {
        GlobalCurrentRunManager.UI.AddObjectivePopup(GlobalDataManager.ObjectiveDataRaw["PACK_UNLOCKED"]);
    }

    internal static void DisplayPrestigeUnlocked() {
        GlobalCurrentRunManager.UI.AddObjectivePopup(GlobalDataManager.ObjectiveDataRaw["PRESTIGE_UNLOCKED"]);
    }
    
	internal static void DisplayBreedingUnlocked() {
        GlobalCurrentRunManager.UI.AddObjectivePopup(GlobalDataManager.ObjectiveDataRaw["BREEDING_UNLOCKED"]);
    }

	internal static void DisplayBreedingComplete(BreedingSaveData breedingSaveData) {
        GlobalCurrentRunManager.UI.AddObjectivePopup(GlobalDataManager.ObjectiveDataRaw["BREEDING_COMPLETE"]);
        
    }
}
