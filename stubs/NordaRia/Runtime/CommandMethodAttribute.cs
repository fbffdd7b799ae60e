// Stand-in for the CAD host (not rebuilt): marks a plug-in method as a command the host registers by its global name.
using System;

namespace NordaRia.Runtime
{
    [Flags]
    public enum CommandFlags
    {
        Modal = 0,
        Session = 2
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName) : this(globalName, CommandFlags.Modal)
        {
        }

        public CommandMethodAttribute(string globalName, CommandFlags flags)
        {
            GlobalName = globalName;
            Flags = flags;
        }

        public string GlobalName { get; }

        public CommandFlags Flags { get; }
    }
}
