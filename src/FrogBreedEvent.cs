/*
 * Event payload carrying the frog save record tied to a breeding occurrence.
 */
using Game.scenes.entities;
using Game.scripts;

public class FrogBreedEvent : IGameEvent{
    public FrogSaveData FrogSaveData;
}
