/*
 * Reports a system variable's name and a Changed flag, both set once by the internal constructor
 * and read-only afterward.
 */
using System;
using System.Runtime.InteropServices;

namespace NordaRia.ApplicationServices
{
	public sealed class SystemVariableChangedEventArgs : EventArgs
	{
		private bool m_changed;

		private string m_name;

		internal SystemVariableChangedEventArgs([MarshalAs(UnmanagedType.U1)] bool changed, string name)
		{
			this.m_changed = changed;
			this.m_name = name;
		}

		public bool Changed
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return this.m_changed;
			}
		}

		public string Name
		{
			get
			{
				return this.m_name;
			}
		}
	}
}
