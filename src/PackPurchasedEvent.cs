/*
 * Event payload carrying the frog pack that was purchased.
 */
using Game.scripts;

public class PackPurchasedEvent:IGameEvent{
    public FrogPack FrogPack;
}
