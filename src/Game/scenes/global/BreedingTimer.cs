/*
 * Runs one breeding countdown: SetupTimer stores the save data and starts the timer, each frame
 * copies the remaining seconds into that data and reports elapsed time, and either timeout or
 * SubtractTime reaching zero emits TimeComplete, zeroes the remaining time and frees the node.
 */
using Godot;
using Godot.Collections;

namespace Game.scenes.global;

public partial class BreedingTimer : Timer
{
	[Signal]
	public delegate void TimeCompleteEventHandler(BreedingSaveData saveData);
	[Signal]
	public delegate void ElapsedTimeEventHandler(int time);

	public BreedingSaveData SaveData;
	public int MaximumTime;
	public override void _Ready()
	{
		Timeout += TimeoutComplete;
	}
	private void TimeoutComplete()
	{
		EmitSignal("TimeComplete", SaveData);
		SetProcess(false);
		SaveData.TimeLeftUntilCompleted = 0;
		QueueFree();
	}

	public void SetupTimer(BreedingSaveData saveData, int startingTime)
	{
		SaveData = saveData;
		MaximumTime = startingTime;
		StartTimer(MaximumTime);
	}

	private void StartTimer(int seconds)
	{
		Start(seconds);
	}
	public void SubtractTime(int seconds)
	{
		// Subtracting 4 from 10 seconds left restarts the timer at 6; subtracting 12 completes it
		// immediately.
		if (TimeLeft - seconds <= 0)
		{
			Stop();
			TimeoutComplete();
			return;
		}
		double timeLeft = TimeLeft - seconds;
		StartTimer((int) timeLeft);
	}
	public override void _Process(double delta)
	{
		SaveData.TimeLeftUntilCompleted = (int)TimeLeft;
		EmitSignal("ElapsedTime", MaximumTime - TimeLeft);
	}
	internal void Delete()
	{
		SetProcess(false);
		Stop();
		QueueFree();
	}
}
