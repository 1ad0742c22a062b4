/*
 * Manages one Advise connection per ConnectionHandler on a single outgoing interface of a COM
 * connection point container. The connection point and entry list are created on the first
 * Subscribe and dropped when the last handler unsubscribes. ReleaseConnections undoes every
 * remaining connection, and Dispose calls it.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

internal sealed class ConnectionPointSink : ConnectionSinkBase, IDisposable
{
    private UCOMIConnectionPointContainer connectionPointContainer;
    private UCOMIConnectionPoint connectionPoint;
    private ArrayList entries;

    private void Initialize()
    {
        Guid interfaceId = new Guid(new byte[] { 128, 226, 2, 124, 143, 103, 210, 17, 158, 11, 0, 16, 75, 209, 144, 213 });
        connectionPointContainer.FindConnectionPoint(ref interfaceId, out connectionPoint);
        entries = new ArrayList();
    }

    public void Subscribe(ConnectionHandler handler)
    {
        lock (this)
        {
            if (connectionPoint == null)
            {
                Initialize();
            }
            SinkEntry entry = new SinkEntry();
            // The entry serves as the Advise sink, and the cookie written into it is what
            // Unsubscribe and ReleaseConnections later pass to Unadvise.
            connectionPoint.Advise(entry, out entry.Cookie);
            entry.ConnectionDelegate = handler;
            entries.Add(entry);
        }
    }

    public void Unsubscribe(ConnectionHandler handler)
    {
        lock (this)
        {
            // count is taken before RemoveAt, so count <= 1 means the removed entry was the only
            // one; the break limits removal to the first equal delegate and keeps the index within
            // the shortened list.
            int count = entries.Count;
            for (int i = 0; i < count; i++)
            {
                SinkEntry entry = (SinkEntry)entries[i];
                if (entry.ConnectionDelegate != null && entry.ConnectionDelegate.Equals(handler))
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

    public ConnectionPointSink(object container)
    {
        // The cast fails with InvalidCastException if the object does not expose the connection
        // point container interface.
        connectionPointContainer = (UCOMIConnectionPointContainer)container;
    }

    public override void ReleaseConnections()
    {
        lock (this)
        {
            try
            {
                // Cookies are unadvised in list order and the reference is released last; any
                // exception ends the sequence silently.
                if (connectionPoint != null)
                {
                    int count = entries.Count;
                    for (int i = 0; i < count; i++)
                    {
                        SinkEntry entry = (SinkEntry)entries[i];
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
        ReleaseConnections();
        GC.SuppressFinalize(this);
    }
}
