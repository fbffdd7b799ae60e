using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace NordaRia.Windows
{
	public partial class ContextMenuExtension : Menu, IDisposable
	{
		private static uint m_menuID;

		private EventHandler m_pPopupEvent;

		private string m_title;

		private unsafe ContextMenuExtImpl* m_imp;

		static ContextMenuExtension()
		{
			ContextMenuExtension.m_menuID = 0U;
		}

		internal void FirePopup(EventArgs e)
		{
			if (this.m_pPopupEvent != null)
			{
				this.m_pPopupEvent(this, e);
			}
		}

		internal override uint IssueMenuId()
		{
			return ContextMenuExtension.m_menuID;
		}

		/// <summary>
		/// Returns the live list, not a copy. It is null until MenuItems has been read at least
		/// once.
		/// </summary>
		internal ArrayList getMenuItems()
		{
			return this.m_menuItems;
		}

		public string Title
		{
			get
			{
				return this.m_title;
			}
			set
			{
				this.m_title = value;
			}
		}

		public event EventHandler Popup
		{
			add
			{
				this.m_pPopupEvent = (EventHandler)Delegate.Combine(this.m_pPopupEvent, value);
			}
			remove
			{
				this.m_pPopupEvent = (EventHandler)Delegate.Remove(this.m_pPopupEvent, value);
			}
		}

		/// <summary>
		/// ReleaseImplementation runs only when disposing is true. A call with false releases nothing.
		/// </summary>
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				this.ReleaseImplementation();
			}
		}

		/// <summary>
		/// SuppressFinalize follows the release, so a throw from ReleaseImplementation leaves finalization
		/// registered.
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
