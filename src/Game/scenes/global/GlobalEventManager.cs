/*
 * Static publish/subscribe registry: callbacks are registered per event name under a listener id,
 * Raise invokes all of an event's callbacks with the message, and Ignore removes one. Each
 * listener id holds at most one callback per event, and a repeat Listen with an existing id keeps
 * the original callback.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Game.scenes.@global;
public partial class GlobalEventManager : Node
{
    // event name, listenerId, callback <- (is called when this event is raised)
    private static Dictionary<string, Dictionary<string, Action<IGameEvent>>> Listeners { get; set; } = new Dictionary<string, Dictionary<string, Action<IGameEvent>>>();

    public static void Listen(string eventName, string listenerId, Action<IGameEvent> callback)
    {
        if (!Listeners.ContainsKey(eventName))
        {
            Listeners.Add(eventName, new Dictionary<string, Action<IGameEvent>>());
        }

        if (!Listeners[eventName].ContainsKey(listenerId))
        {
            Listeners[eventName].Add(listenerId, callback);
        }
    }

    public static void Raise(string eventName, IGameEvent eventMessage)
    {
        if (Listeners.ContainsKey(eventName))
        {
            // ToList snapshots the callbacks so a listener can call Listen or Ignore during
            // dispatch without breaking the enumeration.
            foreach (var listener in Listeners[eventName].Values.ToList())
            {
                listener.Invoke(eventMessage);
            }
        }
    }

    public static void Ignore(string eventName, string listenerId)
    {
        if (Listeners.ContainsKey(eventName) && Listeners[eventName].ContainsKey(listenerId))
        {
            Listeners[eventName].Remove(listenerId);
        }
    }
}
