namespace acad_bimtools.Cadastre.Objects
{
    using System;
    using System.Text.RegularExpressions;
    using System.Xml.Serialization;

    /// <summary>
    /// An element with an SVG "transform" (translate, rotate in degrees, scale); each part is read once.
    /// </summary>
    public abstract class Transformed
    {
        [XmlAttribute("transform")]
        public string Transform { get; set; }

        /// <summary>Null when the transform has no translate.</summary>
        public Point GetTranslation()
        {
            var a = GetArguments("translate");
            return a == null ? null : new Point(a[0], a.Length > 1 ? a[1] : 0);
        }

        /// <summary>Radians, counter-clockwise in the y-up drawing; 0 when there is no rotate.</summary>
        public double GetRotation()
        {
            var a = GetArguments("rotate");
            return a == null ? 0 : a[0] * Math.PI / 180;
        }

        /// <summary>Null when the transform has no scale; one argument scales both axes.</summary>
        public Point GetScale()
        {
            var a = GetArguments("scale");
            return a == null ? null : new Point(a[0], a.Length > 1 ? a[1] : a[0]);
        }

        private double[] GetArguments(string name)
        {
            var m = Transform == null ? null : Regex.Match(Transform, name + @"\s*\(([^)]*)\)");
            return m == null || !m.Success ? null : Point.ParseNumbers(m.Groups[1].Value);
        }
    }

    /// <summary>
    /// An element placed at x,y that names another by href or xlink:href.
    /// </summary>
    public abstract class Placed : Transformed
    {
        [XmlAttribute("href")]
        public string Href { get; set; }

        [XmlAttribute("href", Namespace = "http://www.w3.org/1999/xlink")]
        public string XlinkHref { get; set; }

        [XmlAttribute("x")]
        public double X { get; set; }

        [XmlAttribute("y")]
        public double Y { get; set; }
    }
}
