/*
 * Plain holder that ties a column position and heading to an attribute name.
 */
using System;

namespace acad_bimtools
{
    public class TableColumn
    {
        public int Index
        { get; set; }

        public String Header
        { get; set; }

        public String AttrName
        { get; set; }
    }
}
