/*
 * Holds an opening's placement values in sequential layout, so native code sees the fields in
 * declaration order.
 */
using MelroBex.Handlers.Element.Definitions;
using System.Runtime.InteropServices;

namespace MelroBex.Handlers.Element
{
    [StructLayout(LayoutKind.Sequential)]
    public struct TOpeningPlacementStruct
    {
        public double Lower;
        public TFixPoint FixPoint;
        public double ObjectLocation;
        public double DirectionX;
        public double DirectionY;
        /// <summary>
        /// Marshalled as one byte instead of the default four-byte Win32 BOOL.
        /// </summary>
        [MarshalAs(UnmanagedType.I1)]
        public bool DirectionZFollowsWall;
        public TOpeningShapeType ShapeType;
        [MarshalAs(UnmanagedType.I1)]
        public bool Vertical;
    }
}
