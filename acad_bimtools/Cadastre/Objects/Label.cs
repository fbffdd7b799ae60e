/*
 * Maps an SVG text element for XmlSerializer: its position, font size, anchors and character
 * content. The dominant-baseline keyword is reduced to one of three vertical anchors.
 */
namespace acad_bimtools.Cadastre.Objects
{
    using System.Xml.Serialization;

    /// <summary>
    /// A "text" element. HorizontalAnchor is text-anchor (start, middle, end); VerticalAnchor comes from
    /// dominant-baseline: middle/central give "middle", hanging/text-before-edge "hanging", else "baseline".
    /// </summary>
    public class Label : Transformed
    {
        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlAttribute("x")]
        public double X { get; set; }

        [XmlAttribute("y")]
        public double Y { get; set; }

        [XmlAttribute("font-size")]
        public double FontSize { get; set; }

        /// <summary>
        /// Kept as "start" when the element has no text-anchor attribute.
        /// </summary>
        [XmlAttribute("text-anchor")]
        public string HorizontalAnchor { get; set; } = "start";

        [XmlAttribute("dominant-baseline")]
        public string Baseline { get; set; }

        [XmlText]
        public string Text { get; set; }

        public string VerticalAnchor
        {
            get
            {
                // A null Baseline (attribute absent) takes the default branch, as does any
                // unlisted keyword such as "alphabetic", so both give "baseline".
                switch (Baseline)
                {
                    case "middle":
                    case "central":
                        return "middle";
                    case "hanging":
                    case "text-before-edge":
                        return "hanging";
                    default:
                        return "baseline";
                }
            }
        }
    }
}
