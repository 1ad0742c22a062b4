using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Xunit;

public class EventProviderTests
{
    private const string NotifierId = "890ade11-75f0-11d3-a2ad-00500420e024";
    private const string RelayId = "a785bc31-475f-11d2-9e08-0008c7a08eba";
    private const string SinkId = "7c02e280-678f-11d2-9e0b-00104bd190d5";
    private const string HostId = "dd42ea21-f8ef-11d2-9e62-00104bd190d5";
    private const string HostBId = "6b74e162-f399-11d2-9e5a-00104bd190d5";
    private static readonly string[] ItemEvents = { "ItemAdded", "ItemRemoved", "ItemUpdated", "ItemMoved" };

    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets a fresh source and an empty
    /// received list.
    /// </summary>
    private readonly EventSource source = new EventSource();
    private readonly List<string> received = new List<string>();

    private void Fire(string iid, params string[] events)
    {
        foreach (string eventName in events)
        {
            source.Fire(new Guid(iid), eventName);
        }
    }

    [Fact]
    public void NotifierDeliversEachKindUntilItsListenerLeaves()
    {
        ConnectionPointNotifier notifier = new ConnectionPointNotifier(source);
        NotifierHandler handler = () => received.Add("Notifier");
        notifier.Subscribe(handler);
        notifier.Subscribe(new NotifierEventHandler(() => received.Add("NotifierEvent")));
        Fire(NotifierId, "Notifier", "NotifierEvent");
        notifier.Unsubscribe(handler);
        Fire(NotifierId, "Notifier", "NotifierEvent");
        notifier.Dispose();
        Fire(NotifierId, "Notifier", "NotifierEvent");
        // The first round reaches both listeners, after Unsubscribe only NotifierEvent arrives,
        // and after Dispose nothing does.
        Assert.Equal(new[] { "Notifier", "NotifierEvent", "NotifierEvent" }, received);
    }

    [Fact]
    public void RelayDeliversEachKindUntilItsListenerLeaves()
    {
        ConnectionPointRelay relay = new ConnectionPointRelay(source);
        RelayEventHandler handler = () => received.Add("RelayEvent");
        relay.Subscribe(new RelayHandler(() => received.Add("Relay")));
        relay.Subscribe(handler);
        relay.Subscribe(new NotifyHandler(() => received.Add("Notify")));
        relay.Subscribe(new NotifyEventHandler(() => received.Add("NotifyEvent")));
        Fire(RelayId, "Relay", "RelayEvent", "Notify", "NotifyEvent");
        relay.Unsubscribe(handler);
        Fire(RelayId, "Relay", "RelayEvent", "Notify", "NotifyEvent");
        relay.Dispose();
        Fire(RelayId, "Relay", "RelayEvent", "Notify", "NotifyEvent");
        // The second round lacks only RelayEvent, the listener that left.
        Assert.Equal(new[] { "Relay", "RelayEvent", "Notify", "NotifyEvent", "Relay", "Notify", "NotifyEvent" }, received);
    }

    [Fact]
    public void SinkDeliversToEachListenerUntilItLeaves()
    {
        ConnectionPointSink sink = new ConnectionPointSink(source);
        ConnectionHandler handler = () => received.Add("first");
        sink.Subscribe(handler);
        sink.Subscribe(new ConnectionHandler(() => received.Add("second")));
        Fire(SinkId, "Connection");
        sink.Unsubscribe(handler);
        Fire(SinkId, "Connection");
        sink.Dispose();
        Fire(SinkId, "Connection");
        // Both listeners share one event name, so which handler is removed decides which of the
        // two stays.
        Assert.Equal(new[] { "first", "second", "second" }, received);
    }

    [Fact]
    public void SinkHostDeliversEachKindUntilItsListenerLeaves()
    {
        ConnectionSinkHost host = new ConnectionSinkHost(source);
        ItemRemovedSink handler = () => received.Add("ItemRemoved");
        host.Advise(new ItemAddedSink(() => received.Add("ItemAdded")));
        host.Advise(handler);
        host.Advise(new ItemUpdatedSink(() => received.Add("ItemUpdated")));
        host.Advise(new ItemMovedSink(() => received.Add("ItemMoved")));
        Fire(HostId, ItemEvents);
        host.Unadvise(handler);
        Fire(HostId, ItemEvents);
        host.Dispose();
        Fire(HostId, ItemEvents);
        Assert.Equal(new[] { "ItemAdded", "ItemRemoved", "ItemUpdated", "ItemMoved", "ItemAdded", "ItemUpdated", "ItemMoved" }, received);
    }

    [Fact]
    public void SinkHostBDeliversEachKindUntilItsListenerLeaves()
    {
        ConnectionSinkHostB host = new ConnectionSinkHostB(source);
        ItemMovedSinkB handler = () => received.Add("ItemMoved");
        host.Advise(new ItemAddedSinkB(() => received.Add("ItemAdded")));
        host.Advise(new ItemRemovedSinkB(() => received.Add("ItemRemoved")));
        host.Advise(new ItemUpdatedSinkB(() => received.Add("ItemUpdated")));
        // The listener that leaves is advised last here, while in the other tests it is first or
        // second.
        host.Advise(handler);
        Fire(HostBId, ItemEvents);
        host.Unadvise(handler);
        Fire(HostBId, ItemEvents);
        host.Dispose();
        Fire(HostBId, ItemEvents);
        Assert.Equal(new[] { "ItemAdded", "ItemRemoved", "ItemUpdated", "ItemMoved", "ItemAdded", "ItemRemoved", "ItemUpdated" }, received);
    }

    [Fact]
    public void LastUnsubscribeReleasesTheConnectionPointAndTheNextSubscribeFindsItAgain()
    {
        ConnectionPointNotifier notifier = new ConnectionPointNotifier(source);
        NotifierEventHandler handler = () => received.Add("NotifierEvent");
        notifier.Subscribe(handler);
        notifier.Unsubscribe(handler);
        Guid iid = new Guid(NotifierId);
        UCOMIConnectionPoint point;
        // FindConnectionPoint gives back the same cached ConnectionPoint that the provider got,
        // because EventSource keeps one per GUID.
        source.FindConnectionPoint(ref iid, out point);
        // -1: the provider has released it already.
        Assert.Equal(-1, Marshal.ReleaseComObject(point));
        // Subscribing again must advise afresh, and a single NotifierEvent shows that exactly one
        // sink is advised, the old one having been unadvised.
        notifier.Subscribe(handler);
        Fire(NotifierId, "NotifierEvent");
        Assert.Equal(new[] { "NotifierEvent" }, received);
    }
}
