/*
 * Carries only a system variable's name, set at construction and read-only.
 */
using System;

namespace NordaRia.ApplicationServices
{
	public sealed class SystemVariableChangingEventArgs : EventArgs
	{
		private string m_name;

		internal SystemVariableChangingEventArgs(string name)
		{
			this.m_name = name;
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
