/*
 * Settings for a distance prompt, built on the numeric options. The zero, negative and none checks
 * therefore come sealed from PromptNumericalOptions. It adds a double default value and a base
 * point paired with a UseBasePoint switch that both constructors leave false. Only2d and
 * UseDashedLine are sealed pass-throughs to bits 6 and 5 of the flag word.
 */
using NordaRia.Geometry;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace NordaRia.EditorInput
{
    public sealed class PromptDistanceOptions : PromptNumericalOptions
    {
        private bool mbUseBasePoint;
        private NordaRia.Geometry.Point3d mBasePoint;

        public PromptDistanceOptions(string messageAndKeywords, string globalKeywords) : base(messageAndKeywords, globalKeywords)
        {
            this.mbUseBasePoint = false;
        }

        public PromptDistanceOptions(string message) : base(message)
        {
            this.mbUseBasePoint = false;
        }

        /// <summary>
        /// Throws NullReferenceException when read before a default has been assigned.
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
        /// Bit 6 (0x40) is set when the option is on, unlike the Allow flags, so a new instance
        /// reports false.
        /// </summary>
        protected sealed override bool Only2d
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return base.Only2d;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                base.Only2d = value;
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
    }
}
