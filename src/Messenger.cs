/*
 * Routes TEvent events to registered delegates in four ways: immediate broadcasts, immediate
 * messages for a receiver id, extended events whose last arguments are kept so late registrants
 * are invoked at once, and delayed messages queued by absolute time and fired by a MessengerTimer.
 * Every store is an array of two indexed by parameter count, with slot 0 for Action listeners and
 * slot 1 for Action<TParameter>. Public overloads only pick that slot and an id, then call private
 * workers that combine, remove or DynamicInvoke delegates. CreateTimer must run before any delayed
 * message is sent, because scheduling reads and resets the timer component.
 */
using System.Collections.Generic;
using UnityEngine;

public class Messenger<TEvent>
    : IMessenger<TEvent> where TEvent : System.IComparable
{
    /// <summary>
    /// Broadcast listeners per parameter count, mapping each event to one combined delegate.
    /// </summary>
    private Dictionary<TEvent, System.Delegate>[] _normalEventListeners = new Dictionary<TEvent, System.Delegate>[2];
    /// <summary>
    /// Receiver-addressed listeners per parameter count, mapping receiver id to event to combined
    /// delegate.
    /// </summary>
    private Dictionary<int, Dictionary<TEvent, System.Delegate>>[] _idEventListeners = new Dictionary<int, Dictionary<TEvent, System.Delegate>>[2];
    /// <summary>
    /// Pending delayed messages per parameter count, keyed by absolute fire time on the timer's
    /// time line; each key holds the batch that fires together.
    /// </summary>
    private SortedDictionary<float, List<DelayedInfo>>[] _delayedEventPublished = new SortedDictionary<float, List<DelayedInfo>>[2];

    /// <summary>
    /// Delayed-message listeners per parameter count; messages sent without an id use the bucket
    /// under id 0, so an explicit id of 0 shares that bucket.
    /// </summary>
    private Dictionary<int, Dictionary<TEvent, System.Delegate>>[] _delayedEventListeners;
    /// <summary>
    /// Shared by both delayed queues and by the check against the timer's current target, so all of
    /// them treat times within 0.1 as equal.
    /// </summary>
    private readonly TimedMessageComparer _comparer;
    private GameObject _timerObject;
    private MessengerTimer _timerComponent;

    /// <summary>
    /// Extended-event listeners per parameter count, mapping id to event to delegate; the overloads
    /// without an id use id 0.
    /// </summary>
    private Dictionary<int, Dictionary<TEvent, System.Delegate>>[] _extendedEventListeners;
    /// <summary>
    /// Arguments of the last activation per id and event, kept until a deactivation and replayed to
    /// anyone who registers meanwhile.
    /// </summary>
    private Dictionary<int, Dictionary<TEvent, object[]>>[] _extendedEventPublished;

    public Messenger()
    {
        _comparer = new TimedMessageComparer();
        _delayedEventListeners = new Dictionary<int, Dictionary<TEvent, System.Delegate>>[2];

        for (int i = 0; i < _delayedEventListeners.Length; i++)
            _delayedEventListeners[i] = new Dictionary<int, Dictionary<TEvent, System.Delegate>>();

        _delayedEventPublished = new SortedDictionary<float, List<DelayedInfo>>[2];

        for (int i = 0; i < _delayedEventPublished.Length; i++)
            _delayedEventPublished[i] = new SortedDictionary<float, List<DelayedInfo>>(_comparer);

        _extendedEventListeners = new Dictionary<int, Dictionary<TEvent, System.Delegate>>[2];
        for (int i = 0; i < _extendedEventListeners.Length; i++)
            _extendedEventListeners[i] = new Dictionary<int, Dictionary<TEvent, System.Delegate>>();

        _extendedEventPublished = new Dictionary<int, Dictionary<TEvent, object[]>>[2];
        for (int i = 0; i < _extendedEventPublished.Length; i++)
            _extendedEventPublished[i] = new Dictionary<int, Dictionary<TEvent, object[]>>();
        _normalEventListeners = new Dictionary<TEvent, System.Delegate>[2];

        for (int i = 0; i < _normalEventListeners.Length; i++)
            _normalEventListeners[i] = new Dictionary<TEvent, System.Delegate>();

        _idEventListeners = new Dictionary<int, Dictionary<TEvent, System.Delegate>>[2];
        for (int i = 0; i < _idEventListeners.Length; i++) 
            _idEventListeners[i] = new Dictionary<int, Dictionary<TEvent, System.Delegate>>();
        
    }

    public void CreateTimer()
    {
        // Later calls reuse the existing timer instead of creating a second one.
        if (_timerObject == null)
        {
            // The object is named after TEvent, so a Messenger<EventGame> gets a timer named
            // TimerFor_EventGame.
            _timerObject = new GameObject("TimerFor_" + GetType().GetGenericArguments()[0].Name);
            _timerComponent = _timerObject.AddComponent<MessengerTimer>();

            // This subscription is what turns the timer's deadline into dispatch of queued
            // messages.
            _timerComponent.TimeReached += OnTimeReached;
            // Keeps the timer, and so the queued messages, alive across scene loads.
            Object.DontDestroyOnLoad(_timerObject);
        }
    }

    public void DestroyTimer()
    {
        Object.Destroy(_timerObject);
    }

    /// <summary>
    /// ActivateEvent stores the arguments, replacing earlier ones for the same id and event, then
    /// invokes the current listeners; any other type only forgets the stored arguments and calls no
    /// one. parameterCount indexes the two-slot arrays, so only 0 and 1 are valid.
    /// </summary>
    private void FireExtendedEvent(ExtendedEventType extendedEventType, uint parameterCount, TEvent eventType, object[] args, int id = 0)
    {    
        Dictionary<int, Dictionary<TEvent, object[]>> published = _extendedEventPublished[parameterCount];
        
        if (extendedEventType == ExtendedEventType.ActivateEvent)
        {
            if (!published.ContainsKey(id))
                published.Add(id, new Dictionary<TEvent, object[]> { { eventType, args } });

            else if (published[id].ContainsKey(eventType))
                published[id][eventType] = args;

            else
                published[id].Add(eventType, args);

            Dictionary<int, Dictionary<TEvent, System.Delegate>> listeners = _extendedEventListeners[parameterCount];

            if (listeners.ContainsKey(id))
            {
                if (listeners[id].ContainsKey(eventType))
                {
                    System.Delegate d = listeners[id][eventType];

                    // The entry can hold null after Delegate.Remove took out its last listener,
                    // because removal keeps the key.
                    if (d != null)
                        d.DynamicInvoke(args);
                }
            }            
        }
        else
        {
            if (published.ContainsKey(id))
            {
                if (published[id].ContainsKey(eventType))
                {
                    published[id].Remove(eventType);
                }
            }
        }
    }

    /// <summary>
    /// Adds the action, then, if the event is currently active for this id, invokes only the new
    /// action at once with the stored arguments; listeners already present are not called again.
    /// </summary>
    private void RegisterForExtendedEvent(uint parameterCount, TEvent eventType, System.Delegate action, int id = 0)
    {
        Dictionary<int, Dictionary<TEvent, System.Delegate>> listeners = _extendedEventListeners[parameterCount];

        if (listeners.ContainsKey(id))
        {
            if (listeners[id].ContainsKey(eventType))
            {
                listeners[id][eventType] = System.Delegate.Combine(listeners[id][eventType], action);
            }
            else
                listeners[id].Add(eventType, action);
        }
        else
            listeners.Add(id, new Dictionary<TEvent, System.Delegate> { { eventType, action } });

        Dictionary<int, Dictionary<TEvent, object[]>> published = _extendedEventPublished[parameterCount];
        
        if (published.ContainsKey(id) && published[id].ContainsKey(eventType))
        {
            action.DynamicInvoke(published[id][eventType]);
        }
    }

    /// <summary>
    /// Stored arguments stay in place, so re-registering while the event is active replays them.
    /// </summary>
    private void UnRegisterFromExtendedEvent(uint parameterCount, TEvent eventType, System.Delegate action, int id = 0)
    {
        Dictionary<int, Dictionary<TEvent, System.Delegate>> listeners = _extendedEventListeners[parameterCount];

        if (listeners.ContainsKey(id))
        {
            if (listeners[id].ContainsKey(eventType))
                listeners[id][eventType] = System.Delegate.Remove(listeners[id][eventType], action);
        }
    }

    public void FireExtendedEvent(ExtendedEventType extendedEventType, TEvent eventType)
    {
        // Zero-parameter events store null arguments, which DynamicInvoke passes to a
        // parameterless Action.
        FireExtendedEvent(extendedEventType, 0, eventType, null, 0);
    }

    public void FireExtendedEvent<TParameter>(ExtendedEventType extendedEventType, TEvent eventType,
                                                    TParameter parameter)
    {
        FireExtendedEvent(extendedEventType, 1, eventType, new object[] { parameter }, 0);
    }

    public void FireExtendedEventForId(int id, ExtendedEventType extendedEventType, TEvent eventType)
    {
        FireExtendedEvent(extendedEventType, 0, eventType, null, id);
    }

    public void FireExtendedEventForId<TParameter>(int id, ExtendedEventType extendedEventType, TEvent eventType,
                                                   TParameter parameter)
    {
        FireExtendedEvent(extendedEventType, 1, eventType, new object[] { parameter }, id);
    }

    public void RegisterForExtendedEvent(TEvent eventType, System.Action action)
    {
        RegisterForExtendedEvent(0, eventType, action);
    }

    public void RegisterForExtendedEvent<TParameter>(TEvent eventType, System.Action<TParameter> action)
    {
        RegisterForExtendedEvent(1, eventType, action);
    }

    public void RegisterForExtendedEventForId(int id, TEvent eventType, System.Action action)
    {
        RegisterForExtendedEvent(0, eventType, action, id);
    }

    public void RegisterForExtendedEventForId<TParameter>(int id, TEvent eventType, System.Action<TParameter> action)
    {
        RegisterForExtendedEvent(1, eventType, action, id);
    }

    public void UnRegisterFromExtendedEvent(TEvent eventType, System.Action action)
    {
        UnRegisterFromExtendedEvent(0, eventType, action, 0);
    }

    public void UnRegisterFromExtendedEvent<TParameter>(TEvent eventType, System.Action<TParameter> action)
    {
        UnRegisterFromExtendedEvent(1, eventType, action, 0);
    }

    public void UnRegisterFromExtendedEventForId(int id, TEvent eventType, System.Action action)
    {
        UnRegisterFromExtendedEvent(0, eventType, action, id);
    }

    public void UnRegisterFromExtendedEventForId<TParameter>(int id, TEvent eventType, System.Action<TParameter> action)
    {
        UnRegisterFromExtendedEvent(1, eventType, action, id);
    }

    public void RegisterForDelayedMessage(TEvent eventType, System.Action action)
    {
        RegisterForDelayedMessage(0, eventType, action);
    }

    public void RegisterForDelayedMessage<TParameter>(TEvent eventType, System.Action<TParameter> action)
    {
        RegisterForDelayedMessage(1, eventType, action);
    }

    public void RegisterForDelayedMessageForId(int id, TEvent eventType, System.Action action)
    {
        RegisterForDelayedMessage(0, eventType, action, true, id);
    }

    public void RegisterForDelayedMessageForId<TParameter>(int id, TEvent eventType, System.Action<TParameter> action)
    {
        RegisterForDelayedMessage(1, eventType, action, true, id);
    }

    /// <summary>
    /// Without isForId the id argument is ignored and the listener goes into the bucket under id 0.
    /// </summary>
    private void RegisterForDelayedMessage(uint parameterCount, TEvent eventType, System.Delegate action, bool isForId = false, int id = -1)
    {
        Dictionary<int, Dictionary<TEvent, System.Delegate>> delayedListeners = _delayedEventListeners[parameterCount];

        if(!isForId)
        {
            if (delayedListeners.ContainsKey(0))
            {
                // A null inner dictionary is replaced by a fresh one holding only this listener.
                if (delayedListeners[0] != null)
                {
                    if (delayedListeners[0].ContainsKey(eventType))
                        delayedListeners[0][eventType] = System.Delegate.Combine(delayedListeners[0][eventType], action);
                    else
                        delayedListeners[0].Add(eventType, action);
                }
                else
                {
                    delayedListeners[0] = new Dictionary<TEvent, System.Delegate> { { eventType, action } };
                }
            }
            else
                delayedListeners.Add(0, new Dictionary<TEvent, System.Delegate> { { eventType, action } });
        }
        else
        {
            if (delayedListeners.ContainsKey(id))
            {
                if (delayedListeners[id].ContainsKey(eventType))
                    delayedListeners[id][eventType] = System.Delegate.Combine(delayedListeners[id][eventType], action);
                else
                    delayedListeners[id].Add(eventType, action);
            }
            else
                delayedListeners.Add(id, new Dictionary<TEvent, System.Delegate> { { eventType, action } });
        }
    }

    /// <summary>
    /// The timer reports the parameter count of the queue it was aimed at; that queue's earliest
    /// batch fires, then the timer is aimed at whatever is now earliest.
    /// </summary>
    private void OnTimeReached(float timePassed, int parameterCount)
    {
        FireDelayedEvent(parameterCount);

        SetNextMessageTime();
    }

    /// <summary>
    /// Compares the first key of both queues and aims the timer at the smaller one; on a tie the
    /// strict comparison keeps slot 0. Example: first keys 4.2 in slot 0 and 3.5 in slot 1 give
    /// ResetTimer(3.5, 1). With both queues empty the target is infinity, which MessengerTimer
    /// treats as nothing to wait for.
    /// </summary>
    private void SetNextMessageTime()
    {
        float nextMessageTime = float.PositiveInfinity;
        int parameterCount = 0;
        
        for (int i = 0; i < _delayedEventPublished.Length; i++)
        {
            if (_delayedEventPublished[i].Count > 0 &&
                System.Linq.Enumerable.First(_delayedEventPublished[i].Keys) < nextMessageTime)
            {
                nextMessageTime = System.Linq.Enumerable.First(_delayedEventPublished[i].Keys);
                parameterCount = i;
            }
        }

        _timerComponent.ResetTimer(nextMessageTime, parameterCount);
    }

    /// <summary>
    /// The queue for parameterCount must hold at least one key, because Enumerable.First throws on
    /// an empty sequence.
    /// </summary>
    private void FireDelayedEvent(int parameterCount)
    {
        SortedDictionary<float, List<DelayedInfo>> publish = _delayedEventPublished[parameterCount];
        float earliestKey = System.Linq.Enumerable.First(publish.Keys);
        List<DelayedInfo> batch = publish[earliestKey];

        // The batch is removed before its handlers run, so a message a handler schedules goes
        // under a new key instead of into the list being enumerated.
        publish.Remove(earliestKey);

        foreach (DelayedInfo delayedMessage in batch)
        {
            // A message whose bucket or event has no listener is dropped without any call.
            if (!delayedMessage.IsForId)
            {
                if (_delayedEventListeners[parameterCount].ContainsKey(0) && _delayedEventListeners[parameterCount][0].ContainsKey(delayedMessage.Event))
                {
                    System.Delegate d = _delayedEventListeners[parameterCount][0][delayedMessage.Event];

                    if (d != null)
                        d.DynamicInvoke(delayedMessage.Args);
                }
            }
            else
            {
                if (_delayedEventListeners[parameterCount].ContainsKey(delayedMessage.Id) && _delayedEventListeners[parameterCount][delayedMessage.Id].ContainsKey(delayedMessage.Event))
                {
                    System.Delegate d = _delayedEventListeners[parameterCount][delayedMessage.Id][delayedMessage.Event];

                    if (d != null)
                        d.DynamicInvoke(delayedMessage.Args);
                }
                    
            }
        }

        // With both queues empty, BaseTime goes back to 0, so the next delays are measured from a
        // fresh origin. While either queue holds keys, they keep the time line they were set on.
        if (System.Linq.Enumerable.All(_delayedEventPublished, queue => queue.Count == 0))
            _timerComponent.BaseTime = 0;
    }

    /// <summary>
    /// Non-id messages carry isForId false and Id -1, which is what the duplicate search below
    /// matches them on.
    /// </summary>
    private void FireTimedMessage(float delay, int parameterCount, TEvent eventType, object[] args, bool isForId = false, int id = -1)
    {
        SortedDictionary<float, List<DelayedInfo>> publish = _delayedEventPublished[parameterCount];

        // Converts the relative delay to the timer's absolute time line; with BaseTime 10 and
        // PassedTime 2.5, a delay of 3 gives 15.5.
        float messageTime = delay + _timerComponent.BaseTime + _timerComponent.PassedTime;

        // Lookup goes through the comparer, so 15.55 finds an existing key 15.5 and joins that
        // batch.
        if (!publish.ContainsKey(messageTime))
        {
            publish.Add(messageTime, new List<DelayedInfo>
                {
                    isForId ? new DelayedInfo(eventType, args, true, id) : new DelayedInfo(eventType, args)
                });

            // Only a new key can move the deadline earlier. An idle timer's infinite target
            // compares as greater, for example Compare(15.5, infinity) is -1, so the first queued
            // message always starts the timer. A later key is left for SetNextMessageTime to pick
            // up after the earlier batch fires.
            if (_comparer.Compare(messageTime, _timerComponent.NextMessageTime) < 0)
                _timerComponent.ResetTimer(messageTime, parameterCount);
        }
        else
        {
            // A message with the same event and the same addressing in this batch gets its
            // arguments overwritten instead of being queued twice.
            int index = publish[messageTime].FindIndex(di => di.IsForId == isForId && di.Id == id && di.Event.CompareTo(eventType) == 0);

            if (index != -1)
            {
                publish[messageTime][index].Args = args;
            }
            else
                publish[messageTime].Add(isForId ? new DelayedInfo(eventType, args, true, id) : new DelayedInfo(eventType, args));
        }
    }

    public void FireDelayedMessage(float delay, TEvent eventType)
    {
        FireTimedMessage(delay, 0, eventType, null);
    }

    public void FireDelayedMessage<TParemeter>(float delay, TEvent eventType, TParemeter paramater)
    {
        FireTimedMessage(delay, 1, eventType, new object[]{ paramater });
    }

    public void FireDelayedMessageForId(int id, float delay, TEvent eventType)
    {
        FireTimedMessage(delay, 0, eventType, null, true, id);
    }

    public void FireDelayedMessageForId<TParemeter>(int id, float delay, TEvent eventType, TParemeter paramater)
    {
        FireTimedMessage(delay, 1, eventType, new object[]{ paramater }, true, id);
    }

    /// <summary>
    /// Pending messages are not removed; when they fire they reach whichever listeners remain.
    /// </summary>
    private void UnRegisterFromDelayedMessage(uint parameterCount, TEvent eventType, System.Delegate action, bool isForId = false, int id = -1)
    {
        Dictionary<int, Dictionary<TEvent, System.Delegate>> delayedListeners = _delayedEventListeners[parameterCount];

        if (!isForId)
        {
            if (delayedListeners.ContainsKey(0) && delayedListeners[0].ContainsKey(eventType))
                delayedListeners[0][eventType] = System.Delegate.Remove(delayedListeners[0][eventType], action);
        }
        else
        {
            if (delayedListeners.ContainsKey(id))
            {
                if (delayedListeners[id].ContainsKey(eventType))
                    delayedListeners[id][eventType] = System.Delegate.Remove(delayedListeners[id][eventType], action);
            }
        }
    }

    public void UnRegisterFromDelayedMessage(TEvent eventType, System.Action action)
    {
        UnRegisterFromDelayedMessage(0, eventType, action);
    }

    public void UnRegisterFromDelayedMessage<TParameter>(TEvent eventType, System.Action<TParameter> action)
    {
        UnRegisterFromDelayedMessage(1, eventType, action);
    }

    public void UnRegisterFromDelayedMessageForId(int id, TEvent eventType, System.Action action)
    {
        UnRegisterFromDelayedMessage(0, eventType, action, true, id);
    }

    public void UnRegisterFromDelayedMessageForId<TParameter>(int id, TEvent eventType, System.Action<TParameter> action)
    {
        UnRegisterFromDelayedMessage(1, eventType, action, true, id);
    }

    /// <summary>
    /// Invocation is synchronous, and with no listeners nothing happens and nothing is stored.
    /// </summary>
    private void Fire(uint parameterCount, TEvent eventType, object[] args)
    {
        Dictionary<TEvent, System.Delegate> listeners = _normalEventListeners[parameterCount];

        if (listeners.ContainsKey(eventType))
        {
            System.Delegate d = listeners[eventType];

            if (d != null)
                d.DynamicInvoke(args);
        }
    }

    /// <summary>
    /// Only delegates registered for this exact receiver id run; broadcast listeners of the same
    /// event are not called.
    /// </summary>
    private void FireForId(uint parameterCount, int receiverId, TEvent eventType, object[] args)
    {
        Dictionary<int, Dictionary<TEvent, System.Delegate>> listeners = _idEventListeners[parameterCount];
        if (listeners.ContainsKey(receiverId) && listeners[receiverId].ContainsKey(eventType))
        {
            System.Delegate d = listeners[receiverId][eventType];

            if (d != null)
                d.DynamicInvoke(args);
        }
    }

    public void Fire<TParameter>(TEvent eventType, TParameter arg)
    {
        object[] args = new object[] { arg };

        Fire(1, eventType, args);
    }

    public void Fire(TEvent eventType)
    {
        Fire(0, eventType, null);
    }

    public void FireForId(int receiverId, TEvent eventType)
    {
        FireForId(0, receiverId, eventType, null);
    }

    public void FireForId<TParameter>(int receiverId, TEvent eventType, TParameter arg)
    {
        object[] args = new object[] { arg };

        FireForId(1, receiverId, eventType, args);
    }

    /// <summary>
    /// Delegate.Combine appends, so registering the same delegate twice makes it run twice per
    /// fire. Combine requires matching delegate types, so every one-parameter listener of an event
    /// must use the same TParameter.
    /// </summary>
    private void Register(uint parameterCount, TEvent eventType, System.Delegate action)
    {
        var listeners = _normalEventListeners[parameterCount];

        if (!listeners.ContainsKey(eventType))
        {
            listeners.Add(eventType, action);
        }
        else
        {
            listeners[eventType] = System.Delegate.Combine(listeners[eventType], action);
        }
    }

    private void RegisterForId(uint parameterCount, int receiverId, TEvent eventType, System.Delegate action)
    {
        var listeners = _idEventListeners[parameterCount];

        if (!listeners.ContainsKey(receiverId))
        {
            listeners.Add(receiverId, new Dictionary<TEvent, System.Delegate>(1) { { eventType, action } });
        }
        else
        {
            Dictionary<TEvent, System.Delegate> receiverListeners = listeners[receiverId];

            if (!receiverListeners.ContainsKey(eventType))
            {
                receiverListeners.Add(eventType, action);
            }
            else
            {
                receiverListeners[eventType] = System.Delegate.Combine(receiverListeners[eventType], action);
            }
        }
    }

    public void Register<TParameter>(TEvent eventType, System.Action<TParameter> action)
    {
        Register(1, eventType, action);
    }

    public void Register(TEvent eventType, System.Action action)
    {
        Register(0, eventType, action);
    }

    public void RegisterForId<TParameter>(int receiverId, TEvent eventType, System.Action<TParameter> action)
    {
        RegisterForId(1, receiverId, eventType, action);
    }

    public void RegisterForId(int receiverId, TEvent eventType, System.Action action)
    {
        RegisterForId(0, receiverId, eventType, action);
    }

    /// <summary>
    /// Delegate.Remove takes out the last occurrence of the action and leaves the value unchanged
    /// if it is absent; removing the last listener leaves null under the key.
    /// </summary>
    private void UnRegister(uint parameterCount, TEvent eventType, System.Delegate action)
    {
        var collection = _normalEventListeners[parameterCount];

        if (collection.ContainsKey(eventType))
        {
            collection[eventType] = System.Delegate.Remove(collection[eventType], action);
        }
    }

    private void UnRegisterForId(uint parameterCount, int receiverId, TEvent eventType, System.Delegate action)
    {
        var idCollection = _idEventListeners[parameterCount];

        if (idCollection.ContainsKey(receiverId))
        {
            Dictionary<TEvent, System.Delegate> receiverListeners = idCollection[receiverId];

            if (receiverListeners.ContainsKey(eventType))
            {
                receiverListeners[eventType] = System.Delegate.Remove(receiverListeners[eventType], action);
            }
        }
    }

    public void UnRegister(TEvent eventType, System.Action action)
    {
        UnRegister(0, eventType, action);
    }

    public void UnRegister<TParameter>(TEvent eventType, System.Action<TParameter> action)
    {
        UnRegister(1, eventType, action);
    }

    public void UnRegisterForId(int receiverId, TEvent eventType, System.Action action)
    {
        UnRegisterForId(0, receiverId, eventType, action);
    }

    public void UnRegisterForId<TParameter>(int receiverId, TEvent eventType, System.Action<TParameter> action)
    {
        UnRegisterForId(1, receiverId, eventType, action);
    }

    /// <summary>
    /// Removes one occurrence of the action from every event in one slot; the keys are copied first
    /// so the loop doesn't enumerate a dictionary whose entries it reassigns.
    /// </summary>
    private void UnRegisterAll(uint parameterCount, System.Delegate action)
    {
        Dictionary<TEvent, System.Delegate> collection = _normalEventListeners[parameterCount];
        
        foreach (TEvent key in System.Linq.Enumerable.ToArray(collection.Keys))
        {
            UnRegister(parameterCount, key, action);
        }
    }

    /// <summary>
    /// Touches only this receiver's events; broadcast, extended and delayed listeners keep the
    /// action.
    /// </summary>
    private void UnRegisterAllForId(uint parameterCount, int receiverId, System.Delegate action)
    {
        var idCollection = _idEventListeners[parameterCount];

        if (idCollection.ContainsKey(receiverId))
        {
            Dictionary<TEvent, System.Delegate> receiverListeners = idCollection[receiverId];

            foreach (TEvent key in System.Linq.Enumerable.ToArray(receiverListeners.Keys))
            {
                UnRegisterForId(parameterCount, receiverId, key, action);
            }
        }
    }

    public void UnRegisterAll(System.Action action)
    {
        UnRegisterAll(0, action);
    }

    public void UnRegisterAll<TParameter>(System.Action<TParameter> action)
    {
        UnRegisterAll(1, action);
    }

    public void UnRegisterAllForId(int receiverId, System.Action action)
    {
        UnRegisterAllForId(0, receiverId, action);
    }

    public void UnRegisterAllForId<TParameter>(int receiverId, System.Action<TParameter> action)
    {
        UnRegisterAllForId(1, receiverId, action);
    }

    /// <summary>
    /// One queued message; Args stays writable so scheduling the same message into the same batch
    /// can update it.
    /// </summary>
    private class DelayedInfo
    {
        public TEvent Event;
        public object[] Args;
        public int Id;
        public bool IsForId;

        public DelayedInfo(TEvent eventType, object[] args, bool isForId = false, int id = -1)
        {
            this.Event = eventType;
            this.Args = args;
            this.IsForId = isForId;
            this.Id = id;
        }
    }

    internal class TimedMessageComparer : IComparer<float>
    {
        /// <summary>
        /// Times closer than this count as the same moment.
        /// </summary>
        private const float TimeResolution = 0.1f;

        /// <summary>
        /// Examples: Compare(2.0, 2.05) is 0, Compare(2.0, 2.2) is -1 and Compare(2.2, 2.0) is 1.
        /// </summary>
        public int Compare(float x, float y)
        {
            if (System.Math.Abs(x - y) < TimeResolution)
                return 0;
            else if (x > y)
                return 1;
            else
                return -1;
        }
    }
}
