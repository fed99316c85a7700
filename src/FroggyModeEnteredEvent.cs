/*
 * Event payload referencing the frog entity tied to this mode change.
 */
using Game.scenes.entities;
using Game.scripts;

public class FroggyModeEnteredEvent : IGameEvent{
    public FrogEntity FrogEntity;
}
