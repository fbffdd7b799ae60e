namespace acad_bimtools
{
    public class TableColumn
    {
        /// <summary>
        /// Column index
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// Header text
        /// </summary>
        public string Header { get; set; }

        /// <summary>
        /// Name of attribute from block to display in column
        /// </summary>
        public string AttrName { get; set; }
    }
}
