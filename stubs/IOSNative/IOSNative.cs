// Stand-in for the iOS native-dialog plugin (CEvent, the event dispatcher and the rate-us pop-up).
using System;
using System.Collections.Generic;

public class CEvent
{
    public CEvent(object dispatcher, object data) { this.dispatcher = dispatcher; this.data = data; }

    public object dispatcher { get; private set; }
    public object data { get; private set; }
}

public class EventDispatcherBase
{
    readonly Dictionary<string, Action<CEvent>> listeners = new Dictionary<string, Action<CEvent>>();

    public void removeEventListener(string eventName, Action<CEvent> handler)
    {
        Action<CEvent> h;
        if (listeners.TryGetValue(eventName, out h)) listeners[eventName] = h - handler;
    }
}

public class IOSRateUsPopUp : EventDispatcherBase { }
