/*
 * Keeps item event subscriptions on an unmanaged connection point taken from the container object
 * passed to the constructor. The connection point and a list of sink and cookie entries are
 * created on the first Advise and shared by the added, removed, updated and moved overloads.
 * Advise registers a new entry and records its cookie. Unadvise looks the sink up, revokes the
 * cookie and, when the list empties, releases the connection point so a later Advise starts over.
 * Every method that touches this state holds a lock on the instance, and Dispose ends all
 * remaining subscriptions.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

/// <summary>
///Connects item event sinks to an unmanaged connection point.
///</summary>
internal sealed class ConnectionSinkHost : ConnectionSinkBase2, IDisposable
{
    /// <summary>
    /// Assigned only in the constructor and used only by Initialize.
    /// </summary>
    private UCOMIConnectionPointContainer m_cpcObject;
    /// <summary>
    /// Null means not yet initialized or fully unadvised; Advise tests it to decide whether to
    /// initialize.
    /// </summary>
    private UCOMIConnectionPoint m_cpObject;
    /// <summary>
    /// One list for all four sink kinds, created in Initialize and set to null when the last entry
    /// is removed.
    /// </summary>
    private ArrayList m_event_sinkVector;

    public ConnectionSinkHost (object object_in)
    {
        // Throws InvalidCastException when the argument is not a connection point container.
        m_cpcObject = (UCOMIConnectionPointContainer)object_in;
    }

    private void Initialize ()
    {
        // Identifier of the event interface requested from the container; the lookup fails if the
        // object exposes no such connection point.
        Guid eventGuid = new Guid (0xDD42EA21, 0xF8EF, 0x11D2, 0x9E, 0x62, 0x00, 0x10, 0x4B, 0xD1, 0x90, 0xD5);
        m_cpcObject.FindConnectionPoint (ref eventGuid, out m_cpObject);
        // Starting from an empty list keeps entries from an earlier lifetime out of the new one.
        m_event_sinkVector = new ArrayList ();
    }

    public override void Advise (ItemAddedSink event_sink)
    {
        // Locking makes initialization, registration and the list append happen as one step for
        // concurrent callers.
        lock (this) {
            if (m_cpObject == null) {
                Initialize ();
            }
            SinkCookie event_sink_container = new SinkCookie ();
            // The entry object is what gets registered; the cookie comes back through the out
            // parameter directly into the entry.
            m_cpObject.Advise (event_sink_container, out event_sink_container.m_cookie);
            event_sink_container.m_itemAddedSink = event_sink;
            m_event_sinkVector.Add (event_sink_container);
        }
    }

    public override void Unadvise (ItemAddedSink event_sink)
    {
        lock (this) {
            // The count taken before RemoveAt decides the release. Example: one entry gives count
            // 1, so after removing it the connection point is released and both fields are reset;
            // with three entries count is 3 and nothing is released.
            int count = m_event_sinkVector.Count;
            for (int i = 0; i < count; i++) {
                SinkCookie event_sink_container = (SinkCookie)m_event_sinkVector[i];
                // The null check skips entries of other sink kinds. Equals picks the first match,
                // so duplicates are removed one per call. Unadvise relies on an earlier Advise
                // having created the list.
                if (event_sink_container.m_itemAddedSink != null && event_sink_container.m_itemAddedSink.Equals (event_sink)) {
                    // Removing first means a throwing unmanaged Unadvise still leaves the list
                    // without this entry.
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
    /// Same flow as for added sinks; only the field that receives the sink differs.
    /// </summary>
    public override void Advise (ItemRemovedSink event_sink)
    {
        lock (this) {
            if (m_cpObject == null) {
                Initialize ();
            }
            SinkCookie event_sink_container = new SinkCookie ();
            m_cpObject.Advise (event_sink_container, out event_sink_container.m_cookie);
            event_sink_container.m_itemRemovedSink = event_sink;
            m_event_sinkVector.Add (event_sink_container);
        }
    }

    /// <summary>
    /// Searches only the removed-sink field of each entry.
    /// </summary>
    public override void Unadvise (ItemRemovedSink event_sink)
    {
        lock (this) {
            int count = m_event_sinkVector.Count;
            for (int i = 0; i < count; i++) {
                SinkCookie event_sink_container = (SinkCookie)m_event_sinkVector[i];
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
    /// Unlike the added and removed overloads, this is not an override, but it uses the same shared
    /// state.
    /// </summary>
    public void Advise (ItemUpdatedSink event_sink)
    {
        lock (this) {
            if (m_cpObject == null) {
                Initialize ();
            }
            SinkCookie event_sink_container = new SinkCookie ();
            m_cpObject.Advise (event_sink_container, out event_sink_container.m_cookie);
            event_sink_container.m_itemUpdatedSink = event_sink;
            m_event_sinkVector.Add (event_sink_container);
        }
    }

    public void Unadvise (ItemUpdatedSink event_sink)
    {
        lock (this) {
            int count = m_event_sinkVector.Count;
            for (int i = 0; i < count; i++) {
                SinkCookie event_sink_container = (SinkCookie)m_event_sinkVector[i];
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
    /// Moved sinks go through the same lazy setup and share the single list.
    /// </summary>
    public void Advise (ItemMovedSink event_sink)
    {
        lock (this) {
            if (m_cpObject == null) {
                Initialize ();
            }
            SinkCookie event_sink_container = new SinkCookie ();
            m_cpObject.Advise (event_sink_container, out event_sink_container.m_cookie);
            event_sink_container.m_itemMovedSink = event_sink;
            m_event_sinkVector.Add (event_sink_container);
        }
    }

    public void Unadvise (ItemMovedSink event_sink)
    {
        lock (this) {
            int count = m_event_sinkVector.Count;
            for (int i = 0; i < count; i++) {
                SinkCookie event_sink_container = (SinkCookie)m_event_sinkVector[i];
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
    /// Loops over all entries in list order, revoking each cookie, then releases the connection
    /// point. The catch discards any failure, so a throwing Unadvise stops the loop quietly.
    /// </summary>
    public override void UnadviseAll ()
    {
        lock (this) {
            try {
                if (m_cpObject != null) {
                    int count = m_event_sinkVector.Count;
                    for (int i = 0; i < count; i++) {
                        SinkCookie event_sink_container = (SinkCookie)m_event_sinkVector[i];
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
    /// Delegates all cleanup to UnadviseAll; SuppressFinalize keeps the runtime from finalizing the
    /// instance afterwards.
    /// </summary>
    public override void Dispose ()
    {
        UnadviseAll ();
        GC.SuppressFinalize (this);
    }
}
