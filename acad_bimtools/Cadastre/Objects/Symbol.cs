namespace acad_bimtools.Cadastre.Objects
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    /// <summary>
    /// A "symbol" element: the block definition named by its id, drawn in its own coordinates.
    /// </summary>
    public class Symbol
    {
        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlElement("desc")]
        public string Description { get; set; }

        [XmlElement("path")]
        public List<Path> Paths { get; set; } = new List<Path>();

        [XmlElement("circle")]
        public List<Circle> Circles { get; set; } = new List<Circle>();

        [XmlElement("line")]
        public List<Line> Lines { get; set; } = new List<Line>();
    }
}
