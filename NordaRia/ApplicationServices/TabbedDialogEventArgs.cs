/*
 * Keeps a native tab extension manager pointer given at construction and exposes a tab Hashtable
 * internally through TabList.
 */
using System;
using System.Collections;

namespace NordaRia.ApplicationServices
{
	public sealed class TabbedDialogEventArgs : EventArgs
	{
		private Hashtable m_tabs;

		private unsafe CGdUiTabExtensionManager* m_pTabMgr;

		internal unsafe TabbedDialogEventArgs(CGdUiTabExtensionManager* pTabMgr)
		{
			this.m_pTabMgr = pTabMgr;
		}

		internal Hashtable TabList
		{
			get
			{
				return this.m_tabs;
			}
		}
	}
}
