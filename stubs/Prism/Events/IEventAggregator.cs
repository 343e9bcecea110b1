// Stand-in for Prism (Prism.Events.IEventAggregator), written for the POS program.
namespace Prism.Events
{
    /// <summary>
    /// Hands out one shared instance of each event type, so publishers and subscribers meet
    /// without knowing each other.
    /// </summary>
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }
}
