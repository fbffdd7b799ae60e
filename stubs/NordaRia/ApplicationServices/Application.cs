// Stand-in for the CAD host (not rebuilt): the application object of the host's managed API.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using GcadVbaLib;
using NordaRia.Internal;

namespace NordaRia.ApplicationServices
{
    /// <summary>Not static: Module1 (NordaRia/) holds the application object in a GC handle.</summary>
    public sealed partial class Application
    {
        private Application()
        {
        }

        private static readonly DocumentCollection documentManager = new DocumentCollection();
        private static readonly GcadApplication acadApplication = new GcadApplication();
        private static Windows.Window mainWindow;
        private static readonly Dictionary<string, object> systemVariables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
        {
            { "ROAMABLEROOTPREFIX", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "NordaRia", "R1") }
        };

        public static DocumentCollection DocumentManager => documentManager;

        public static Version Version { get; } = new Version(24, 1, 0, 0);

        public static object AcadApplication => acadApplication;

        public static object Preferences => acadApplication.Preferences;

        public static Windows.Window MainWindow => mainWindow ?? (mainWindow = new Windows.Window(HostWindow.Form.Handle));

        public static object GetSystemVariable(string name)
        {
            object value;
            if (!systemVariables.TryGetValue(name, out value))
                throw new ArgumentException("Unknown system variable " + name);
            return value;
        }

        /// <summary>Registers the menu group named by the root element's Name attribute of the .cuix file.</summary>
        public static bool LoadPartialMenu(string fileName)
        {
            try
            {
                XmlDocument xml = new XmlDocument();
                xml.Load(fileName);
                string name = xml.DocumentElement.GetAttribute("Name");
                if (name.Length == 0)
                    return false;
                acadApplication.MenuGroups.Load(name);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static DialogResult ShowModalDialog(IntPtr owner, Form formToShow)
        {
            return formToShow.ShowDialog(Control.FromHandle(owner) ?? HostWindow.Form);
        }

        public static void ShowAlertDialog(string message)
        {
            HostConsole.Write("\n** " + message + " **\n");
        }
    }
}
