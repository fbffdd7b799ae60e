/*
 * Holds the event arguments for a finished download: the zip path, tool type and extra parameters.
 */
using System;
using System.Collections.Specialized;

namespace acad_bimtools.Common
{
    public class FileDownloadedArgs : EventArgs
    {
        public string DownloadedZip { get; set; }
        public AppToolType AppToolType { get; set; }
        //dodatecne parametry
        public NameValueCollection Parameters { get; set; }
    }
}
