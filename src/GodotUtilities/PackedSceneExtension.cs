/*
 * Instantiates a PackedScene as a requested type, freeing the node and warning on a mismatch;
 * ExtractData passes the instance, or null, to a callback and then frees it.
 */
using Godot;
using System;

namespace GodotUtilities;

public static class PackedSceneExtension
{
	public static T InstanceOrFree<T>(this PackedScene scene) where T : class
	{
		var node = scene.Instantiate();
		if (node is T t) return t;

		node.QueueFree();
		GD.PushWarning($"Could not instance PackedScene {scene} as {typeof(T).Name}");
		return null;
	}

	public static void ExtractData<T>(this PackedScene scene, Action<T> action) where T : Node
	{
		T n = scene.InstanceOrFree<T>();
		action(n);
		n?.QueueFree();
	}
}
