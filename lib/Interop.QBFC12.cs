/*
 * Manages subscriptions of added, removed, updated and moved item event sinks on an unmanaged
 * connection point, found through the connection point container passed to the constructor. The
 * first Advise looks up the connection point and creates a list shared by all overloads. Each
 * Advise wraps the caller's sink in a new entry, registers that entry and stores the returned
 * cookie in it. Each Unadvise finds the entry by sink, revokes its cookie and drops it, and
 * releasing the last entry also releases the connection point. Advise, Unadvise and UnadviseAll
 * each hold a lock on the instance while they touch this shared state.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

/// <summary>
///Connects item event sinks to an unmanaged connection point.
///</summary>
internal sealed class ConnectionSinkHostB : ConnectionSinkBaseB, IDisposable
{
    /// <summary>
    /// Set once by the constructor and then only read, by Initialize.
    /// </summary>
    private UCOMIConnectionPointContainer m_cpcObject;
    /// <summary>
    /// Null before the first Advise and again after the last sink is unadvised; a null value is
    /// what makes Advise call Initialize.
    /// </summary>
    private UCOMIConnectionPoint m_cpObject;
    /// <summary>
    /// Entries of every sink kind share this list in the order they were advised; it is created and
    /// discarded together with m_cpObject.
    /// </summary>
    private ArrayList m_event_sinkVector;

    public ConnectionSinkHostB (object object_in)
    {
        // The cast throws InvalidCastException if the argument does not implement the container
        // interface.
        m_cpcObject = (UCOMIConnectionPointContainer)object_in;
    }

    private void Initialize ()
    {
        // Identifier of the event interface whose connection point is requested; if the unmanaged
        // object does not expose it, the lookup fails.
        Guid eventGuid = new Guid (0x6B74E162, 0xF399, 0x11D2, 0x9E, 0x5A, 0x00, 0x10, 0x4B, 0xD1, 0x90, 0xD5);
        m_cpcObject.FindConnectionPoint (ref eventGuid, out m_cpObject);
        // A new empty list each time, so a host that is initialized again does not see old
        // entries.
        m_event_sinkVector = new ArrayList ();
    }

    public override void Advise (ItemAddedSinkB event_sink)
    {
        // The lock keeps the check-then-Initialize step and the list update atomic against
        // concurrent Advise and Unadvise calls.
        lock (this) {
            if (m_cpObject == null) {
                Initialize ();
            }
            SinkCookieEntry event_sink_container = new SinkCookieEntry ();
            // The connection point receives the entry, not event_sink, and writes its cookie
            // straight into the entry; if this call throws, nothing is added to the list.
            m_cpObject.Advise (event_sink_container, out event_sink_container.m_cookie);
            event_sink_container.m_itemAddedSink = event_sink;
            m_event_sinkVector.Add (event_sink_container);
        }
    }

    public override void Unadvise (ItemAddedSinkB event_sink)
    {
        lock (this) {
            // count is read before removal, so count <= 1 below means this was the only entry.
            // Example: with two entries count is 2 and the connection point stays open; with one
            // it is released, and both fields are reset so the next Advise initializes again.
            int count = m_event_sinkVector.Count;
            for (int i = 0; i < count; i++) {
                SinkCookieEntry event_sink_container = (SinkCookieEntry)m_event_sinkVector[i];
                // Each entry holds one sink kind, so entries of other kinds have a null field here
                // and are skipped. Only the first match is removed, so a sink advised twice needs
                // two calls.
                if (event_sink_container.m_itemAddedSink != null && event_sink_container.m_itemAddedSink.Equals (event_sink)) {
                    // The entry leaves the list before the unmanaged Unadvise runs, so it is gone
                    // even if that call throws.
                    m_event_sinkVector.RemoveAt (i);
                    m_cpObject.Unadvise (event_sink_container.m_cookie);
                    if (count <= 1) {
                        Marshal.ReleaseComObject (m_cpObject);
                        m_cpObject = null;
                        m_event_sinkVector = null;
                    }
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Same steps as the added-sink overload, but the sink goes into the removed-sink field.
    /// </summary>
    public void Advise (ItemRemovedSinkB event_sink)
    {
        lock (this) {
            if (m_cpObject == null) {
                Initialize ();
            }
            SinkCookieEntry event_sink_container = new SinkCookieEntry ();
            m_cpObject.Advise (event_sink_container, out event_sink_container.m_cookie);
            event_sink_container.m_itemRemovedSink = event_sink;
            m_event_sinkVector.Add (event_sink_container);
        }
    }

    /// <summary>
    /// Matches only on the removed-sink field; the release rule is the same as for added sinks.
    /// </summary>
    public void Unadvise (ItemRemovedSinkB event_sink)
    {
        lock (this) {
            int count = m_event_sinkVector.Count;
            for (int i = 0; i < count; i++) {
                SinkCookieEntry event_sink_container = (SinkCookieEntry)m_event_sinkVector[i];
                if (event_sink_container.m_itemRemovedSink != null && event_sink_container.m_itemRemovedSink.Equals (event_sink)) {
                    m_event_sinkVector.RemoveAt (i);
                    m_cpObject.Unadvise (event_sink_container.m_cookie);
                    if (count <= 1) {
                        Marshal.ReleaseComObject (m_cpObject);
                        m_cpObject = null;
                        m_event_sinkVector = null;
                    }
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Shares the connection point and list with the other sink kinds.
    /// </summary>
    public void Advise (ItemUpdatedSinkB event_sink)
    {
        lock (this) {
            if (m_cpObject == null) {
                Initialize ();
            }
            SinkCookieEntry event_sink_container = new SinkCookieEntry ();
            m_cpObject.Advise (event_sink_container, out event_sink_container.m_cookie);
            event_sink_container.m_itemUpdatedSink = event_sink;
            m_event_sinkVector.Add (event_sink_container);
        }
    }

    public void Unadvise (ItemUpdatedSinkB event_sink)
    {
        lock (this) {
            int count = m_event_sinkVector.Count;
            for (int i = 0; i < count; i++) {
                SinkCookieEntry event_sink_container = (SinkCookieEntry)m_event_sinkVector[i];
                if (event_sink_container.m_itemUpdatedSink != null && event_sink_container.m_itemUpdatedSink.Equals (event_sink)) {
                    m_event_sinkVector.RemoveAt (i);
                    m_cpObject.Unadvise (event_sink_container.m_cookie);
                    if (count <= 1) {
                        Marshal.ReleaseComObject (m_cpObject);
                        m_cpObject = null;
                        m_event_sinkVector = null;
                    }
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Moved sinks follow the same lazy initialization and cookie bookkeeping.
    /// </summary>
    public void Advise (ItemMovedSinkB event_sink)
    {
        lock (this) {
            if (m_cpObject == null) {
                Initialize ();
            }
            SinkCookieEntry event_sink_container = new SinkCookieEntry ();
            m_cpObject.Advise (event_sink_container, out event_sink_container.m_cookie);
            event_sink_container.m_itemMovedSink = event_sink;
            m_event_sinkVector.Add (event_sink_container);
        }
    }

    public void Unadvise (ItemMovedSinkB event_sink)
    {
        lock (this) {
            int count = m_event_sinkVector.Count;
            for (int i = 0; i < count; i++) {
                SinkCookieEntry event_sink_container = (SinkCookieEntry)m_event_sinkVector[i];
                if (event_sink_container.m_itemMovedSink != null && event_sink_container.m_itemMovedSink.Equals (event_sink)) {
                    m_event_sinkVector.RemoveAt (i);
                    m_cpObject.Unadvise (event_sink_container.m_cookie);
                    if (count <= 1) {
                        Marshal.ReleaseComObject (m_cpObject);
                        m_cpObject = null;
                        m_event_sinkVector = null;
                    }
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Revokes every recorded cookie, whatever its sink kind, then releases the connection point.
    /// Any exception, including one from a single Unadvise, ends the work silently.
    /// </summary>
    public override void UnadviseAll ()
    {
        lock (this) {
            try {
                if (m_cpObject != null) {
                    int count = m_event_sinkVector.Count;
                    for (int i = 0; i < count; i++) {
                        SinkCookieEntry event_sink_container = (SinkCookieEntry)m_event_sinkVector[i];
                        m_cpObject.Unadvise (event_sink_container.m_cookie);
                    }
                    Marshal.ReleaseComObject (m_cpObject);
                }
            }
            catch (Exception) {
            }
        }
    }

    /// <summary>
    /// Disposal only delegates to UnadviseAll; SuppressFinalize tells the runtime not to run a
    /// finalizer for this instance.
    /// </summary>
    public override void Dispose ()
    {
        UnadviseAll ();
        GC.SuppressFinalize (this);
    }
}
