// Stands in for the CAD host's window side: the main window wrapper, menu release, tray/palette/status bar objects Module1 holds.
using System;
using System.Windows.Forms;

namespace NordaRia.Windows
{
internal struct GcMgPaletteSet { }
internal struct GcMgPalette { }

public partial class Window
{
	/// <summary>Wraps a window by its handle (the host's main window: a WinForms form); the window stays the host's.</summary>
	internal Window(IntPtr handle) : base(handle, false) { }

	public IntPtr Handle => UnmanagedObject;

	public void Close()
	{
		Module1.OnControl(Handle, c => { (c as Form)?.Close(); return 0; });
	}
}

public partial class ContextMenuExtension
{
	/// <summary>Drops the native menu implementation (none is attached in the stand-in).</summary>
	private unsafe void ReleaseImplementation()
	{
		m_imp = null;
	}
}

public sealed class TrayItem { }
public sealed class StatusBarItem { }
public sealed class PaletteSet { }

// The values are the native exit codes as they are.
public enum TrayItemBubbleWindowCloseReason { }

public sealed class TrayItemBubbleWindowClosedEventArgs : EventArgs
{
	internal TrayItemBubbleWindowClosedEventArgs(TrayItemBubbleWindowCloseReason closeReason) { CloseReason = closeReason; }
	public TrayItemBubbleWindowCloseReason CloseReason { get; }
}

public sealed class TrayItemBubbleWindow
{
	public event EventHandler<TrayItemBubbleWindowClosedEventArgs> Closed;
	internal void FireClosed(TrayItemBubbleWindowClosedEventArgs e) { Closed?.Invoke(this, e); }
}
}
