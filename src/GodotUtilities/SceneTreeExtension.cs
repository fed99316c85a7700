/*
 * Typed lookups over SceneTree groups, where the parameterless overloads use the type's class name
 * as the group name, plus an awaitable for the next process frame.
 */
using Godot;
using System.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GodotUtilities;
public static class SceneTreeExtension {
	public static T GetFirstNodeInGroup<T>(this SceneTree sceneTree, string group) where T : Node
	{
		var nodes = sceneTree.GetNodesInGroup(group);
		// Returns null when the first node is not a T, even if later ones are.
		if (nodes.Count > 0) return nodes[0] as T;
		return null;
	}

	public static T GetFirstNodeInGroup<T>(this SceneTree sceneTree) where T : Node
	{
		string group = typeof(T).Name;
		return sceneTree.GetFirstNodeInGroup<T>(group);
	}

	public static IEnumerable<T> GetNodesInGroup<T>(this SceneTree sceneTree, string group) where T : Node
	{
		// Cast throws during enumeration if any member is not a T.
		return sceneTree.GetNodesInGroup(group).Cast<T>();
	}
	
	public static IEnumerable<T> GetNodesInGroup<T>(this SceneTree sceneTree) where T : Node
	{
		string group = typeof(T).Name;
		return sceneTree.GetNodesInGroup<T>(group);
	}

	public static async Task NextIdle(this SceneTree sceneTree)
	{
		await sceneTree.ToSignal(sceneTree, SceneTree.SignalName.ProcessFrame);
	}
}
