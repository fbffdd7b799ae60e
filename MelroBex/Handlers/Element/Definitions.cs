/*
 * Enumerations and pairs of doubles for element data. Sequential layout keeps each struct's fields
 * in declared order in memory, for interop.
 */
using System.Runtime.InteropServices;

namespace MelroBex.Handlers.Element.Definitions
{
    public enum TFixPoint { Left, Center, Right }

    public enum TOpeningShapeType { Rectangular, Circular }

    [StructLayout(LayoutKind.Sequential)]
    public struct TGrossNet
    {
        public double Gross;
        public double Net;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct TDimensions
    {
        public double Width;
        public double Height;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct TDimensionSet
    {
        public double Reveal;
        public double Opposite;
    }
}
