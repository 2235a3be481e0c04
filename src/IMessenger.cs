/// <summary>
/// What the game calls on a messenger through Messaging: events with no argument or one.
/// </summary>
public interface IMessenger<TEvent>
{
    void Fire(TEvent eventType);
    void Fire<TParameter>(TEvent eventType, TParameter arg);
    void Register(TEvent eventType, System.Action action);
    void Register<TParameter>(TEvent eventType, System.Action<TParameter> action);
    void UnRegister(TEvent eventType, System.Action action);
    void UnRegister<TParameter>(TEvent eventType, System.Action<TParameter> action);
}
