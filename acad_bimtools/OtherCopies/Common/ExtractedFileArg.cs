/*
 * Carries the paths and settings for one extracted download as event arguments: main file,
 * optional XML, tool type, extra parameters and placement options.
 */
using MelroBex;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace acad_bimtools.Common
{
    public class ExtractedFileArg : EventArgs
    {
        public string DownloadFile { get; set; }
        public string XmlFile { get; set; }
        public AppToolType AppToolType { get; set; }
        //dodatecne parametry
        public NameValueCollection Parameters { get; set; }
        public IEnumerable<string> AdditionalFiles { get; set; }

        public Point2D TransformPoint { get; set; }
        public bool UpdateZoom { get; set; }
    }
}
