namespace acad_bimtools.PluginUpdater
{
    /// <summary>
    /// An installed plug-in as its PackageContents.xml (ApplicationPackage element) describes it.
    /// </summary>
    public class Plugin
    {
        public string AppVersion { get; set; }
        public string AutodeskProduct { get; set; }
        public string Author { get; set; }
        public string Name { get; set; }
        public string ProductCode { get; set; }
        public string UpgradeCode { get; set; }
        public string XmlFile { get; set; }
    }
}
