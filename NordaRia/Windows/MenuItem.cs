/*
 * Describes one menu entry with text, check, enable and visibility flags and an optional icon, and
 * raises Click when OnCommand receives the entry's own id. Because MenuItem derives from Menu, an
 * item can hold child items through MenuItems.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace NordaRia.Windows
{
	public class MenuItem : Menu
	{
		private string m_text;

		private string m_value;

		private bool m_enabled;

		private bool m_visible;

		private bool m_checked;

		private Icon m_icon;

		private uint m_id;

		private EventHandler m_pClickEvent;

		internal void FireClick(EventArgs e)
		{
			if (this.m_pClickEvent != null)
			{
				this.m_pClickEvent(this, e);
			}
		}

		internal void OnCommand(uint id)
		{
			// Any other id is ignored, so passing one command id to every item raises Click only
			// on the item whose id matches.
			if (id == this.m_id)
			{
				this.FireClick(new EventArgs());
			}
		}

		public bool Checked
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return this.m_checked;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				this.m_checked = value;
			}
		}

		public Icon Icon
		{
			get
			{
				return this.m_icon;
			}
			set
			{
				// The icon must be exactly 16 by 16; any other size throws ArgumentException and
				// keeps the previous icon. The check reads value.Size, so value must not be null.
				Size size = new Size(16, 16);
				if (value.Size != size)
				{
					throw new ArgumentException("Icons must be 16x16 pixel in size.");
				}
				this.m_icon = value;
			}
		}

		public bool Visible
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return this.m_visible;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				this.m_visible = value;
			}
		}

		public bool Enabled
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return this.m_enabled;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				this.m_enabled = value;
			}
		}

		public string Text
		{
			get
			{
				return this.m_text;
			}
			set
			{
				this.m_text = value;
			}
		}

		public event EventHandler Click
		{
			add
			{
				this.m_pClickEvent = (EventHandler)Delegate.Combine(this.m_pClickEvent, value);
			}
			remove
			{
				this.m_pClickEvent = (EventHandler)Delegate.Remove(this.m_pClickEvent, value);
			}
		}
	}
}
