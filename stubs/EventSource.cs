// Stand-in for the host's COM event source, not the host's code. FindConnectionPoint gives one
// connection point per interface GUID, made on first request; Fire calls the method named after
// the event on every sink advised there, as an IDispatch source would.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;

public class EventSource : UCOMIConnectionPointContainer
{
	private readonly Dictionary<Guid, UCOMIConnectionPoint> points = new Dictionary<Guid, UCOMIConnectionPoint>();

	// The sinks advised on each connection point, by cookie. The source keeps them, since under
	// Mono a stand-in COM object's fields are not read through the reference its creator holds.
	private readonly Dictionary<Guid, Dictionary<int, object>> sinks = new Dictionary<Guid, Dictionary<int, object>>();

	public void FindConnectionPoint(ref Guid riid, out UCOMIConnectionPoint ppCP)
	{
		if (!points.TryGetValue(riid, out ppCP))
		{
			sinks[riid] = new Dictionary<int, object>();
			points[riid] = ppCP = new ConnectionPoint(sinks[riid]);
		}
	}

	public void EnumConnectionPoints(out UCOMIEnumConnectionPoints ppEnum)
	{
		throw new NotImplementedException();
	}

	public void Fire(Guid riid, string eventName)
	{
		Dictionary<int, object> advised;
		if (sinks.TryGetValue(riid, out advised))
			foreach (object sink in new List<object>(advised.Values))
				sink.GetType().InvokeMember(eventName, BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance, null, sink, null);
	}
}

public class ConnectionPoint : ComStandIn, UCOMIConnectionPoint
{
	static ConnectionPoint() { Register(); }

	private readonly Dictionary<int, object> sinks;
	private int lastCookie;

	public ConnectionPoint(Dictionary<int, object> sinks)
	{
		this.sinks = sinks;
	}

	public void Advise(object pUnkSink, out int pdwCookie)
	{
		pdwCookie = ++lastCookie;
		sinks.Add(pdwCookie, pUnkSink);
	}

	public void Unadvise(int dwCookie)
	{
		// CONNECT_E_NOCONNECTION, as a COM connection point answers for a cookie it never gave.
		if (!sinks.Remove(dwCookie))
			throw new COMException("No connection for cookie " + dwCookie, unchecked((int)0x80040200));
	}

	public void GetConnectionInterface(out Guid pIID)
	{
		throw new NotImplementedException();
	}

	public void GetConnectionPointContainer(out UCOMIConnectionPointContainer ppCPC)
	{
		throw new NotImplementedException();
	}

	public void EnumConnections(out UCOMIEnumConnections ppEnum)
	{
		throw new NotImplementedException();
	}
}
