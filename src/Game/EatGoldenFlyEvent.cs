/*
 * An empty event type that carries no data and implements IGameEvent.
 */
namespace Game
{
	public class EatGoldenFlyEvent : IGameEvent
	{
	}
}
