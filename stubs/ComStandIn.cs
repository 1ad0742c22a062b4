// Stand-in plumbing, not the host's code: Mono counts an object as a COM object when its class
// derives from a [ComImport] class, so Marshal.ReleaseComObject accepts what the stand-ins hand out.
// Each stand-in class calls Register() in its own static constructor.
using System;
using System.Runtime.InteropServices;

[ComImport, Guid("5A0F6E2C-3D41-4C8B-9E27-7B1D60C4F913")]
public class ComObject
{
}

public abstract class ComStandIn : ComObject
{
	protected static void Register()
	{
		ExtensibleClassFactory.RegisterObjectCreationCallback(delegate (IntPtr aggregator) { return Marshal.GetIUnknownForObject(new object()); });
	}
}
