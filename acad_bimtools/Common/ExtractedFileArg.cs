/*
 * Event data for an extracted download: the main file, an optional XML description, the tool type,
 * named parameters, extra files, a transform point and a zoom flag.
 */
namespace acad_bimtools.Common
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;

    public class ExtractedFileArg : EventArgs
    {
        public string DownloadFile { get; set; }

        public string XmlFile { get; set; }

        public AppToolType AppToolType { get; set; }

        public NameValueCollection Parameters { get; set; }

        public IEnumerable<string> AdditionalFiles { get; set; }

        public MelroBex.Point2D TransformPoint { get; set; }

        public bool UpdateZoom { get; set; }
    }
}
