/*
 * Counts down one save entry's growth time on a Godot Timer. Each frame it writes the remaining
 * whole seconds back into the save and emits the time elapsed against the pack's growth time.
 * SetupTimer must run before the node processes, because _Process reads SaveData and MaximumTime.
 * When the timer runs out, or SubtractTime reaches zero, it emits TimeComplete, zeroes the saved
 * time and frees itself.
 */
namespace Game.scenes.@global;

using Godot;

public partial class FrogTimer : Timer {
	public FrogSaveData SaveData;
	public int MaximumTime;

	[Signal]
	public delegate void TimeCompleteEventHandler(FrogSaveData saveData);

	[Signal]
	public delegate void ElapsedTimeEventHandler(int time);

	public override void _Ready() {
		Timeout += TimeoutComplete;
	}

	private void TimeoutComplete() {
		EmitSignal(SignalName.TimeComplete, SaveData);
		// Processing stops here so that _Process no longer writes the timer's remaining time over
		// the zero set below.
		SetProcess(false);
		SaveData.TimeLeftUntilGrown = 0;
		QueueFree();
	}

	public void SetupTimer(FrogSaveData saveData, int seconds) {
		SaveData = saveData;
		MaximumTime = GlobalDataManager.ShopFrogPackDataRaw[saveData.PackPurchasedFrom].GetGrowthTime(saveData);
		StartTimer(seconds);
	}

	private void StartTimer(int seconds) {
		Start(seconds);
	}

	public void SubtractTime(int seconds) {
		// A subtraction that reaches or passes zero completes at once. For example, 5.2 seconds
		// left minus 6 finishes the timer.
		if ((this.TimeLeft - seconds) <= 0) {
			Stop();
			TimeoutComplete();
			return;
		}

		double remainingTime = this.TimeLeft - seconds;
		// The timer restarts from the truncated remainder. For example, 10.7 minus 3 gives 7.7,
		// which restarts as 7 seconds, so the fraction is lost.
		StartTimer((int)remainingTime);
	}

	public override void _Process(double delta) {
		SaveData.TimeLeftUntilGrown = (int)this.TimeLeft;
		EmitSignal(SignalName.ElapsedTime, MaximumTime - this.TimeLeft);
	}

	internal void Delete() {
		SetProcess(false);
		Stop();
		QueueFree();
	}
}
