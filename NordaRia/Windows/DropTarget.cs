/*
 * Base for drop handling: every drag callback is virtual with an empty body, so subclasses
 * override only what they need.
 */
using System.Windows.Forms;

namespace NordaRia.Windows
{
	public abstract class DropTarget
	{
		protected DropTarget()
		{
		}

		public virtual void OnDrop(DragEventArgs e)
		{
		}

		public virtual void OnDragOver(DragEventArgs e)
		{
		}

		public virtual void OnDragLeave()
		{
		}

		public virtual void OnDragEnter(DragEventArgs e)
		{
		}
	}
}
