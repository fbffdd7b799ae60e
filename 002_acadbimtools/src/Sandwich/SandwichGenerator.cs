namespace acad_bimtools.Sandwich
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using acad_bimtools.Common;
    using acad_bimtools.Common.Generator;
    using acad_bimtools.Utils;
    using MelroBex;
    using TalriTor.Common;
    using NordaRia.ApplicationServices;
    using NordaRia.Colors;
    using NordaRia.DatabaseServices;
    using NordaRia.Geometry;

    /// <summary>
    /// Draws the sandwich of the package's XML as a block: one rectangle per layer, stacked downwards
    /// from the origin, filled with the lines of its hatch pattern (read from the .pat file in the
    /// support folder), the name above and one label per layer below as attributes; the user places it.
    /// Sizes follow the settings' scale: 1 mm on paper is Scale drawing units (thicknesses are real mm).
    /// </summary>
    public class SandwichGenerator : BaseGenerator
    {
        private const int MAX_PATTERN_LINES = 5000;

        public SandwichGenerator(ExtractedFileArg fileArgs)
            : base(fileArgs)
        {
        }

        public override void Generate(Document targetDoc, ProgressForm pf = null, Point2D transformPoint = default(Point2D))
        {
            if (fileArgs.XmlFile == null)
                throw new FileNotFoundException("\n" + string.Format(LocalizationManager.GetString("ErrFileNameNotFound"), "*.xml"));

            Objects.Sandwich sandwich = XmlParser.DeserializeElement<Objects.Sandwich>(fileArgs.XmlFile);
            List<Objects.Layer> layers = sandwich.Layers ?? new List<Objects.Layer>();
            Properties.Settings settings = Properties.Settings.Default;
            double scale = settings.Scale;

            ObjectId layerId = CreateLayer(targetDoc, "BT_sandwich", Color.FromColorIndex(ColorMethod.ByLayer, 7), LineWeight.LineWeight025);
            ObjectId textStyleId = styleManager.CreateTextStyle(targetDoc, $"BT_{scale}", scale * 3, settings.Font, false, false, settings.WidthFactor, 0);
            string blockName = $"BT_{Regex.Replace(sandwich.Name ?? "sandwich", "[<>/\\\\\":;?*|,=`]", "_")}_{scale}";

            using (Transaction tx = targetDoc.Database.TransactionManager.StartTransaction())
            {
                BlockTable bt = tx.GetObject(targetDoc.Database.BlockTableId, OpenMode.ForRead) as BlockTable;
                BlockTableRecord btr;
                if (bt.Has(blockName))
                {
                    btr = tx.GetObject(bt[blockName], OpenMode.ForRead) as BlockTableRecord;
                }
                else
                {
                    btr = new BlockTableRecord();
                    btr.Name = blockName;
                    bt.UpgradeOpen();
                    bt.Add(btr);
                    tx.AddNewlyCreatedDBObject(btr, true);
                    BuildBlock(btr, tx, sandwich.Name, layers, layerId, textStyleId, settings);
                }

                // A cancelled placement aborts the transaction, so a new block goes with it.
                if (new BlockManager().JigBlockWithAttributes(btr, tx, targetDoc, textStyleId))
                {
                    tx.Commit();
                }
            }
        }

        private void BuildBlock(BlockTableRecord btr, Transaction tx, string name, List<Objects.Layer> layers, ObjectId layerId, ObjectId textStyleId, Properties.Settings settings)
        {
            double scale = settings.Scale;
            double length = scale * 20;
            double top = 0;
            foreach (Objects.Layer layer in layers)
            {
                double bottom = top - layer.Thickness;
                Polyline rect = new Polyline();
                rect.AddVertexAt(0, new Point2d(0, top), 0, 0, 0);
                rect.AddVertexAt(1, new Point2d(length, top), 0, 0, 0);
                rect.AddVertexAt(2, new Point2d(length, bottom), 0, 0, 0);
                rect.AddVertexAt(3, new Point2d(0, bottom), 0, 0, 0);
                rect.Closed = true;
                AddEntity(btr, tx, rect, layerId);

                foreach (Line line in GetPatternLines(layer.Pattern, 0, bottom, length, top, scale))
                {
                    AddEntity(btr, tx, line, layerId);
                }
                top = bottom;
            }

            BlockManager blockManager = new BlockManager();
            double total = layers.Sum(x => x.Thickness);
            blockManager.CreateAttribute(btr, new Point3d(length / 2, scale * 4, 0), new BlockAttribute
            {
                Tag = "NAZEV_SENDVICE",
                Prompt = name,
                Text = $"{name} ({total} mm)",
                TextHeight = scale * 3,
                WidthFactor = settings.WidthFactor
            }, layerId, textStyleId);

            for (int i = 0; i < layers.Count; i++)
            {
                blockManager.CreateAttribute(btr, new Point3d(length / 2, -total - scale * 5 * (i + 1), 0), new BlockAttribute
                {
                    Tag = "VRSTVA_" + (i + 1),
                    Prompt = layers[i].Material,
                    Text = $"{i + 1}. {layers[i].Material} {layers[i].Thickness} mm",
                    TextHeight = scale * 3,
                    WidthFactor = settings.WidthFactor
                }, layerId, textStyleId);
            }
        }

        private static void AddEntity(BlockTableRecord btr, Transaction tx, Entity entity, ObjectId layerId)
        {
            entity.LayerId = layerId;
            btr.AppendEntity(entity);
            tx.AddNewlyCreatedDBObject(entity, true);
        }

        /// <summary>
        /// The lines of the named pattern (its line families: angle, origin, offset, dashes) clipped to
        /// the rectangle; pattern units are paper mm. None when the .pat file or the pattern is missing.
        /// </summary>
        private static List<Line> GetPatternLines(string pattern, double x0, double y0, double x1, double y1, double scale)
        {
            List<Line> result = new List<Line>();
            string file = string.IsNullOrEmpty(pattern) ? null : Path.Combine(Settings.Instance.HatchDir, pattern + ".pat");
            if (file == null || !File.Exists(file))
                return result;

            bool inPattern = false;
            foreach (string raw in File.ReadAllLines(file))
            {
                string row = raw.Split(';')[0].Trim();
                if (row.StartsWith("*"))
                {
                    inPattern = row.Substring(1).Split(',')[0].Trim().Equals(pattern, StringComparison.OrdinalIgnoreCase);
                    continue;
                }
                if (!inPattern || row.Length == 0)
                    continue;

                double[] v = row.Split(',').Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray();
                if (v.Length < 5)
                    continue;

                double a = v[0] * Math.PI / 180, ux = Math.Cos(a), uy = Math.Sin(a);
                double ox = v[1] * scale, oy = v[2] * scale, dx = v[3] * scale, dy = v[4] * scale;
                double[] dashes = v.Skip(5).Select(d => d * scale).ToArray();
                if (Math.Abs(dy) < 1e-9)
                    continue;

                // Line k passes through origin + k * (dx along, dy across the direction).
                double o = -ox * uy + oy * ux;
                double[] across = new[] { -x0 * uy + y0 * ux, -x1 * uy + y0 * ux, -x0 * uy + y1 * ux, -x1 * uy + y1 * ux };
                double k0 = (across.Min() - o) / dy, k1 = (across.Max() - o) / dy;
                long kMin = (long)Math.Ceiling(Math.Min(k0, k1)), kMax = (long)Math.Floor(Math.Max(k0, k1));
                if (kMax - kMin > MAX_PATTERN_LINES)
                    continue;

                for (long k = kMin; k <= kMax; k++)
                {
                    double bx = ox + k * (dx * ux - dy * uy), by = oy + k * (dx * uy + dy * ux);
                    double tMin = double.NegativeInfinity, tMax = double.PositiveInfinity;
                    if (!Clip(bx, ux, x0, x1, ref tMin, ref tMax) || !Clip(by, uy, y0, y1, ref tMin, ref tMax) || tMax - tMin < 1e-9)
                        continue;

                    double period = dashes.Sum(d => Math.Abs(d));
                    if (dashes.Length == 0 || period < 1e-9)
                    {
                        result.Add(NewLine(bx, by, ux, uy, tMin, tMax));
                        continue;
                    }

                    for (double t = Math.Floor(tMin / period) * period; t < tMax && result.Count < MAX_PATTERN_LINES * 10;)
                    {
                        foreach (double d in dashes)
                        {
                            double s = Math.Max(t, tMin), e = Math.Min(t + Math.Abs(d), tMax);
                            if (d > 0 && e - s > 1e-9)
                                result.Add(NewLine(bx, by, ux, uy, s, e));
                            t += Math.Abs(d);
                        }
                    }
                }
            }
            return result;
        }

        private static Line NewLine(double bx, double by, double ux, double uy, double t0, double t1)
        {
            Line line = new Line();
            line.StartPoint = new Point3d(bx + t0 * ux, by + t0 * uy, 0);
            line.EndPoint = new Point3d(bx + t1 * ux, by + t1 * uy, 0);
            return line;
        }

        // Narrows [tMin, tMax] of p + t * u to lo <= p <= hi on one axis; false when the line misses it.
        private static bool Clip(double p, double u, double lo, double hi, ref double tMin, ref double tMax)
        {
            if (Math.Abs(u) < 1e-12)
                return p >= lo && p <= hi;
            double t1 = (lo - p) / u, t2 = (hi - p) / u;
            tMin = Math.Max(tMin, Math.Min(t1, t2));
            tMax = Math.Min(tMax, Math.Max(t1, t2));
            return tMin < tMax;
        }
    }
}
