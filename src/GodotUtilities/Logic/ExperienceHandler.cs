/*
 * Tracks a level and an experience pool. Setup must run first to fix the curve. GainExperience
 * then adds xp and, while the pool reaches the current threshold, levels up, carries the remainder
 * over and emits LevelUp once for each level gained.
 */
using Godot;
using System;

namespace GodotUtilities.Logic;
public partial class ExperienceHandler : Node
{
	[Signal]
	public delegate void LevelUpEventHandler(int Level);
	private int Level;
	private double Experience;
	private double XpScale;
	private double XpNeededForNextLevel;
	private double XpExponentialIncrease;
	private double TotalExperience;

	public void Setup(double initialExperience, double xpScale, double xpExponentialIncrease)
	{
		Level = 1;
		XpScale = xpScale;
		XpExponentialIncrease = xpExponentialIncrease;
		Experience = initialExperience;
		TotalExperience = initialExperience;
		XpNeededForNextLevel = CalculateXpForNextLevel();
		GD.Print(XpNeededForNextLevel);
		// Applies initialExperience at once, which may already pass one or more thresholds.
		GainExperience(0);
	}

	public void GainExperience(double xp)
	{
		Experience += xp;
		TotalExperience += xp;
		while (Experience >= XpNeededForNextLevel)
		{
			
			IncreaseLevel();
		}
	}

	public double GetExperience()
	{
		return Experience;
	}
	public double GetTotalExperience()
	{
		return TotalExperience;
	}

	public int GetLevel()
	{
		return Level;
	}

	public double GetXPNeededForNextLevel()
	{
		return XpNeededForNextLevel;
	}
	

	private void IncreaseLevel()
	{
		Level++;
		Experience -= XpNeededForNextLevel;
		XpNeededForNextLevel = CalculateXpForNextLevel();
		EmitSignal(SignalName.LevelUp, Level);
	}

	

	private double CalculateXpForNextLevel()
	{
		return this.GetXpRequiredForLevel(this.Level);
	}

	public double GetXpRequiredForLevel(int level)
	{
		// With XpScale 100 and an increase of 1.5, level 1 needs 100 and level 3 needs 225.
		return XpScale * Math.Pow(XpExponentialIncrease, level-1);
	}
}
