/*
 * Read-only view of whether a file is locked and of the user, computer and open time recorded with
 * it; fields are internal, and a default instance holds false and null strings.
 */
using System.Runtime.InteropServices;

namespace NordaRia.ApplicationServices
{
	public struct WhoHasInfo
	{
		internal bool m_isFileLocked;

		internal string m_userName;

		internal string m_computerName;

		internal string m_openTime;

		public string OpenTime
		{
			get
			{
				return this.m_openTime;
			}
		}

		public string ComputerName
		{
			get
			{
				return this.m_computerName;
			}
		}

		public string UserName
		{
			get
			{
				return this.m_userName;
			}
		}

		public bool IsFileLocked
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return this.m_isFileLocked;
			}
		}
	}
}
