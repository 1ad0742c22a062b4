/// <summary>
/// The listener kinds of ConnectionPointNotifier, ConnectionPointRelay and ConnectionPointSink.
/// </summary>
internal delegate void NotifierHandler();
internal delegate void NotifierEventHandler();
internal delegate void RelayHandler();
internal delegate void RelayEventHandler();
internal delegate void NotifyHandler();
internal delegate void NotifyEventHandler();
internal delegate void ConnectionHandler();

/// <summary>
/// The sink advised for one NotifierHandler or NotifierEventHandler. The connection point calls
/// the method named after the event, which calls the delegate of that kind when it is set.
/// </summary>
internal sealed class NotifierEntry
{
    public int Cookie;
    public NotifierHandler NotifierDelegate;
    public NotifierEventHandler NotifierEventDelegate;

    public void Notifier()
    {
        if (NotifierDelegate != null)
        {
            NotifierDelegate();
        }
    }

    public void NotifierEvent()
    {
        if (NotifierEventDelegate != null)
        {
            NotifierEventDelegate();
        }
    }
}

/// <summary>
/// The sink advised for one listener of ConnectionPointRelay; only the delegate of its own kind is
/// set.
/// </summary>
internal sealed class RelayEntry
{
    public int Cookie;
    public RelayHandler RelayDelegate;
    public RelayEventHandler RelayEventDelegate;
    public NotifyHandler NotifyDelegate;
    public NotifyEventHandler NotifyEventDelegate;

    public void Relay()
    {
        if (RelayDelegate != null)
        {
            RelayDelegate();
        }
    }

    public void RelayEvent()
    {
        if (RelayEventDelegate != null)
        {
            RelayEventDelegate();
        }
    }

    public void Notify()
    {
        if (NotifyDelegate != null)
        {
            NotifyDelegate();
        }
    }

    public void NotifyEvent()
    {
        if (NotifyEventDelegate != null)
        {
            NotifyEventDelegate();
        }
    }
}

/// <summary>
/// The sink advised for one ConnectionHandler of ConnectionPointSink.
/// </summary>
internal sealed class SinkEntry
{
    public int Cookie;
    public ConnectionHandler ConnectionDelegate;

    public void Connection()
    {
        if (ConnectionDelegate != null)
        {
            ConnectionDelegate();
        }
    }
}
