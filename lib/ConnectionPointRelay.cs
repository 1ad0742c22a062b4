/*
 * Lets handlers of four delegate kinds listen on one outgoing interface of a COM connection point
 * container, and keeps them all in a single entry list. The connection point is found on the first
 * Subscribe of any kind. Each Subscribe opens its own Advise connection and stores the cookie with
 * the handler. Each Unsubscribe searches only its own delegate field, and the connection point is
 * released once the list empties, whichever kind was removed last. Every operation locks on the
 * instance.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

internal sealed class ConnectionPointRelay : ComEventSinkBase, IDisposable
{
    private UCOMIConnectionPointContainer connectionPointContainer;
    private UCOMIConnectionPoint connectionPoint;
    private ArrayList entries;

    /// <summary>
    /// Resolves the connection point from the container for the interface named by the byte-array
    /// GUID and starts an empty list shared by all four handler kinds.
    /// </summary>
    private void Initialize()
    {
        Guid interfaceId = new Guid(new byte[] { 49, 188, 133, 167, 95, 71, 210, 17, 158, 8, 0, 8, 199, 160, 142, 186 });
        connectionPointContainer.FindConnectionPoint(ref interfaceId, out connectionPoint);
        entries = new ArrayList();
    }

    public void Subscribe(RelayHandler handler)
    {
        lock (this)
        {
            if (connectionPoint == null)
            {
                Initialize();
            }
            RelayEntry entry = new RelayEntry();
            // The new entry is the sink passed to Advise; its cookie is filled in by the out
            // parameter and is the only key Unadvise accepts later.
            connectionPoint.Advise(entry, out entry.Cookie);
            entry.RelayDelegate = handler;
            entries.Add(entry);
        }
    }

    public void Unsubscribe(RelayHandler handler)
    {
        lock (this)
        {
            // The entry count is taken before any removal: if 2 entries exist and the match is at
            // index 0, count is 2, the list keeps one entry and the connection point stays. Only
            // the first matching entry is removed; the break also prevents reading an index beyond
            // the shortened list.
            int count = entries.Count;
            for (int i = 0; i < count; i++)
            {
                RelayEntry entry = (RelayEntry)entries[i];
                // The null check skips entries that hold no delegate of this kind, such as those
                // added through another Subscribe overload that shares the list.
                if (entry.RelayDelegate != null && entry.RelayDelegate.Equals(handler))
                {
                    entries.RemoveAt(i);
                    connectionPoint.Unadvise(entry.Cookie);
                    // Only when the removed entry was the last of any kind are the COM reference
                    // released and both fields nulled, so a later Subscribe starts over through
                    // Initialize.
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

    /// <summary>
    /// Matches the RelayHandler overload but fills the RelayEventDelegate field, so only the
    /// RelayEventHandler Unsubscribe can find this entry.
    /// </summary>
    public override void Subscribe(RelayEventHandler handler)
    {
        lock (this)
        {
            if (connectionPoint == null)
            {
                Initialize();
            }
            RelayEntry entry = new RelayEntry();
            connectionPoint.Advise(entry, out entry.Cookie);
            entry.RelayEventDelegate = handler;
            entries.Add(entry);
        }
    }

    public override void Unsubscribe(RelayEventHandler handler)
    {
        lock (this)
        {
            int count = entries.Count;
            for (int i = 0; i < count; i++)
            {
                RelayEntry entry = (RelayEntry)entries[i];
                if (entry.RelayEventDelegate != null && entry.RelayEventDelegate.Equals(handler))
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

    /// <summary>
    /// Entries added here carry only NotifyDelegate; they still count toward the shared total that
    /// decides when the connection point is released.
    /// </summary>
    public void Subscribe(NotifyHandler handler)
    {
        lock (this)
        {
            if (connectionPoint == null)
            {
                Initialize();
            }
            RelayEntry entry = new RelayEntry();
            connectionPoint.Advise(entry, out entry.Cookie);
            entry.NotifyDelegate = handler;
            entries.Add(entry);
        }
    }

    public void Unsubscribe(NotifyHandler handler)
    {
        lock (this)
        {
            int count = entries.Count;
            for (int i = 0; i < count; i++)
            {
                RelayEntry entry = (RelayEntry)entries[i];
                if (entry.NotifyDelegate != null && entry.NotifyDelegate.Equals(handler))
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

    /// <summary>
    /// Fills NotifyEventDelegate; removal goes through the NotifyEventHandler overload of
    /// Unsubscribe.
    /// </summary>
    public void Subscribe(NotifyEventHandler handler)
    {
        lock (this)
        {
            if (connectionPoint == null)
            {
                Initialize();
            }
            RelayEntry entry = new RelayEntry();
            connectionPoint.Advise(entry, out entry.Cookie);
            entry.NotifyEventDelegate = handler;
            entries.Add(entry);
        }
    }

    public void Unsubscribe(NotifyEventHandler handler)
    {
        lock (this)
        {
            int count = entries.Count;
            for (int i = 0; i < count; i++)
            {
                RelayEntry entry = (RelayEntry)entries[i];
                if (entry.NotifyEventDelegate != null && entry.NotifyEventDelegate.Equals(handler))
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

    public ConnectionPointRelay(object container)
    {
        connectionPointContainer = (UCOMIConnectionPointContainer)container;
    }

    public override void ReleaseConnections()
    {
        lock (this)
        {
            try
            {
                // A null connection point means nothing is subscribed, so there is nothing to
                // undo. Otherwise every entry of every kind is unadvised by its cookie before the
                // reference is released.
                if (connectionPoint != null)
                {
                    int count = entries.Count;
                    for (int i = 0; i < count; i++)
                    {
                        RelayEntry entry = (RelayEntry)entries[i];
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

    /// <summary>
    /// Releases all connections, then tells the runtime not to run a finalizer for this object.
    /// </summary>
    public override void Dispose()
    {
        ReleaseConnections();
        GC.SuppressFinalize(this);
    }
}
