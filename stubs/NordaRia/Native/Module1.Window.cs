// Stands in for the CAD host's native window calls (Win32/MFC) that NordaRia.Windows.Window makes: they act on the WinForms control behind the handle.
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

internal partial class Module1
{
	/// <summary>Runs the action on the control's UI thread; default when the handle names no control.</summary>
	internal static T OnControl<T>(IntPtr handle, Func<Control, T> action)
	{
		Control c = handle == IntPtr.Zero ? null : Control.FromHandle(handle);
		if (c == null) return default(T);
		return c.InvokeRequired ? (T)c.Invoke(action, c) : action(c);
	}

	/// <summary>A device context is a GCHandle to a Graphics of the window (of the screen for a null handle); null when none can be had.</summary>
	internal static unsafe HDC__* GetWindowDC(HWND__* hWnd)
	{
		Graphics g;
		try { g = hWnd == null ? Graphics.FromHwnd(IntPtr.Zero) : OnControl((IntPtr)hWnd, c => c.CreateGraphics()); }
		catch (Exception) { return null; }
		return g == null ? null : (HDC__*)GCHandle.ToIntPtr(GCHandle.Alloc(g));
	}

	/// <summary>LOGPIXELSX (88) and LOGPIXELSY (90): the device's dots per inch.</summary>
	internal static unsafe int GetDeviceCaps(HDC__* hdc, int index)
	{
		Graphics g = (Graphics)GCHandle.FromIntPtr((IntPtr)hdc).Target;
		return index == 88 ? (int)g.DpiX : index == 90 ? (int)g.DpiY : 0;
	}

	internal static unsafe int ReleaseDC(HWND__* hWnd, HDC__* hdc)
	{
		GCHandle h = GCHandle.FromIntPtr((IntPtr)hdc);
		((Graphics)h.Target).Dispose();
		h.Free();
		return 1;
	}

	/// <summary>Handle of the control that has the keyboard focus in any open form; null when none has it.</summary>
	internal static unsafe HWND__* GetFocus()
	{
		foreach (Form f in System.Windows.Forms.Application.OpenForms)
		{
			IntPtr h = OnControl(f.Handle, FocusedIn);
			if (h != IntPtr.Zero) return (HWND__*)h;
		}
		return null;
	}

	private static IntPtr FocusedIn(Control c)
	{
		if (c.Focused) return c.Handle;
		foreach (Control child in c.Controls)
		{
			IntPtr h = FocusedIn(child);
			if (h != IntPtr.Zero) return h;
		}
		return IntPtr.Zero;
	}

	/// <summary>CWnd::SetFocus: focuses the window and returns the one that had the focus.</summary>
	internal static unsafe CWnd* SetFocus(CWnd* wnd)
	{
		CWnd* previous = (CWnd*)GetFocus();
		OnControl((IntPtr)wnd, c => c.Focus());
		return previous;
	}

	/// <summary>CWnd::FromHandle: the window object for a handle, null when the handle names no window.</summary>
	internal static unsafe CWnd* FromHandle(HWND__* hWnd)
	{
		return hWnd != null && Control.FromHandle((IntPtr)hWnd) != null ? (CWnd*)hWnd : null;
	}

	/// <summary>CWnd::SetWindowPos: flag 1 keeps the size, flag 2 keeps the position; z-order is not changed.</summary>
	internal static unsafe int SetWindowPos(CWnd* wnd, long insertAfter, int x, int y, int cx, int cy, uint flags)
	{
		return OnControl((IntPtr)wnd, c =>
		{
			if ((flags & 2U) == 0U) c.Location = new Point(x, y);
			if ((flags & 1U) == 0U) c.Size = new Size(cx, cy);
			return 1;
		});
	}

	/// <summary>CWnd::ShowWindow: 0 hides, other commands show; on a form 3 maximizes, 6 minimizes, 9 restores (the form's state, its visibility unchanged). Returns whether it was visible.</summary>
	internal static unsafe int ShowWindow(CWnd* wnd, int cmdShow)
	{
		return OnControl((IntPtr)wnd, c =>
		{
			int wasVisible = c.Visible ? 1 : 0;
			Form form = c as Form;
			if (form != null && (cmdShow == 3 || cmdShow == 6 || cmdShow == 9))
				form.WindowState = cmdShow == 3 ? FormWindowState.Maximized : cmdShow == 6 ? FormWindowState.Minimized : FormWindowState.Normal;
			else
				c.Visible = cmdShow != 0;
			return wasVisible;
		});
	}
}
