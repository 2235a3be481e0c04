/*
 * Holds one shared messenger for each of three event types: game, stat change and analytic. The
 * static constructor only builds the messengers; their timers start when CreateTimers is called.
 * Reset stops the current timers, swaps in fresh messengers, starts their timers and then raises
 * MessagingReset. Listeners registered on the old messengers do not move to the new ones.
 */
using System;
using UnityEngine;

public static class Messaging
{
    /// <summary>
    /// Raised at the end of Reset, after the new messengers exist and their timers run, so handlers
    /// can subscribe to the new instances.
    /// </summary>
    public static event Action MessagingReset;

    static Messaging()
    {
        Game = new Messenger<EventGame>();
        Stats = new Messenger<EventStatChange>();
        Analytic = new Messenger<EventAnalytic>();
    }
   
    /// <summary>
    /// Only this class assigns these properties, so the casts to the concrete Messenger type in
    /// CreateTimers and Reset hold.
    /// </summary>
    public static IMessenger<EventGame> Game {get; private set;}
    public static IMessenger<EventStatChange> Stats {get; private set;}
    public static IMessenger<EventAnalytic> Analytic { get; private set; }

    public static void CreateTimers()
    {
        ((Messenger<EventGame>)Game).CreateTimer();
        ((Messenger<EventStatChange>)Stats).CreateTimer();
        ((Messenger<EventAnalytic>)Analytic).CreateTimer();
    }

    /// <summary>
    /// Timers are destroyed on the old instances before the properties are replaced, because
    /// nothing can reach the old instances afterwards.
    /// </summary>
    public static void Reset()
    {
        ((Messenger<EventGame>) Game).DestroyTimer();
        ((Messenger<EventStatChange>) Stats).DestroyTimer();
        ((Messenger<EventAnalytic>) Analytic).DestroyTimer();

        Game = new Messenger<EventGame>();
        Stats = new Messenger<EventStatChange>();
        Analytic = new Messenger<EventAnalytic>();
        CreateTimers();
        OnMessagingReset();
    }

    private static void OnMessagingReset()
    {
        if (MessagingReset != null)
        {
            MessagingReset();
        }
    }
}
