/*
 * Objective with no tracking of its own: it completes only when Trigger is called.
 */
using Godot;

namespace Game.data
{
	public partial class UnlockObjectiveData : ObjectiveData
	{
		public override void CheckIfAchievedOnStartup()
		{
		}

		public override void StartTracking()
		{
		}

		public void Trigger()
		{
			EmitSignal(ObjectiveData.SignalName.Completed, this);
		}
	}
}
