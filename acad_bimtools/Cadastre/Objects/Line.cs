/*
 * Maps an SVG line element's x1, y1, x2 and y2 attributes for XmlSerializer and returns both
 * endpoints as Points.
 */
namespace acad_bimtools.Cadastre.Objects
{
    using System.Xml.Serialization;

    public class Line
    {
        [XmlAttribute("x1")]
        public double X1 { get; set; }

        [XmlAttribute("y1")]
        public double Y1 { get; set; }

        [XmlAttribute("x2")]
        public double X2 { get; set; }

        [XmlAttribute("y2")]
        public double Y2 { get; set; }

        public Point GetPoint1() => new Point(X1, Y1);

        public Point GetPoint2() => new Point(X2, Y2);
    }
}
