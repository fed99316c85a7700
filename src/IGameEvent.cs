/// <summary>
/// Marker for the payloads passed through GlobalEventManager; listeners test the concrete type.
/// </summary>
public interface IGameEvent
{
}
