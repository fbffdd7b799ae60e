/*
 * Holds a column's index, header text and attribute name as plain settable properties.
 */
using System;

namespace acad_bimtools
{
    public class TableColumn
    {
        public int Index { get; set; }
        public string Header { get; set; }
        public string AttrName { get; set; }
    }
}
