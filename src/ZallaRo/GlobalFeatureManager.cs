/*
 * Answers feature-flag queries statically: a feature counts as present when the running build
 * reports it through OS.HasFeature, or, in the editor only, when the project setting named by
 * EmulateFeaturePropertyName contains its name, so editor runs can act as demo or Steam builds.
 */
using System;
using Godot;

namespace ZallaRo
{
	public partial class GlobalFeatureManager : Node
	{
		public static readonly string EmulateFeaturePropertyName = "application/config/emulate_feature_flag";

		private static GlobalFeatureManager instance;

		public override void _Notification(int what)
		{
			if (what == NotificationEnterTree)
			{
				instance = this;
			}
		}

		public static bool IsDemo() => HasFeature("demo");
		public static bool IsSteam() => HasFeature("steam");

		private static bool DoesEditorHaveFeatureEmulated(string feature)
		{
			if (OS.HasFeature("editor"))
			{
				var emulateFeatures = ProjectSettings.GetSetting(EmulateFeaturePropertyName).As<string>();
				// Contains is a substring test, so "demo" also matches any setting text that
				// merely includes it.
				if (emulateFeatures.Contains(feature))
				{
					return true;
				}
			}

			return false;
		}

		public static bool HasFeature(string feature) => OS.HasFeature(feature) || DoesEditorHaveFeatureEmulated(feature);
	}
}
