// Stand-in for the CAD host (not rebuilt): the host's own commands a user needs to make input and see results.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using NordaRia.ApplicationServices;
using NordaRia.DatabaseServices;
using NordaRia.EditorInput;
using NordaRia.Geometry;
using NordaRia.Internal;
using Application = NordaRia.ApplicationServices.Application;

namespace NordaRiaHost
{
    internal static class HostCommands
    {
        private static Document Doc => Application.DocumentManager.MdiActiveDocument;

        internal static void Register()
        {
            HostConsole.AddCommand("PLINE", Pline);
            HostConsole.AddCommand("VERTEX", Vertex);
            HostConsole.AddCommand("OPEN", Open);
            HostConsole.AddCommand("SAVE", () => Save(Doc.Name));
            HostConsole.AddCommand("SAVEAS", SaveAs);
            HostConsole.AddCommand("ZOOM", Zoom);
            HostConsole.AddCommand("LIST", List);
            HostConsole.AddCommand("QUIT", Program.Quit);
        }

        private static string F(double v) => v.ToString("0.####", CultureInfo.InvariantCulture);

        private static void Pline()
        {
            Editor ed = Doc.Editor;
            List<Point3d> points = new List<Point3d>();
            while (true)
            {
                PromptPointResult r = ed.GetPoint(points.Count == 0 ? "\nStart point: " : "\nNext point or <Enter> to end: ");
                if (r.Status == PromptStatus.Cancel)
                    return;
                if (r.Status != PromptStatus.OK)
                    break;
                points.Add(r.Value);
            }
            if (points.Count < 2)
            {
                ed.WriteMessage("\nA polyline needs two points.\n");
                return;
            }
            PromptResult close = ed.GetString(new PromptStringOptions("\nC to close, or <Enter>: "));
            if (close.Status == PromptStatus.Cancel)
                return;
            Database db = Doc.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                BlockTableRecord space = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
                Polyline pl = new Polyline();
                for (int i = 0; i < points.Count; i++)
                    pl.AddVertexAt(i, new Point2d(points[i].X, points[i].Y), 0, 0, 0);
                pl.Closed = close.Status == PromptStatus.OK && close.StringResult.Equals("C", StringComparison.OrdinalIgnoreCase);
                space.AppendEntity(pl);
                tr.AddNewlyCreatedDBObject(pl, true);
                tr.Commit();
                ed.WriteMessage("\nPolyline " + pl.Handle + " drawn.\n");
            }
        }

        private static void Vertex()
        {
            Editor ed = Doc.Editor;
            PromptEntityOptions peo = new PromptEntityOptions("\nPolyline (handle): ");
            peo.SetRejectMessage("\nNot a polyline.");
            peo.AddAllowedClass(typeof(Polyline), true);
            PromptEntityResult per = ed.GetEntity(peo);
            if (per.Status != PromptStatus.OK)
                return;
            PromptResult index = ed.GetString(new PromptStringOptions("\nVertex index: "));
            int i;
            if (index.Status != PromptStatus.OK || !int.TryParse(index.StringResult, out i))
                return;
            PromptPointResult point = ed.GetPoint("\nNew point: ");
            if (point.Status != PromptStatus.OK)
                return;
            Database db = Doc.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                Polyline pl = (Polyline)tr.GetObject(per.ObjectId, OpenMode.ForWrite);
                if (i < 0 || i >= pl.NumberOfVertices)
                {
                    ed.WriteMessage("\nNo vertex " + i + ".\n");
                    return;
                }
                pl.SetPointAt(i, new Point2d(point.Value.X, point.Value.Y));
                tr.Commit();
                ed.WriteMessage("\nVertex " + i + " of " + pl.Handle + " moved; area " + F(pl.Area) + ".\n");
            }
        }

        private static string AskPath(string message)
        {
            PromptResult r = Doc.Editor.GetString(new PromptStringOptions(message) { AllowSpaces = true });
            return r.Status == PromptStatus.OK ? r.StringResult : null;
        }

        private static void Open()
        {
            string path = AskPath("\nDrawing to open: ");
            if (path == null)
                return;
            if (!File.Exists(path))
            {
                Doc.Editor.WriteMessage("\nNo drawing " + path + ".\n");
                return;
            }
            Application.DocumentManager.Open(Path.GetFullPath(path));
            Doc.Editor.WriteMessage("\nOpened " + Doc.Name + ".\n");
        }

        private static void SaveAs()
        {
            string path = AskPath("\nSave drawing as: ");
            if (path == null)
                return;
            Save(Path.GetFullPath(path));
            Doc.Name = Path.GetFullPath(path);
        }

        private static void Save(string path)
        {
            Doc.Database.SaveAs(path, DwgVersion.Current);
            Doc.Editor.WriteMessage("\nSaved " + path + ".\n");
        }

        /// <summary>Zoom extents (what the plug-in queues); the stand-in shows the extents it would fill the window with.</summary>
        private static void Zoom()
        {
            PromptResult r = Doc.Editor.GetString(new PromptStringOptions("\nZoom [All/Extents]: "));
            if (r.Status != PromptStatus.OK)
                return;
            string option = r.StringResult.TrimStart('_').ToUpperInvariant();
            if (option != "E" && option != "A" && option != "EXTENTS" && option != "ALL")
            {
                Doc.Editor.WriteMessage("\nOnly All and Extents are known.\n");
                return;
            }
            double[] box = { double.MaxValue, double.MaxValue, double.MinValue, double.MinValue };
            ForEachEntity(e =>
            {
                try
                {
                    Extents3d ext = e.GeometricExtents;
                    box[0] = Math.Min(box[0], ext.MinPoint.X);
                    box[1] = Math.Min(box[1], ext.MinPoint.Y);
                    box[2] = Math.Max(box[2], ext.MaxPoint.X);
                    box[3] = Math.Max(box[3], ext.MaxPoint.Y);
                }
                catch (Exception)
                {
                }
            });
            Doc.Editor.WriteMessage(box[0] > box[2] ? "\nNothing to zoom to.\n"
                : "\nZoom extents: (" + F(box[0]) + "," + F(box[1]) + ") - (" + F(box[2]) + "," + F(box[3]) + ")\n");
        }

        private static void List()
        {
            ForEachEntity(e => Doc.Editor.WriteMessage(e.Handle + "  " + e.GetType().Name + "  layer " + e.Layer + Describe(e) + "\n"));
        }

        private static string Describe(Entity e)
        {
            Polyline pl = e as Polyline;
            if (pl != null)
                return "  " + pl.NumberOfVertices + " vertices" + (pl.Closed ? ", closed" : "") + ", area " + F(pl.Area) + "  "
                    + string.Join(" ", Enumerable.Range(0, pl.NumberOfVertices).Select(i => F(pl.GetPoint2dAt(i).X) + "," + F(pl.GetPoint2dAt(i).Y)));
            if (e is DBText)
                return "  \"" + ((DBText)e).TextString + "\" at " + ((DBText)e).Position;
            if (e is Line)
                return "  " + ((Line)e).StartPoint + " - " + ((Line)e).EndPoint;
            if (e is Hatch)
                return "  pattern " + ((Hatch)e).PatternName;
            Table tb = e as Table;
            if (tb != null)
                return "  " + tb.Rows.Count + " x " + tb.Columns.Count + string.Concat(Enumerable.Range(0, tb.Rows.Count).Select(r =>
                    "\n    " + string.Join(" | ", Enumerable.Range(0, tb.Columns.Count).Select(c => tb.Cells[r, c].TextString))));
            BlockReference br = e as BlockReference;
            if (br == null)
                return "";
            string text = "  " + br.Name + " at " + br.Position;
            foreach (ObjectId id in br.AttributeCollection)
            {
                AttributeReference ar = (AttributeReference)id.GetObject(OpenMode.ForRead);
                text += "  " + ar.Tag + "=" + ar.TextString;
            }
            return text;
        }

        private static void ForEachEntity(Action<Entity> action)
        {
            Database db = Doc.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                BlockTableRecord space = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForRead);
                foreach (ObjectId id in space)
                {
                    Entity e = tr.GetObject(id, OpenMode.ForRead) as Entity;
                    if (e != null)
                        action(e);
                }
                tr.Commit();
            }
        }
    }
}
