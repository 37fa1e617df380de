// Stand-in for the Prism event aggregator (Prism.Core / Prism.Events), which is not served here.
// It holds only what the program calls: one event instance per type, Publish, Subscribe, Unsubscribe.
namespace Prism.Events;

public interface IEventAggregator
{
    TEvent GetEvent<TEvent>() where TEvent : EventBase, new();
}

public class EventAggregator : IEventAggregator
{
    private readonly Dictionary<Type, EventBase> _events = new();

    public TEvent GetEvent<TEvent>() where TEvent : EventBase, new()
    {
        lock (_events)
        {
            if (!_events.TryGetValue(typeof(TEvent), out var found))
            {
                found = new TEvent();
                _events[typeof(TEvent)] = found;
            }
            return (TEvent)found;
        }
    }
}

public abstract class EventBase
{
}

public class PubSubEvent<TPayload> : EventBase
{
    private readonly List<Action<TPayload>> _subscribers = new();

    public void Subscribe(Action<TPayload> action)
    {
        lock (_subscribers)
        {
            _subscribers.Add(action);
        }
    }

    public void Unsubscribe(Action<TPayload> action)
    {
        lock (_subscribers)
        {
            _subscribers.Remove(action);
        }
    }

    public void Publish(TPayload payload)
    {
        Action<TPayload>[] current;
        lock (_subscribers)
        {
            current = _subscribers.ToArray();
        }
        foreach (var action in current)
        {
            action(payload);
        }
    }
}
