/*
 * Maps an SVG circle's cx, cy and r attributes to properties and returns the centre as a Point.
 */
namespace acad_bimtools.Cadastre.Objects
{
    using System.Xml.Serialization;

    public class Circle
    {
        [XmlAttribute("cx")]
        public double Cx { get; set; }

        [XmlAttribute("cy")]
        public double Cy { get; set; }

        [XmlAttribute("r")]
        public double R { get; set; }

        public Point GetCenter() => new Point(Cx, Cy);
    }
}
