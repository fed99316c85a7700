/*
 * Marker event with no fields; its type alone carries the information.
 */
using Game.scenes.entities;
using Game.scripts;

public class FrogSellEvent : IGameEvent{
}
