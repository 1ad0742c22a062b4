/// <summary>
/// The bases of the five event providers, each with the members its provider overrides.
/// </summary>
internal abstract class ComEventSourceBase
{
    /// <summary>
    /// There are two listener kinds, each with its own Subscribe and Unsubscribe overload, so a
    /// call binds by the delegate type of its argument.
    /// </summary>
    public abstract void Subscribe(NotifierHandler handler);
    public abstract void Unsubscribe(NotifierHandler handler);
    public abstract void Subscribe(NotifierEventHandler handler);
    public abstract void Unsubscribe(NotifierEventHandler handler);
    public abstract void ReleaseConnections();
    /// <summary>
    /// Dispose is a plain abstract method here, and none of these bases implements IDisposable.
    /// </summary>
    public abstract void Dispose();
}

internal abstract class ComEventSinkBase
{
    public abstract void Subscribe(RelayEventHandler handler);
    public abstract void Unsubscribe(RelayEventHandler handler);
    public abstract void ReleaseConnections();
    public abstract void Dispose();
}

internal abstract class ConnectionSinkBase
{
    /// <summary>
    /// This base declares only teardown members, with no Advise or Subscribe.
    /// </summary>
    public abstract void ReleaseConnections();
    public abstract void Dispose();
}

internal abstract class ConnectionSinkBaseB
{
    /// <summary>
    /// Only the ItemAddedSinkB overloads are declared in this base, while ConnectionSinkBase2
    /// declares overloads for both ItemAddedSink and ItemRemovedSink.
    /// </summary>
    public abstract void Advise(ItemAddedSinkB event_sink);
    public abstract void Unadvise(ItemAddedSinkB event_sink);
    public abstract void UnadviseAll();
    public abstract void Dispose();
}

internal abstract class ConnectionSinkBase2
{
    public abstract void Advise(ItemAddedSink event_sink);
    public abstract void Unadvise(ItemAddedSink event_sink);
    public abstract void Advise(ItemRemovedSink event_sink);
    public abstract void Unadvise(ItemRemovedSink event_sink);
    public abstract void UnadviseAll();
    public abstract void Dispose();
}
