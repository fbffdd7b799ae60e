// Stand-in for the CAD host's drawing database (not rebuilt): entities with their geometry (polylines, lines, circles, texts, blocks, images, hatches).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NordaRia.Geometry;

namespace NordaRia.DatabaseServices
{
    public abstract class Curve : Entity
    {
        /// <summary>
        /// Curves that do not override this, Circle among them, report an area of 0 in this stub,
        /// whereas the host's Circle gives pi times the radius squared.
        /// </summary>
        public virtual double Area => 0;
    }

    public class Polyline : Curve
    {
        internal class Vertex
        {
            public Point2d Point;
            public double Bulge, StartWidth, EndWidth;
        }

        internal List<Vertex> vertices = new List<Vertex>();
        internal bool closed;
        internal double elevation;

        public int NumberOfVertices => vertices.Count;
        public bool Closed { get => closed; set => closed = value; }

        public void AddVertexAt(int index, Point2d pt, double bulge, double startWidth, double endWidth) =>
            vertices.Insert(index, new Vertex { Point = pt, Bulge = bulge, StartWidth = startWidth, EndWidth = endWidth });

        public Point2d GetPoint2dAt(int index) => vertices[index].Point;
        public Point3d GetPoint3dAt(int index) => new Point3d(vertices[index].Point.X, vertices[index].Point.Y, elevation);
        public void SetPointAt(int index, Point2d pt) => vertices[index].Point = pt;
        public void SetBulgeAt(int index, double bulge) => vertices[index].Bulge = bulge;

        /// <summary>Segments (start, end, bulge); the closing one only when closed.</summary>
        IEnumerable<(Point2d a, Point2d b, double bulge)> Segments(bool close)
        {
            int n = vertices.Count;
            for (int i = 0; i < (close ? n : n - 1); i++)
                yield return (vertices[i].Point, vertices[(i + 1) % n].Point, vertices[i].Bulge);
        }

        /// <summary>Enclosed area (as if closed by a straight segment), arcs of bulged segments included.</summary>
        public override double Area
        {
            get
            {
                double a = 0;
                int n = vertices.Count;
                for (int i = 0; i < n && n > 1; i++)
                {
                    Point2d p = vertices[i].Point, q = vertices[(i + 1) % n].Point;
                    double b = closed || i < n - 1 ? vertices[i].Bulge : 0, c = p.GetDistanceTo(q);
                    a += (p.X * q.Y - q.X * p.Y) / 2;
                    if (b == 0 || c == 0) continue;
                    double theta = 4 * Math.Atan(b), r = c / (2 * Math.Sin(theta / 2));
                    a += r * r / 2 * (theta - Math.Sin(theta));
                }
                return Math.Abs(a);
            }
        }

        public override Extents3d GeometricExtents
        {
            get
            {
                if (vertices.Count == 0) throw new InvalidOperationException("eNullExtents");
                var e = Extents3d.Of(GetPoint3dAt(0));
                foreach (var (a, b, bulge) in Segments(closed))
                    foreach (var p in ArcMath.SegmentPoints(a, b, bulge)) e.AddPoint(new Point3d(p.X, p.Y, elevation));
                return e;
            }
        }

        public override void TransformBy(Matrix3d m)
        {
            bool mirror = m[0, 0] * m[1, 1] - m[0, 1] * m[1, 0] < 0;
            foreach (var v in vertices)
            {
                var p = new Point3d(v.Point.X, v.Point.Y, elevation).TransformBy(m);
                v.Point = new Point2d(p.X, p.Y);
                if (mirror) v.Bulge = -v.Bulge;
            }
            elevation = new Point3d(0, 0, elevation).TransformBy(m).Z;
        }
    }

    internal static class ArcMath
    {
        /// <summary>End points of a segment and, for an arc, its extreme points along X and Y.</summary>
        public static IEnumerable<Point2d> SegmentPoints(Point2d a, Point2d b, double bulge)
        {
            yield return a;
            yield return b;
            double c = a.GetDistanceTo(b);
            if (bulge == 0 || c == 0) yield break;
            double theta = 4 * Math.Atan(bulge), r = c / (2 * Math.Sin(theta / 2));
            double mx = (a.X + b.X) / 2, my = (a.Y + b.Y) / 2, d = r * Math.Cos(theta / 2);
            double ux = -(b.Y - a.Y) / c, uy = (b.X - a.X) / c;
            var center = new Point2d(mx + ux * d, my + uy * d);
            double start = Math.Atan2(a.Y - center.Y, a.X - center.X), rad = Math.Abs(r);
            for (int k = 0; k < 4; k++)
            {
                double ang = k * Math.PI / 2, rel = theta > 0 ? Norm(ang - start) : Norm(start - ang);
                if (rel <= Math.Abs(theta)) yield return new Point2d(center.X + rad * Math.Cos(ang), center.Y + rad * Math.Sin(ang));
            }
        }

        static double Norm(double a) { a %= 2 * Math.PI; return a < 0 ? a + 2 * Math.PI : a; }
    }

    public class Line : Curve
    {
        internal Point3d start, end;

        public Point3d StartPoint { get => start; set => start = value; }
        public Point3d EndPoint { get => end; set => end = value; }
        public override Extents3d GeometricExtents => Extents3d.Of(start, end);
        public override void TransformBy(Matrix3d m) { start = start.TransformBy(m); end = end.TransformBy(m); }
    }

    public class Circle : Curve
    {
        internal Point3d center;
        internal double radius;
        internal Vector3d normal = Vector3d.ZAxis;

        public Point3d Center { get => center; set => center = value; }
        public double Radius { get => radius; set => radius = value; }
        public Vector3d Normal { get => normal; set => normal = value; }
        /// <summary>
        /// The box is taken in the XY plane about the centre, so a Circle whose Normal is tilted
        /// gets the same extents here, while the host takes the tilted circle's real bounds.
        /// </summary>
        public override Extents3d GeometricExtents =>
            Extents3d.Of(center - new Vector3d(radius, radius, 0), center + new Vector3d(radius, radius, 0));
        /// <summary>
        /// Only the centre and the radius change here, and the normal keeps its value, unlike the
        /// host, which also carries the circle's normal through the matrix.
        /// </summary>
        public override void TransformBy(Matrix3d m) { center = center.TransformBy(m); radius *= m.ScaleFactor; }
    }

    public class DBText : Entity
    {
        internal string textString = "";
        internal Point3d position, alignmentPoint;
        internal double height = 2.5, widthFactor = 1, rotation;
        internal ObjectId textStyleId;
        internal AttachmentPoint justify = AttachmentPoint.BaseLeft;

        public virtual string TextString { get => textString; set => textString = value ?? ""; }
        public Point3d Position { get => position; set => position = value; }
        public Point3d AlignmentPoint { get => alignmentPoint; set => alignmentPoint = value; }
        public double Height { get => height; set => height = value; }
        public double WidthFactor { get => widthFactor; set => widthFactor = value; }
        public double Rotation { get => rotation; set => rotation = value; }
        public ObjectId TextStyleId { get => textStyleId; set => textStyleId = value; }
        public AttachmentPoint Justify { get => justify; set => justify = value; }
        public bool IsDefaultAlignment => justify == AttachmentPoint.BaseLeft;

        public override void SetDatabaseDefaults(Database db)
        {
            base.SetDatabaseDefaults(db);
            if (db != null) textStyleId = db.header.textstyle;
        }

        /// <summary>Estimated width: no font engine here, a character is 0.6 of the height wide.</summary>
        double Width => TextString.Length * height * 0.6 * widthFactor;

        /// <summary>Offset of the insertion point from the alignment point, before rotation.</summary>
        (double dx, double dy) Offset()
        {
            int j = (int)justify - 1, col = j % 3, row = j / 3;
            return (-col * Width / 2, new[] { -height, -height / 2, 0.3 * height, 0 }[row]);
        }

        /// <summary>Puts the insertion point where the justification about the alignment point places the text.</summary>
        public void AdjustAlignment(Database db)
        {
            if (IsDefaultAlignment) return;
            var (dx, dy) = Offset();
            double c = Math.Cos(rotation), s = Math.Sin(rotation);
            position = new Point3d(alignmentPoint.X + dx * c - dy * s, alignmentPoint.Y + dx * s + dy * c, alignmentPoint.Z);
        }

        public override Extents3d GeometricExtents
        {
            get
            {
                double c = Math.Cos(rotation), s = Math.Sin(rotation), w = Width;
                Point3d P(double x, double y) => new Point3d(position.X + x * c - y * s, position.Y + x * s + y * c, position.Z);
                return Extents3d.Of(P(0, 0), P(w, 0), P(w, height), P(0, height));
            }
        }

        public override void TransformBy(Matrix3d m)
        {
            position = position.TransformBy(m);
            alignmentPoint = alignmentPoint.TransformBy(m);
            rotation += m.ZAngle;
            height *= m.ScaleFactor;
        }
    }

    public class AttributeDefinition : DBText
    {
        internal string tag = "", prompt = "";
        internal bool constant, lockPositionInBlock, verifiable, preset, invisible;

        public string Tag { get => tag; set => tag = value; }
        public string Prompt { get => prompt; set => prompt = value; }
        public bool Constant { get => constant; set => constant = value; }
        public bool LockPositionInBlock { get => lockPositionInBlock; set => lockPositionInBlock = value; }
        public bool Verifiable { get => verifiable; set => verifiable = value; }
        public bool Preset { get => preset; set => preset = value; }
        public bool Invisible { get => invisible; set => invisible = value; }
    }

    public class AttributeReference : DBText
    {
        internal string tag = "";
        internal bool invisible;
        internal ObjectId fieldId;

        public string Tag { get => tag; set => tag = value; }
        public bool Invisible { get => invisible; set => invisible = value; }
        public bool HasFields => fieldId.IsValid;
        public ObjectId GetField() => fieldId;

        public override string TextString
        {
            get => fieldId.Slot?.Obj is Field f ? f.Evaluated() : textString;
            set { textString = value ?? ""; fieldId = ObjectId.Null; }
        }

        public ObjectId SetField(Field field)
        {
            if (db == null) throw new InvalidOperationException("eNoDatabase");
            fieldId = field.db == null ? db.AddObject(field, id) : field.id;
            return fieldId;
        }

        internal override IEnumerable<ObjectId> OwnedIds() => fieldId.IsNull ? base.OwnedIds() : base.OwnedIds().Concat(new[] { fieldId });

        /// <summary>Takes the definition's properties, placed by the block reference's transform.</summary>
        public void SetAttributeFromBlock(AttributeDefinition def, Matrix3d blockTransform)
        {
            tag = def.tag; invisible = def.invisible; TextString = def.TextString;
            height = def.height * blockTransform.ScaleFactor; widthFactor = def.widthFactor;
            rotation = def.rotation + blockTransform.ZAngle; justify = def.justify; textStyleId = def.textStyleId;
            position = def.position.TransformBy(blockTransform);
            alignmentPoint = def.alignmentPoint.TransformBy(blockTransform);
            layerId = def.layerId; color = def.color; lineWeight = def.lineWeight; visible = def.visible;
        }
    }

    public class BlockReference : Entity
    {
        internal ObjectId btrId;
        internal Point3d position;
        internal double rotation;
        internal Scale3d scale = new Scale3d(1);
        internal List<ObjectId> attributes = new List<ObjectId>();
        [NonSerialized] internal List<AttributeReference> pending = new List<AttributeReference>();

        public BlockReference() { }
        public BlockReference(Point3d position, ObjectId blockTableRecord) { this.position = position; btrId = blockTableRecord; }

        public Point3d Position { get => position; set => position = value; }
        public double Rotation { get => rotation; set => rotation = value; }
        public Scale3d ScaleFactors { get => scale; set => scale = value; }
        public ObjectId BlockTableRecord { get => btrId; set => btrId = value; }
        public string Name => (btrId.Slot?.Obj as BlockTableRecord)?.Name;
        /// <summary>
        /// Fixed at 1 in this stub, whereas the host's value follows the conversion between the
        /// block's insertion units and the drawing's units.
        /// </summary>
        public double UnitFactor => 1.0;
        public AttributeCollection AttributeCollection => new AttributeCollection(this);

        public Matrix3d BlockTransform
        {
            get
            {
                var origin = (btrId.Slot?.Obj as BlockTableRecord)?.origin ?? Point3d.Origin;
                return Matrix3d.Displacement(position.GetAsVector()) * Matrix3d.Rotation(rotation, Vector3d.ZAxis, Point3d.Origin)
                    * Matrix3d.Scaling(scale.X, scale.Y, scale.Z, Point3d.Origin) * Matrix3d.Displacement(-origin.GetAsVector());
            }
        }

        internal override void OnAdded()
        {
            foreach (var a in pending) attributes.Add(db.AddObject(a, id));
            pending.Clear();
        }

        internal override IEnumerable<ObjectId> OwnedIds() => base.OwnedIds().Concat(attributes);

        public override Extents3d GeometricExtents
        {
            get
            {
                Extents3d? e = null;
                var btr = btrId.Slot?.Obj as BlockTableRecord;
                var m = BlockTransform;
                foreach (var id in (IEnumerable<ObjectId>)btr ?? new ObjectId[0])
                {
                    if (!(id.Slot.Obj is Entity ent) || ent is AttributeDefinition) continue;
                    Extents3d x;
                    try { x = ent.GeometricExtents; } catch (InvalidOperationException) { continue; }
                    var corners = new[] { x.MinPoint, x.MaxPoint, new Point3d(x.MinPoint.X, x.MaxPoint.Y, 0), new Point3d(x.MaxPoint.X, x.MinPoint.Y, 0) }
                        .Select(p => p.TransformBy(m)).ToArray();
                    var t = Extents3d.Of(corners);
                    if (e == null) e = t; else { var u = e.Value; u.AddExtents(t); e = u; }
                }
                foreach (var id in attributes)
                    if (id.Slot?.Obj is AttributeReference a && !a.erased && !a.invisible && a.TextString.Length > 0)
                    { var t = a.GeometricExtents; if (e == null) e = t; else { var u = e.Value; u.AddExtents(t); e = u; } }
                return e ?? throw new InvalidOperationException("eNullExtents");
            }
        }

        public override void TransformBy(Matrix3d m)
        {
            position = position.TransformBy(m);
            rotation += m.ZAngle;
            double f = m.ScaleFactor;
            scale = new Scale3d(scale.X * f, scale.Y * f, scale.Z * f);
            foreach (var id in attributes) (id.Slot?.Obj as Entity)?.TransformBy(m);
        }
    }

    public class AttributeCollection : IEnumerable<ObjectId>
    {
        readonly BlockReference owner;

        internal AttributeCollection(BlockReference owner) { this.owner = owner; }
        public int Count => owner.attributes.Count(a => a.IsValid && !a.IsErased) + owner.pending.Count;

        public ObjectId AppendAttribute(AttributeReference attribute)
        {
            if (owner.db == null) { owner.pending.Add(attribute); return ObjectId.Null; }
            var id = attribute.db == null ? owner.db.AddObject(attribute, owner.id) : attribute.id;
            owner.attributes.Add(id);
            return id;
        }

        public IEnumerator<ObjectId> GetEnumerator() => owner.attributes.Where(a => a.IsValid && !a.IsErased).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class RasterImageDef : DBObject
    {
        internal string sourceFileName = "";
        internal int width, height;
        internal bool loaded;

        public string SourceFileName { get => sourceFileName; set => sourceFileName = value; }

        /// <summary>Reads the image's size in pixels (a relative path is taken from the drawing's folder).</summary>
        public void Load()
        {
            string path = sourceFileName.Replace('\\', Path.DirectorySeparatorChar);
            if (!Path.IsPathRooted(path))
            {
                string dwg = db?.Filename;
                string dir = string.IsNullOrEmpty(dwg) ? Environment.CurrentDirectory : Path.GetDirectoryName(Path.GetFullPath(dwg));
                path = Path.Combine(dir, path);
            }
            if (!File.Exists(path)) throw new FileNotFoundException("eFileNotFound", path);
            using (var img = System.Drawing.Image.FromFile(path)) { width = img.Width; height = img.Height; }
            loaded = true;
        }

        public static ObjectId GetImageDictionary(Database db) => db.NamedDictionary("ACAD_IMAGE_DICT", false);
        public static ObjectId CreateImageDictionary(Database db) => db.NamedDictionary("ACAD_IMAGE_DICT", true);
    }

    public class RasterImage : Entity
    {
        internal ObjectId imageDefId;
        internal bool imageTransparency;
        internal Point3d origin;
        internal Vector3d u = Vector3d.XAxis, v = new Vector3d(0, 1, 0);

        public ObjectId ImageDefId { get => imageDefId; set => imageDefId = value; }
        public bool ImageTransparency { get => imageTransparency; set => imageTransparency = value; }
        public double ImageWidth => (imageDefId.Slot?.Obj as RasterImageDef)?.width ?? 0;
        public double ImageHeight => (imageDefId.Slot?.Obj as RasterImageDef)?.height ?? 0;
        public CoordinateSystem3d Orientation { get => new CoordinateSystem3d(origin, u, v); set { origin = value.Origin; u = value.Xaxis; v = value.Yaxis; } }
        public void AssociateRasterDef(RasterImageDef imageDef) => imageDefId = imageDef.id;
        /// <summary>
        /// The body is empty in this stub, so turning reactors on or off changes nothing here,
        /// unlike the host's call, which switches the raster image reactors.
        /// </summary>
        public static void EnableReactors(bool enable) { }
        public override Extents3d GeometricExtents => Extents3d.Of(origin, origin + u, origin + v, origin + u + v);

        public override void TransformBy(Matrix3d m)
        {
            origin = origin.TransformBy(m);
            u = u.TransformBy(m);
            v = v.TransformBy(m);
        }
    }

    /// <summary>A hatch of a pattern by name; the pattern's .pat file must be in the roamable Support folder or on the support path.</summary>
    public class Hatch : Entity
    {
        internal string patternName = "";
        internal double patternScale = 1;
        internal List<ObjectId> loops = new List<ObjectId>();

        public string PatternName => patternName;
        public double PatternScale { get => patternScale; set => patternScale = value; }

        /// <summary>
        /// The patternType argument is ignored in this stub: every name is searched for as its own
        /// .pat file on the support path.
        /// </summary>
        public void SetHatchPattern(HatchPatternType patternType, string name)
        {
            string roamable = Path.Combine(ApplicationServices.Application.GetSystemVariable("ROAMABLEROOTPREFIX").ToString(), "Support");
            string supportPath = ((GcadVbaLib.GcadApplication)ApplicationServices.Application.AcadApplication).Preferences.Files.SupportPath;
            if (!(roamable + ";" + supportPath).Split(';').Any(dir => dir.Length > 0 && File.Exists(Path.Combine(dir, name + ".pat"))))
                throw new ArgumentException("eInvalidInput: no hatch pattern " + name + " (" + name + ".pat is not on the support path)");
            patternName = name;
        }

        /// <summary>
        /// The loop type is dropped and the boundary ids are only appended to one list, so this
        /// stub keeps no separate loops and makes no boundary check, unlike the host's hatch.
        /// </summary>
        public void AppendLoop(HatchLoopTypes loopType, ObjectIdCollection boundary) => loops.AddRange(boundary);
    }
}
