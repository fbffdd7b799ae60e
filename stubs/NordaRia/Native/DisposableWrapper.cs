// Stands in for the CAD host's managed wrapper base over a native object (NordaRia.Runtime.DisposableWrapper).
using System;

namespace NordaRia.Runtime
{
public abstract class DisposableWrapper : IDisposable
{
	private IntPtr unmanagedObject;
	private readonly bool autoDelete;

	protected DisposableWrapper() { }

	protected DisposableWrapper(IntPtr unmanagedObject, bool autoDelete)
	{
		this.unmanagedObject = unmanagedObject;
		this.autoDelete = autoDelete;
	}

	~DisposableWrapper() { Dispose(false); }

	public IntPtr UnmanagedObject => unmanagedObject;
	public bool AutoDelete => autoDelete;
	public bool IsDisposed { get; private set; }

	/// <summary>Releases the native object: only called for an owned (AutoDelete) object.</summary>
	protected abstract void DeleteUnmanagedObject();

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	protected virtual void Dispose(bool disposing)
	{
		if (IsDisposed) return;
		IsDisposed = true;
		if (autoDelete && unmanagedObject != IntPtr.Zero) DeleteUnmanagedObject();
		unmanagedObject = IntPtr.Zero;
	}
}
}
