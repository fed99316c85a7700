/*
 * Tutorial objective that shows the objective display when tracking starts, then completes the
 * first time the current world raises FlySpawned.
 */
using Game.scenes.main;
using Game.scenes.main.entities;
using Game.scenes.@global;
using Godot;

namespace Game.data
{
	public partial class TutorialSpawnAFlyObjectiveData : ObjectiveData
	{
		public override void CheckIfAchievedOnStartup()
		{
		}

		public override void StartTracking()
		{
			GlobalCurrentRunManager.UI.ObjectiveDisplay.Visible = true;
			GlobalCurrentRunManager.CurrentWorld.FlySpawned += FlySpawned;
		}

		private void FlySpawned()
		{
			// Unsubscribing before emitting stops later spawns from emitting Completed again.
			GlobalCurrentRunManager.CurrentWorld.FlySpawned -= FlySpawned;

			EmitSignal(ObjectiveData.SignalName.Completed, this);
		}
	}
}
