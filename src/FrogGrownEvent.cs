/*
 * Event payload carrying the save record of a frog that has grown.
 */
using Game.scenes.entities;
using Game.scripts;

public class FrogGrownEvent : IGameEvent{
    public FrogSaveData FrogSaveData;
}
