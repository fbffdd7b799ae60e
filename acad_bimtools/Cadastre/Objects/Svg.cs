namespace acad_bimtools.Cadastre.Objects
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    /// <summary>
    /// The cadastre map: plain SVG read in drawing coordinates (y up, so arcs with sweep-flag 1 turn
    /// counter-clockwise). data-units: drawing units per SVG unit (1 metres, 1000 millimetres);
    /// data-origin "x,y": the SVG point placed at the drawing's 0,0.
    /// </summary>
    [XmlRoot("svg", Namespace = Namespace)]
    public class Svg
    {
        public const string Namespace = "http://www.w3.org/2000/svg";

        [XmlAttribute("data-units")]
        public double Units { get; set; }

        [XmlAttribute("data-origin")]
        public string Origin { get; set; }

        [XmlElement("g")]
        public List<Group> Groups { get; set; } = new List<Group>();

        /// <summary>A new point each call (callers shift it).</summary>
        public Point GetOrigin()
        {
            var a = Origin == null ? new double[] { 0, 0 } : Point.ParseNumbers(Origin);
            return new Point(a[0], a[1]);
        }
    }
}
