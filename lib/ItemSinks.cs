/// <summary>
///The listener kinds of ConnectionSinkHost and ConnectionSinkHostB.
///</summary>
internal delegate void ItemAddedSink ();
internal delegate void ItemRemovedSink ();
internal delegate void ItemUpdatedSink ();
internal delegate void ItemMovedSink ();
internal delegate void ItemAddedSinkB ();
internal delegate void ItemRemovedSinkB ();
internal delegate void ItemUpdatedSinkB ();
internal delegate void ItemMovedSinkB ();

/// <summary>
/// The sink ConnectionSinkHost advises for one listener: the connection point calls the method
/// named after the event, and it calls the listener of that kind when one is set.
/// </summary>
internal sealed class SinkCookie
{
    public int m_cookie;
    public ItemAddedSink m_itemAddedSink;
    public ItemRemovedSink m_itemRemovedSink;
    public ItemUpdatedSink m_itemUpdatedSink;
    public ItemMovedSink m_itemMovedSink;

    public void ItemAdded ()
    {
        if (m_itemAddedSink != null) {
            m_itemAddedSink ();
        }
    }

    public void ItemRemoved ()
    {
        if (m_itemRemovedSink != null) {
            m_itemRemovedSink ();
        }
    }

    public void ItemUpdated ()
    {
        if (m_itemUpdatedSink != null) {
            m_itemUpdatedSink ();
        }
    }

    public void ItemMoved ()
    {
        if (m_itemMovedSink != null) {
            m_itemMovedSink ();
        }
    }
}

/// <summary>
/// The sink ConnectionSinkHostB advises for one listener, in the same shape as SinkCookie.
/// </summary>
internal sealed class SinkCookieEntry
{
    public int m_cookie;
    public ItemAddedSinkB m_itemAddedSink;
    public ItemRemovedSinkB m_itemRemovedSink;
    public ItemUpdatedSinkB m_itemUpdatedSink;
    public ItemMovedSinkB m_itemMovedSink;

    public void ItemAdded ()
    {
        if (m_itemAddedSink != null) {
            m_itemAddedSink ();
        }
    }

    public void ItemRemoved ()
    {
        if (m_itemRemovedSink != null) {
            m_itemRemovedSink ();
        }
    }

    public void ItemUpdated ()
    {
        if (m_itemUpdatedSink != null) {
            m_itemUpdatedSink ();
        }
    }

    public void ItemMoved ()
    {
        if (m_itemMovedSink != null) {
            m_itemMovedSink ();
        }
    }
}
