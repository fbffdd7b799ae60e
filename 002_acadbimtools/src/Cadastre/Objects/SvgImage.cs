namespace acad_bimtools.Cadastre.Objects
{
    using System.IO;
    using System.Xml.Serialization;

    /// <summary>
    /// An "image" element; its href names a file that the package puts beside the SVG (the files folder).
    /// </summary>
    public class SvgImage : Transformed
    {
        [XmlAttribute("href")]
        public string Href { get; set; }

        [XmlAttribute("href", Namespace = "http://www.w3.org/1999/xlink")]
        public string XlinkHref { get; set; }

        [XmlAttribute("x")]
        public double X { get; set; }

        [XmlAttribute("y")]
        public double Y { get; set; }

        public string ImageFile => Href ?? XlinkHref;

        public string ImageFilePath => System.IO.Path.Combine(Settings.Instance.FilesDir, ImageFile ?? "");

        public bool ImageFilePathExists => !string.IsNullOrEmpty(ImageFile) && File.Exists(ImageFilePath);
    }
}
