/*
 * Exposes a menu's item list: typed members forward to the owner's m_menuItems ArrayList. Calls
 * made through the object-typed IList and ICollection members return fixed values instead:
 * Contains false, IndexOf and Add -1, the indexer null, and Insert, Remove and CopyTo leave the
 * list unchanged. Code that must change items should use the typed members.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace NordaRia.Windows
{
	public sealed class MenuItemCollection : IList
	{
		/// <summary>
		/// Every collection made for one menu shares its m_menuItems list, so a change through one
		/// is visible through all.
		/// </summary>
		protected Menu m_owner;

		public void CopyTo(MenuItem[] array, int index)
		{
			this.m_owner.m_menuItems.CopyTo(array, index);
		}

		void ICollection.CopyTo(Array array, int index)
		{
		}

		public void Insert(int index, MenuItem value)
		{
			this.m_owner.m_menuItems.Insert(index, value);
		}

		void IList.Insert(int index, object value)
		{
		}

		public void Remove(MenuItem value)
		{
			this.m_owner.m_menuItems.Remove(value);
		}

		void IList.Remove(object value)
		{
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool Contains(MenuItem value)
		{
			return this.m_owner.m_menuItems.Contains(value);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		bool IList.Contains(object value)
		{
			return false;
		}

		public int IndexOf(MenuItem value)
		{
			return this.m_owner.m_menuItems.IndexOf(value);
		}

		int IList.IndexOf(object value)
		{
			return -1;
		}

		public int Add(MenuItem value)
		{
			// Returns the ArrayList index of the new item, for example 0 for the first Add on an
			// empty menu.
			return this.m_owner.m_menuItems.Add(value);
		}

		int IList.Add(object value)
		{
			return -1;
		}

		bool ICollection.IsSynchronized
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return false;
			}
		}

		object ICollection.SyncRoot
		{
			get
			{
				return null;
			}
		}

		object IList.this[int index]
		{
			get
			{
				return null;
			}
			set
			{
			}
		}

		public MenuItemCollection(Menu owner)
		{
			this.m_owner = owner;
			// The list is created on first wrap, so the typed members can use it without null
			// checks.
			if (this.m_owner.m_menuItems == null)
			{
				this.m_owner.m_menuItems = new ArrayList();
			}
		}

		public IEnumerator GetEnumerator()
		{
			return this.m_owner.m_menuItems.GetEnumerator();
		}

		public void RemoveAt(int index)
		{
			this.m_owner.m_menuItems.RemoveAt(index);
		}

		public void Clear()
		{
			this.m_owner.m_menuItems.Clear();
		}

		public MenuItem this[int index]
		{
			get
			{
				return (MenuItem)this.m_owner.m_menuItems[index];
			}
			set
			{
				this.m_owner.m_menuItems[index] = value;
			}
		}

		public bool IsReadOnly
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return this.m_owner.m_menuItems.IsReadOnly;
			}
		}

		public bool IsFixedSize
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return this.m_owner.m_menuItems.IsFixedSize;
			}
		}

		public int Count
		{
			get
			{
				return this.m_owner.m_menuItems.Count;
			}
		}
	}
}
