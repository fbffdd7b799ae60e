/*
 * Wraps a window message with a Handled flag that starts false. MSG is a struct, so Message hands
 * out a copy, and edits take effect only when assigned back through its setter.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace NordaRia.ApplicationServices
{
	public sealed class PreTranslateMessageEventArgs : EventArgs
	{
		private MSG m_msg;

		private bool m_handled;

		internal PreTranslateMessageEventArgs(MSG pMsg)
		{
			this.m_msg = pMsg;
			this.m_handled = false;
		}

		public bool Handled
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return this.m_handled;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				this.m_handled = value;
			}
		}

		public MSG Message
		{
			get
			{
				return this.m_msg;
			}
			set
			{
				this.m_msg = value;
			}
		}
	}
}
