/*
 * Maps an SVG group element for XmlSerializer: its styling attributes plus one list per child
 * element kind, with nested groups forming a tree. Every list starts empty, so a group without a
 * given child kind yields an empty list rather than null.
 */
namespace acad_bimtools.Cadastre.Objects
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    /// <summary>
    /// A "g" element: its layer (data-layer; null inherits the parent's), layer colour data-color "r,g,b",
    /// layer line weight data-lineweight (LineWeight value, default ByLineWeightDefault) and text style
    /// data-textstyle with font-size, font-weight="bold", font-style="italic".
    /// </summary>
    public class Group : Transformed
    {
        [XmlAttribute("data-layer")]
        public string Layer { get; set; }

        [XmlAttribute("data-color")]
        public string Color { get; set; }

        /// <summary>
        /// When data-lineweight is absent, XmlSerializer does not set the property and this
        /// initializer's value stays.
        /// </summary>
        [XmlAttribute("data-lineweight")]
        public int LineWeight { get; set; } = -3;

        [XmlAttribute("data-textstyle")]
        public string TextStyle { get; set; }

        [XmlAttribute("font-size")]
        public double FontSize { get; set; }

        [XmlAttribute("font-weight")]
        public string FontWeight { get; set; }

        [XmlAttribute("font-style")]
        public string FontStyle { get; set; }

        /// <summary>
        /// Exact, case-sensitive match, so "Bold" or "700" give false; IsItalic works the same way.
        /// </summary>
        public bool IsBold => FontWeight == "bold";

        public bool IsItalic => FontStyle == "italic";

        /// <summary>
        /// With [XmlElement] and no wrapper, each direct "g" child becomes one entry here, in
        /// document order; the lists below follow the same pattern for their element names.
        /// </summary>
        [XmlElement("g")]
        public List<Group> Groups { get; set; } = new List<Group>();

        [XmlElement("path")]
        public List<Path> Paths { get; set; } = new List<Path>();

        [XmlElement("line")]
        public List<Line> Lines { get; set; } = new List<Line>();

        [XmlElement("text")]
        public List<Label> Labels { get; set; } = new List<Label>();

        [XmlElement("symbol")]
        public List<Symbol> Symbols { get; set; } = new List<Symbol>();

        [XmlElement("use")]
        public List<Use> Uses { get; set; } = new List<Use>();

        [XmlElement("image")]
        public List<SvgImage> Images { get; set; } = new List<SvgImage>();
    }
}
