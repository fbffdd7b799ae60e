/*
 * Holds the settings for an angle prompt, built on the flag word and default value shared through
 * PromptEditorOptions. It adds a double default value, an angle-base switch, and a base point with
 * its own enable switch. The flag overrides are sealed, so no subclass can change them, and they
 * only pass through to the base bit logic. The MarshalAs U1 attributes mark each boolean to cross
 * into native code as a single byte.
 */
using NordaRia.Geometry;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace NordaRia.EditorInput
{
    public sealed class PromptAngleOptions : PromptEditorOptions
    {
        private bool mbUseAngleBase;
        private bool mbUseBasePoint;
        private Point3d mBasePoint;

        public PromptAngleOptions(string messageAndKeywords, string globalKeywords) : base(messageAndKeywords, globalKeywords)
        {
            // Both constructors start with the angle base on and the base point off, so mBasePoint
            // is stored but flagged as unused until UseBasePoint is set.
            this.mbUseAngleBase = true;
            this.mbUseBasePoint = false;
        }

        public PromptAngleOptions(string message) : base(message)
        {
            this.mbUseAngleBase = true;
            this.mbUseBasePoint = false;
        }

        /// <summary>
        /// Reading before any default has been assigned throws NullReferenceException from
        /// DefaultValueWorker. Assigning throws FormatException once the options are read-only.
        /// </summary>
        public double DefaultValue
        {
            get
            {
                return (double)this.DefaultValueWorker;
            }
            set
            {
                this.DefaultValueWorker = value;
            }
        }

        /// <summary>
        /// The value lives in bit 1 of the flag word, which is set when zero is disallowed; sealing
        /// keeps that mapping fixed for this type.
        /// </summary>
        protected sealed override bool AllowZero
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return base.AllowZero;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                base.AllowZero = value;
            }
        }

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

        /// <summary>
        /// Reports true whenever a default value is stored. Setting false clears the stored
        /// default; setting true changes nothing by itself, so DefaultValue must be assigned.
        /// </summary>
        protected sealed override bool UseDefaultValue
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return base.UseDefaultValue;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                base.UseDefaultValue = value;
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

        public bool UseAngleBase
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.mbUseAngleBase;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.mbUseAngleBase = value;
            }
        }

        public bool UseBasePoint
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.mbUseBasePoint;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.mbUseBasePoint = value;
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
