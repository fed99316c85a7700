/*
 * Marker event with no fields; subscribers learn only that it occurred.
 */
using Game.scenes.entities;
using Game.scripts;

public class PendingFrogOpenedEvent : IGameEvent{
}
