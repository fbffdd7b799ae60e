namespace acad_bimtools.Cadastre.Objects
{
    using System.Xml.Serialization;

    /// <summary>
    /// A "use" element: a reference to the symbol "#id" (href or xlink:href) at x,y moved by its translate.
    /// </summary>
    public class Use : Transformed
    {
        [XmlAttribute("href")]
        public string Href { get; set; }

        [XmlAttribute("href", Namespace = "http://www.w3.org/1999/xlink")]
        public string XlinkHref { get; set; }

        [XmlAttribute("x")]
        public double X { get; set; }

        [XmlAttribute("y")]
        public double Y { get; set; }

        public string GetSymbolId() => (Href ?? XlinkHref ?? "").TrimStart('#');

        public Point GetPosition()
        {
            var t = GetTranslation() ?? new Point(0, 0);
            return new Point(t.X + X, t.Y + Y);
        }
    }
}
