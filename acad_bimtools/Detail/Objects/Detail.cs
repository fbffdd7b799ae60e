/*
 * XML description of a detail whose Layer entries under Layers limit which layers DetailGenerator
 * imports.
 */
namespace acad_bimtools.Detail.Objects
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    public class Detail
    {
        public string Id { get; set; }
        public string Name { get; set; }

        [XmlArray("Layers"), XmlArrayItem("Layer")]
        public List<string> Layers { get; set; }
    }
}
