/*
 * Event data for a finished download: the zip path, its tool type and its parameters.
 */
namespace acad_bimtools.Common
{
    using System;
    using System.Collections.Specialized;

    public class FileDownloadedArgs : EventArgs
    {
        public string DownloadedZip { get; set; }

        public AppToolType AppToolType { get; set; }

        public NameValueCollection Parameters { get; set; }
    }
}
