/*
 * Carries a quit veto flag that starts false; any handler may set IsVetoed to object to quitting.
 */
using System;
using System.Runtime.InteropServices;

namespace NordaRia.ApplicationServices
{
	public sealed class BeginQuitEventArgs : EventArgs
	{
		private bool m_veto;

		internal BeginQuitEventArgs()
		{
			this.m_veto = false;
		}

		public bool IsVetoed
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return this.m_veto;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				this.m_veto = value;
			}
		}
	}
}
