// Stand-in for the CAD host (not rebuilt): the host's COM automation objects (application, preferences, menu groups).
using System;
using System.Collections;
using System.Collections.Generic;
using NordaRia.Internal;

namespace GcadVbaLib
{
    public class GcadApplication
    {
        public GcadPreferences Preferences { get; } = new GcadPreferences();

        public GcadMenuGroups MenuGroups { get; } = new GcadMenuGroups();

        /// <summary>Refreshes the host's menus and toolbars; the stand-in shows none.</summary>
        public void Update()
        {
        }
    }

    public class GcadPreferences
    {
        public GcadPreferencesFiles Files { get; } = new GcadPreferencesFiles();

        public GcadPreferencesDisplay Display { get; } = new GcadPreferencesDisplay();
    }

    public class GcadPreferencesFiles
    {
        public string SupportPath { get; set; } = "";
    }

    public class GcadPreferencesDisplay
    {
        public uint TextWinTextColor { get; set; } = 0xFFFFFF;
    }

    public class GcadMenuGroups : IEnumerable
    {
        private readonly List<GcadMenuGroup> groups = new List<GcadMenuGroup>();

        internal void Load(string name)
        {
            groups.Add(new GcadMenuGroup(this, name));
            HostConsole.Write("Menu group " + name + " loaded.\n");
        }

        internal void Unload(GcadMenuGroup group)
        {
            if (groups.Remove(group))
                HostConsole.Write("Menu group " + group.Name + " unloaded.\n");
        }

        /// <summary>Enumerates a copy, so a group can unload itself in the loop.</summary>
        public IEnumerator GetEnumerator()
        {
            return groups.ToArray().GetEnumerator();
        }
    }

    public class GcadMenuGroup
    {
        private readonly GcadMenuGroups owner;

        internal GcadMenuGroup(GcadMenuGroups owner, string name)
        {
            this.owner = owner;
            Name = name;
        }

        public string Name { get; }

        public void Unload()
        {
            owner.Unload(this);
        }
    }
}
