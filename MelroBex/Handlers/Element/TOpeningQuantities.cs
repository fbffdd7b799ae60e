/*
 * Groups an opening's measured quantities in one sequentially laid-out struct for exchange with
 * native code.
 */
using MelroBex.Handlers.Element.Definitions;
using System.Runtime.InteropServices;

namespace MelroBex.Handlers.Element
{
    /// <summary>
    /// Reordering or inserting fields changes the memory layout that native code reads.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct TOpeningQuantities
    {
        public TGrossNet iSurface;
        public TGrossNet iVolume;
        public TDimensions iRevealSize;
        public TDimensions iOppositeSize;
        public TDimensions iRevealNominalSize;
        public TDimensions iOppositeNominalSize;
        public TDimensionSet iSillHeight;
        public TDimensionSet iHeadHeight;
    }
}
