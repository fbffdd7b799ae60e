namespace acad_bimtools.Sandwich.Objects
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    /// <summary>
    /// Deserialized from the sandwich XML: &lt;Sandwich Name=".."&gt; with &lt;Layer Material=".." Thickness="mm" Pattern=".."/&gt;
    /// items, outermost first. Pattern names a hatch pattern of a .pat file of the same name.
    /// </summary>
    [XmlRoot("Sandwich")]
    public class Sandwich
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlElement("Layer")]
        public List<Layer> Layers { get; set; }
    }

    public class Layer
    {
        [XmlAttribute]
        public string Material { get; set; }

        [XmlAttribute]
        public double Thickness { get; set; }

        [XmlAttribute]
        public string Pattern { get; set; }
    }
}
