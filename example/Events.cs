// Runs each event provider on a new stand-in event source: a listener of each kind subscribes,
// every event fires, one listener leaves, every event fires again, then the provider is disposed
// and every event fires once more. Each listener prints what it receives.
using System;

internal static class Events
{
	/// <summary>
	/// Each listener passes its own kind, so every output line names the delegate that the
	/// connection point reached.
	/// </summary>
	private static void Received(string kind)
	{
		Console.WriteLine("    " + kind + " received its event");
	}

	/// <summary>
	/// The same event names fire in three stages, so the output shows delivery with every listener
	/// subscribed, after unsubscribeOne removes one, and after the provider's Dispose; the tests
	/// expect nothing to arrive in the last stage.
	/// </summary>
	private static void Show(string name, EventSource source, string iid, Action unsubscribeOne, IDisposable provider, params string[] events)
	{
		Console.WriteLine(name + ":");
		Fire("  every listener subscribed:", source, iid, events);
		// unsubscribeOne removes a single listener, so for the Notifier pair the second stage
		// prints one line, for NotifierEventHandler, instead of two.
		unsubscribeOne();
		Fire("  after the first listener left:", source, iid, events);
		provider.Dispose();
		Fire("  after Dispose:", source, iid, events);
	}

	/// <summary>
	/// The iid picks the connection point, and EventSource.Fire does nothing for an iid no provider
	/// has asked for, so a wrong GUID prints only the stage heading.
	/// </summary>
	private static void Fire(string stage, EventSource source, string iid, string[] events)
	{
		Console.WriteLine(stage);
		foreach (string eventName in events)
			source.Fire(new Guid(iid), eventName);
	}

	public static void Run()
	{
		EventSource source = new EventSource();
		ConnectionPointNotifier notifier = new ConnectionPointNotifier(source);
		// The handler is kept in a variable because Unsubscribe needs the same delegate instance,
		// and a fresh lambda with the same body would not compare equal.
		NotifierHandler notifierHandler = () => Received("NotifierHandler");
		notifier.Subscribe(notifierHandler);
		notifier.Subscribe(new NotifierEventHandler(() => Received("NotifierEventHandler")));
		Show("ConnectionPointNotifier", source, "890ade11-75f0-11d3-a2ad-00500420e024", () => notifier.Unsubscribe(notifierHandler), notifier, "Notifier", "NotifierEvent");

		// Each provider gets a new source, so it starts with no connection points and no sinks
		// left over from the provider before it.
		source = new EventSource();
		ConnectionPointRelay relay = new ConnectionPointRelay(source);
		RelayHandler relayHandler = () => Received("RelayHandler");
		relay.Subscribe(relayHandler);
		relay.Subscribe(new RelayEventHandler(() => Received("RelayEventHandler")));
		relay.Subscribe(new NotifyHandler(() => Received("NotifyHandler")));
		relay.Subscribe(new NotifyEventHandler(() => Received("NotifyEventHandler")));
		Show("ConnectionPointRelay", source, "a785bc31-475f-11d2-9e08-0008c7a08eba", () => relay.Unsubscribe(relayHandler), relay, "Relay", "RelayEvent", "Notify", "NotifyEvent");

		source = new EventSource();
		ConnectionPointSink sink = new ConnectionPointSink(source);
		ConnectionHandler connectionHandler = () => Received("ConnectionHandler");
		sink.Subscribe(connectionHandler);
		// Two listeners share one kind, so unsubscribing connectionHandler must leave the second
		// one, which alone prints in the second stage.
		sink.Subscribe(new ConnectionHandler(() => Received("second ConnectionHandler")));
		Show("ConnectionPointSink", source, "7c02e280-678f-11d2-9e0b-00104bd190d5", () => sink.Unsubscribe(connectionHandler), sink, "Connection");

		source = new EventSource();
		ConnectionSinkHost host = new ConnectionSinkHost(source);
		ItemAddedSink itemAdded = () => Received("ItemAddedSink");
		host.Advise(itemAdded);
		host.Advise(new ItemRemovedSink(() => Received("ItemRemovedSink")));
		host.Advise(new ItemUpdatedSink(() => Received("ItemUpdatedSink")));
		host.Advise(new ItemMovedSink(() => Received("ItemMovedSink")));
		Show("ConnectionSinkHost", source, "dd42ea21-f8ef-11d2-9e62-00104bd190d5", () => host.Unadvise(itemAdded), host, "ItemAdded", "ItemRemoved", "ItemUpdated", "ItemMoved");

		source = new EventSource();
		ConnectionSinkHostB hostB = new ConnectionSinkHostB(source);
		ItemAddedSinkB itemAddedB = () => Received("ItemAddedSinkB");
		hostB.Advise(itemAddedB);
		hostB.Advise(new ItemRemovedSinkB(() => Received("ItemRemovedSinkB")));
		hostB.Advise(new ItemUpdatedSinkB(() => Received("ItemUpdatedSinkB")));
		hostB.Advise(new ItemMovedSinkB(() => Received("ItemMovedSinkB")));
		Show("ConnectionSinkHostB", source, "6b74e162-f399-11d2-9e5a-00104bd190d5", () => hostB.Unadvise(itemAddedB), hostB, "ItemAdded", "ItemRemoved", "ItemUpdated", "ItemMoved");
	}
}
