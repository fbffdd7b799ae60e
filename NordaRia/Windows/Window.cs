/*
 * Wraps a native window reached through the unmanaged object pointer and moves, resizes, shows,
 * focuses and changes its state through SetWindowPos, ShowWindow and SetFocus. The
 * device-independent setters convert values to pixels with a scale read from device capabilities
 * divided by 96, while Location and Size pass pixel values directly. Deleting the unmanaged object
 * closes the window.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using NordaRia.Runtime;

namespace NordaRia.Windows
{
	public partial class Window : DisposableWrapper, IWin32Window
	{
		public unsafe static Vector GetDeviceIndependentScale(IntPtr hWnd)
		{
			// If no device context is obtained, the scale stays 1.0 on both axes.
			Vector result = new Vector(1.0, 1.0);
			HWND__* window = (HWND__*)hWnd.ToPointer();
			HDC__* dc = Module1.GetWindowDC(window);
			if (dc != null)
			{
				// Each capability value is divided by 96, so a reading of 144 gives a scale of
				// 1.5; the context is released only when one was obtained.
				result.X = Module1.GetDeviceCaps(dc, 88) / 96.0;
				result.Y = Module1.GetDeviceCaps(dc, 90) / 96.0;
				Module1.ReleaseDC(window, dc);
			}
			return result;
		}

		internal unsafe virtual CWnd* GetWnd()
		{
			return (CWnd*)base.UnmanagedObject.ToPointer();
		}

		protected override void DeleteUnmanagedObject()
		{
			this.Close();
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool Focus()
		{
			CWnd* wnd = this.GetWnd();
			Module1.SetFocus(wnd);
			// True only if, after SetFocus, the window holding focus maps to this same CWnd
			// pointer.
			return Module1.FromHandle(Module1.GetFocus()) == wnd;
		}

		public unsafe virtual System.Windows.Size DeviceIndependentSize
		{
			set
			{
				// The scale is read for IntPtr.Zero rather than this window's handle, and each
				// size is truncated to int before scaling: a width of 100.7 at scale 1.5 becomes
				// 100, then 150.
				Vector deviceIndependentScale = Window.GetDeviceIndependentScale(IntPtr.Zero);
				int y = (int)(deviceIndependentScale.Y * (int)value.Height);
				int x = (int)(deviceIndependentScale.X * (int)value.Width);
				Module1.SetWindowPos(this.GetWnd(), 0L, 0, 0, x, y, 22U);
			}
		}

		public unsafe virtual System.Windows.Point DeviceIndependentLocation
		{
			set
			{
				// Same conversion as DeviceIndependentSize, but the call changes position and
				// keeps size, using a different flag value.
				Vector deviceIndependentScale = Window.GetDeviceIndependentScale(IntPtr.Zero);
				int y = (int)(deviceIndependentScale.Y * (int)value.Y);
				int x = (int)(deviceIndependentScale.X * (int)value.X);
				Module1.SetWindowPos(this.GetWnd(), 0L, x, y, 0, 0, 21U);
			}
		}

		public unsafe virtual System.Drawing.Point Location
		{
			set
			{
				// Pixel coordinates go to SetWindowPos unscaled.
				Module1.SetWindowPos(this.GetWnd(), 0L, value.X, value.Y, 0, 0, 5U);
			}
		}

		public unsafe virtual System.Drawing.Size Size
		{
			set
			{
				CWnd* wnd = this.GetWnd();
				Module1.SetWindowPos(wnd, 0L, 0, 0, value.Width, value.Height, 6U);
			}
		}

		public unsafe virtual bool Visible
		{
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				// true and false each map to a fixed ShowWindow command.
				Module1.ShowWindow(this.GetWnd(), value ? 5 : 0);
			}
		}

		public unsafe virtual Window.State WindowState
		{
			set
			{
				// Minimized and Maximized get their own commands; Normal and any other value fall
				// through to the final call.
				if (value == Window.State.Minimized)
				{
					Module1.ShowWindow(this.GetWnd(), 6);
					return;
				}
				if (value == Window.State.Maximized)
				{
					Module1.ShowWindow(this.GetWnd(), 3);
					return;
				}
				Module1.ShowWindow(this.GetWnd(), 9);
			}
		}

		public enum State
		{
			Maximized = 2,
			Minimized = 1,
			Normal = 0
		}
	}
}
