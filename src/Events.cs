using System;
using System.Collections.Generic;

public delegate void EventDelegate<T>(T e) where T : GameEvent;

/// <summary>
/// The event hub: listeners are keyed by event type, and Raise calls those of the event's runtime
/// type in the order they were added. A handler added twice is called once.
/// </summary>
public class Events
{
    private static Events _instance;

    public static Events instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new Events();
            }
            return _instance;
        }
    }

    private class Listener
    {
        public Delegate original;
        public Action<GameEvent> invoke;
    }

    private Dictionary<Type, List<Listener>> _listeners = new Dictionary<Type, List<Listener>>();

    public void AddListener<T>(EventDelegate<T> del) where T : GameEvent
    {
        List<Listener> list;
        if (!_listeners.TryGetValue(typeof(T), out list))
        {
            list = new List<Listener>();
            _listeners[typeof(T)] = list;
        }
        if (list.FindIndex(l => l.original.Equals(del)) >= 0)
        {
            return;
        }
        Listener listener = new Listener();
        listener.original = del;
        listener.invoke = e => del((T)e);
        list.Add(listener);
    }

    public void RemoveListener<T>(EventDelegate<T> del) where T : GameEvent
    {
        List<Listener> list;
        if (!_listeners.TryGetValue(typeof(T), out list))
        {
            return;
        }
        int index = list.FindIndex(l => l.original.Equals(del));
        if (index >= 0)
        {
            list.RemoveAt(index);
        }
    }

    public void Raise(GameEvent e)
    {
        List<Listener> list;
        if (!_listeners.TryGetValue(e.GetType(), out list))
        {
            return;
        }
        // A copy, so handlers may add or remove listeners while the event is being raised.
        foreach (Listener listener in list.ToArray())
        {
            listener.invoke(e);
        }
    }
}
