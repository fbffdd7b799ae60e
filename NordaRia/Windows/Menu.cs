/*
 * Abstract base for menus and items; each read of MenuItems wraps the same m_menuItems list.
 */
using System.Collections;

namespace NordaRia.Windows
{
	public abstract class Menu
	{
		internal ArrayList m_menuItems;

		internal virtual uint IssueMenuId()
		{
			// Base menus issue id 0; subclasses override this.
			return 0U;
		}

		protected Menu()
		{
		}

		public MenuItemCollection MenuItems
		{
			get
			{
				return new MenuItemCollection(this);
			}
		}
	}
}
