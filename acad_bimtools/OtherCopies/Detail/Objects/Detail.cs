/*
 * Describes a detail as read from its XML file. The Layers list, stored as Layers/Layer elements,
 * limits which entities are imported.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace acad_bimtools.Detail.Objects
{
    public class Detail
    {
        public string Id { get; set; }
        public string Name { get; set; }
        [XmlArray("Layers")]
        [XmlArrayItem("Layer")]
        public List<string> Layers { get; set; }
    }
}
