// Stand-in for the CAD host's drawing database (not rebuilt): tables, table styles and fields.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using NordaRia.Geometry;

namespace NordaRia.DatabaseServices
{
    public class Table : Entity
    {
        internal class CellData
        {
            public string Text = "";
            public Field Field;
            public CellAlignment Alignment = CellAlignment.TopLeft;
            public ObjectId TextStyleId;
            public double TextHeight;
        }

        internal class RowData { public double Height; public bool MergeAll = true; public List<CellData> Cells = new List<CellData>(); }
        internal class ColumnData { public double Width; }

        internal List<RowData> rows = new List<RowData>();
        internal List<ColumnData> columns = new List<ColumnData>();
        internal ObjectId tableStyle;
        internal Point3d position;

        public ObjectId TableStyle { get => tableStyle; set => tableStyle = value; }
        public Point3d Position { get => position; set => position = value; }
        public RowCollection Rows => new RowCollection(this);
        public ColumnCollection Columns => new ColumnCollection(this);
        public CellRange Cells => new CellRange(this);

        public void InsertColumns(int col, double width, int nCols)
        {
            for (int i = 0; i < nCols; i++)
            {
                columns.Insert(col, new ColumnData { Width = width });
                foreach (var r in rows) r.Cells.Insert(col, new CellData());
            }
        }

        public void InsertRows(int row, double height, int nRows)
        {
            for (int i = 0; i < nRows; i++)
                rows.Insert(row, new RowData { Height = height, Cells = columns.Select(c => new CellData()).ToList() });
        }

        /// <summary>Re-evaluates the fields in the cells.</summary>
        public void UpdateDataLink(UpdateDirection dir, UpdateOption option) => GenerateLayout();
        /// <summary>
        /// The only work here is evaluating each cell's field. In the host, GenerateLayout also
        /// recomputes the table's rows, columns and text layout.
        /// </summary>
        public void GenerateLayout() { foreach (var c in rows.SelectMany(r => r.Cells)) c.Field?.Evaluate(); }

        /// <summary>
        /// The box runs right and down from Position by the sums of the column widths and row
        /// heights, with no rotation or cell margins taken into account.
        /// </summary>
        public override Extents3d GeometricExtents =>
            rows.Count == 0 || columns.Count == 0 ? throw new InvalidOperationException("eNullExtents")
            : Extents3d.Of(position, new Point3d(position.X + columns.Sum(c => c.Width), position.Y - rows.Sum(r => r.Height), position.Z));

        /// <summary>
        /// Only the insertion point is moved in this stub. Any rotation or scale in the matrix is
        /// dropped, so row heights and column widths keep their values, unlike the host's table.
        /// </summary>
        public override void TransformBy(Matrix3d m) => position = position.TransformBy(m);
    }

    public class Cell
    {
        readonly Table.CellData d;
        internal Cell(Table.CellData data) { d = data; }

        /// <summary>The text; a field code (%&lt;\AcObjProp ...&gt;%) shows its evaluated value.</summary>
        public string TextString
        {
            get => d.Field != null ? d.Field.Evaluated() : d.Text;
            set
            {
                d.Text = value ?? "";
                d.Field = d.Text.Contains("%<\\AcObjProp") ? new Field(d.Text) : null;
                d.Field?.Evaluate();
            }
        }

        public CellAlignment? Alignment { get => d.Alignment; set { if (value.HasValue) d.Alignment = value.Value; } }
        public ObjectId? TextStyleId { get => d.TextStyleId; set => d.TextStyleId = value ?? ObjectId.Null; }
        public double? TextHeight { get => d.TextHeight; set => d.TextHeight = value ?? 0; }
        public string GetFieldCode() => d.Field?.GetFieldCode() ?? d.Text;
    }

    public class CellRange
    {
        readonly Table t;
        internal CellRange(Table t) { this.t = t; }
        public Cell this[int row, int column] => new Cell(t.rows[row].Cells[column]);
    }

    public class Row
    {
        readonly Table.RowData r;
        internal Row(Table.RowData r) { this.r = r; }
        public double Height { get => r.Height; set => r.Height = value; }
        public bool IsMergeAllEnabled { get => r.MergeAll; set => r.MergeAll = value; }
        public double? TextHeight { get => r.Cells.FirstOrDefault()?.TextHeight; set { foreach (var c in r.Cells) c.TextHeight = value ?? 0; } }
        public CellAlignment? Alignment { get => r.Cells.FirstOrDefault()?.Alignment; set { foreach (var c in r.Cells) if (value.HasValue) c.Alignment = value.Value; } }
    }

    public class Column
    {
        readonly Table.ColumnData c;
        internal Column(Table.ColumnData c) { this.c = c; }
        public double Width { get => c.Width; set => c.Width = value; }
    }

    public class RowCollection
    {
        readonly Table t;
        internal RowCollection(Table t) { this.t = t; }
        public int Count => t.rows.Count;
        public Row this[int index] => new Row(t.rows[index]);
    }

    public class ColumnCollection
    {
        readonly Table t;
        internal ColumnCollection(Table t) { this.t = t; }
        public int Count => t.columns.Count;
        public Column this[int index] => new Column(t.columns[index]);
    }

    public class TableStyle : DBObject
    {
        internal string name = "";
        internal double horizontalCellMargin, verticalCellMargin;

        public string Name { get => name; set => name = value; }
        public double HorizontalCellMargin { get => horizontalCellMargin; set => horizontalCellMargin = value; }
        public double VerticalCellMargin { get => verticalCellMargin; set => verticalCellMargin = value; }

        public ObjectId PostTableStyleToDatabase(Database database, string styleName)
        {
            name = styleName;
            var dict = (DBDictionary)database.TableStyleDictionaryId.Slot.Obj;
            return dict.SetAt(styleName, this);
        }
    }

    /// <summary>
    /// A field: %&lt;\AcObjProp[.16.2] Object(%&lt;\_ObjId N&gt;%).Property [\f "format"]&gt;% evaluates to the property of the
    /// object whose OldIdPtr is N; the format's %prN (precision), %ct8[factor], %ps[prefix,suffix] and %dsN (decimal separator) apply.
    /// The objects are kept as ids, so the field survives saving, reading and cloning.
    /// </summary>
    public class Field : DBObject
    {
        static readonly Regex objIdRx = new Regex(@"%<\\_ObjId (\d+)>%");
        static readonly Regex propRx = new Regex(@"%<\\AcObjProp(?:\.[\d.]+)? Object\(%<\\_ObjId #(\d+)>%\)\.(\w+)(?: \\f ""([^""]*)"")?>%");
        internal string template = "";
        internal List<ObjectId> objects = new List<ObjectId>();
        internal string value = "";

        public Field() { }
        public Field(string fieldCode)
        {
            objects.Clear();
            template = objIdRx.Replace(fieldCode ?? "", m =>
            {
                objects.Add(new ObjectId(new IntPtr(long.Parse(m.Groups[1].Value))));
                return "%<\\_ObjId #" + (objects.Count - 1) + ">%";
            });
        }

        public string GetFieldCode() => Regex.Replace(template, @"%<\\_ObjId #(\d+)>%",
            m => "%<\\_ObjId " + objects[int.Parse(m.Groups[1].Value)].OldIdPtr + ">%");

        public void Evaluate() => value = propRx.Replace(template, m => Property(objects[int.Parse(m.Groups[1].Value)], m.Groups[2].Value, m.Groups[3].Value));
        internal string Evaluated() { Evaluate(); return value; }
        public string Value => value;
        public override string ToString() => value;

        static string Property(ObjectId id, string name, string format)
        {
            var obj = id.Slot?.Obj;
            // This stub reads the property's value by reflection, so any public property name on
            // the object's class resolves.
            var v = obj == null || obj.erased ? null : obj.GetType().GetProperty(name)?.GetValue(obj);
            if (v == null) return "####";
            if (!(v is double d)) return v.ToString();
            var ct = Regex.Match(format, @"%ct8\[([^\]]*)\]");
            if (ct.Success) d *= double.Parse(ct.Groups[1].Value, CultureInfo.InvariantCulture);
            var pr = Regex.Match(format, @"%pr(\d+)");
            string s = d.ToString("F" + (pr.Success ? pr.Groups[1].Value : "4"), CultureInfo.InvariantCulture);
            var ds = Regex.Match(format, @"%ds(\d+)");
            if (ds.Success) s = s.Replace('.', (char)int.Parse(ds.Groups[1].Value));
            var ps = Regex.Match(format, @"%ps\[([^,\]]*),([^\]]*)\]");
            return ps.Success ? ps.Groups[1].Value + s + ps.Groups[2].Value : s;
        }
    }
}
