/*
 * Event payload holding only the new numeric value of a changed stat.
 */
using Game.scripts;

public class StatChangedEvent: IGameEvent{
    public double NewValue;
}
