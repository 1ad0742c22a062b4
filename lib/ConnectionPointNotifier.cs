/*
 * Connects caller-supplied handlers to one outgoing interface of a COM connection point container,
 * with one Advise connection per handler. The connection point is looked up lazily by the first
 * Subscribe. It is released when the last entry is unsubscribed, so the next Subscribe looks it up
 * again. Each entry keeps its Advise cookie beside its handler, and Unsubscribe finds the entry by
 * delegate equality to get that cookie for Unadvise. Subscribe, Unsubscribe and ReleaseConnections
 * all lock on the instance, so they run one at a time.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

internal sealed class ConnectionPointNotifier : ComEventSourceBase, IDisposable
{
    private UCOMIConnectionPointContainer connectionPointContainer;
    private UCOMIConnectionPoint connectionPoint;
    private ArrayList entries;

    /// <summary>
    /// Sets up the connection point for the interface given by the byte-array GUID and a fresh
    /// entry list; the two fields are created together here and cleared together when the last
    /// entry goes.
    /// </summary>
    private void Initialize()
    {
        Guid interfaceId = new Guid(new byte[] { 17, 222, 10, 137, 240, 117, 211, 17, 162, 173, 0, 80, 4, 32, 224, 36 });
        connectionPointContainer.FindConnectionPoint(ref interfaceId, out connectionPoint);
        entries = new ArrayList();
    }

    public override void Subscribe(NotifierHandler handler)
    {
        lock (this)
        {
            if (connectionPoint == null)
            {
                Initialize();
            }
            NotifierEntry entry = new NotifierEntry();
            // The entry object itself is handed to Advise as the sink, and the returned cookie is
            // kept in it because Unadvise needs exactly that value later.
            connectionPoint.Advise(entry, out entry.Cookie);
            entry.NotifierDelegate = handler;
            entries.Add(entry);
        }
    }

    public override void Unsubscribe(NotifierHandler handler)
    {
        lock (this)
        {
            // count is read before RemoveAt, so count <= 1 below means the list has just become
            // empty; with 3 entries and a match at index 1, count stays 3 and the connection point
            // is kept. The break stops the loop from indexing past the shortened list, and it also
            // means a handler subscribed twice needs two Unsubscribe calls.
            int count = entries.Count;
            for (int i = 0; i < count; i++)
            {
                NotifierEntry entry = (NotifierEntry)entries[i];
                if (entry.NotifierDelegate != null && entry.NotifierDelegate.Equals(handler))
                {
                    entries.RemoveAt(i);
                    connectionPoint.Unadvise(entry.Cookie);
                    if (count <= 1)
                    {
                        // Releasing the reference and nulling both fields after the last removal
                        // makes the next Subscribe call Initialize again.
                        Marshal.ReleaseComObject(connectionPoint);
                        connectionPoint = null;
                        entries = null;
                    }
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Same flow as the other Subscribe overload, except that the handler is stored in the
    /// event-handler field of the entry.
    /// </summary>
    public override void Subscribe(NotifierEventHandler handler)
    {
        lock (this)
        {
            if (connectionPoint == null)
            {
                Initialize();
            }
            NotifierEntry entry = new NotifierEntry();
            connectionPoint.Advise(entry, out entry.Cookie);
            entry.NotifierEventDelegate = handler;
            entries.Add(entry);
        }
    }

    public override void Unsubscribe(NotifierEventHandler handler)
    {
        lock (this)
        {
            int count = entries.Count;
            for (int i = 0; i < count; i++)
            {
                NotifierEntry entry = (NotifierEntry)entries[i];
                if (entry.NotifierEventDelegate != null && entry.NotifierEventDelegate.Equals(handler))
                {
                    entries.RemoveAt(i);
                    connectionPoint.Unadvise(entry.Cookie);
                    if (count <= 1)
                    {
                        Marshal.ReleaseComObject(connectionPoint);
                        connectionPoint = null;
                        entries = null;
                    }
                    break;
                }
            }
        }
    }

    public ConnectionPointNotifier(object container)
    {
        connectionPointContainer = (UCOMIConnectionPointContainer)container;
    }

    public override void ReleaseConnections()
    {
        lock (this)
        {
            // An exception from any Unadvise or from the release is caught and dropped, and the
            // steps after it in the try do not run.
            try
            {
                if (connectionPoint != null)
                {
                    int count = entries.Count;
                    for (int i = 0; i < count; i++)
                    {
                        NotifierEntry entry = (NotifierEntry)entries[i];
                        connectionPoint.Unadvise(entry.Cookie);
                    }
                    Marshal.ReleaseComObject(connectionPoint);
                }
            }
            catch (Exception)
            {
            }
        }
    }

    public override void Dispose()
    {
        // Connections are undone first; the runtime is then told not to run a finalizer for this
        // object.
        ReleaseConnections();
        GC.SuppressFinalize(this);
    }
}
