/*
 * Settings for a corner prompt, which always carries a base point: both constructors require one,
 * and BasePoint can replace it later. The sealed overrides of the none, limits, dashed-line and
 * arbitrary-input flags pass straight to the bit logic in PromptEditorOptions. This fixes that
 * behaviour for any subclass of this non-sealed class.
 */
using NordaRia.Geometry;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace NordaRia.EditorInput
{
    public class PromptCornerOptions : PromptEditorOptions
    {
        private Point3d mBasePoint;

        public PromptCornerOptions(string messageAndKeywords, string globalKeywords, Point3d basePoint) : base(messageAndKeywords, globalKeywords)
        {
          this.mBasePoint = basePoint;
        }

        public PromptCornerOptions(string message, Point3d basePoint) : base(message)
        {
          this.mBasePoint = basePoint;
        }

        /// <summary>
        /// Both constructors start the flag word at 1, so AllowNone reports false until it is set
        /// true, which clears bit 0.
        /// </summary>
        protected sealed override bool AllowNone
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return base.AllowNone;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                base.AllowNone = value;
            }
        }

        /// <summary>
        /// Reads bit 3 of the flag word inverted: a set bit means limits are not checked. A new
        /// instance has that bit clear, so it reports true.
        /// </summary>
        protected sealed override bool LimitsChecked
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return base.LimitsChecked;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                base.LimitsChecked = value;
            }
        }

        protected sealed override bool UseDashedLine
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return base.UseDashedLine;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                base.UseDashedLine = value;
            }
        }

        protected sealed override bool AllowArbitraryInput
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return base.AllowArbitraryInput;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                base.AllowArbitraryInput = value;
            }
        }

        public Point3d BasePoint
        {
            get
            {
                return this.mBasePoint;
            }
            set
            {
                this.mBasePoint = value;
            }
        }

    }
}
