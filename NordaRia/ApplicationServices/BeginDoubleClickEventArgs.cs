/*
 * Holds the 3D point of a double click, fixed at construction and read through Location.
 */
using System;
using NordaRia.Geometry;

namespace NordaRia.ApplicationServices
{
	public sealed class BeginDoubleClickEventArgs : EventArgs
	{
		private Point3d m_location;

		internal BeginDoubleClickEventArgs(Point3d clickPoint)
		{
			this.m_location = clickPoint;
		}

		public Point3d Location
		{
			get
			{
				return this.m_location;
			}
		}
	}
}
