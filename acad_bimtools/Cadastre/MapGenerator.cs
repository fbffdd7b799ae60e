/*
 * Converts a parsed SVG map into drawing entities. Generate reads the file named by SvgFromVfkFile
 * or fileArgs.DownloadFile and, when a target document is given, walks the group tree twice. The
 * first walk (PreprocessGroup) places raster images, counts elements for the progress bar, and
 * records layer and text style ids in two dictionaries keyed by the groups' names. The second walk
 * (ProcessGroup) reads those dictionaries while adding polylines, lines, texts, symbol blocks and
 * block references to model space, all inside one transaction. Coordinates are shifted by the SVG
 * origin and scaled by the unit factor, except inside symbol blocks, whose references carry the
 * factor as their scale.
 */
using MelroBex;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using NordaRia.ApplicationServices;
using NordaRia.Colors;
using NordaRia.DatabaseServices;
using NordaRia.Geometry;
using TalriTor.Common;
using acad_bimtools.Common.Generator;
using acad_bimtools.Common;

namespace acad_bimtools.Cadastre
{
    /// <summary>
    /// Generator for cadastral map drawings; layer and text style creation come from BaseGenerator
    /// through CreateLayer and styleManager.
    /// </summary>
    public class MapGenerator : BaseGenerator
    {
        /// <summary>
        /// When set, Generate reads this path instead of the one already on fileArgs.
        /// </summary>
        public string SvgFromVfkFile { get; set; }
        /// <summary>
        /// Starts true and becomes false only when the SVG fails to deserialize; ShowMessage
        /// reports only while it is true.
        /// </summary>
        private bool isGenerated = true;

        public MapGenerator(ExtractedFileArg fileArgs) : base(fileArgs) { }

        /// <summary>
        /// Stores one Int64 value under name in the entity's extension dictionary, using the
        /// caller's transaction, so entId must already be in the database (ProcessGroup calls it
        /// right after AppendEntity). If the key already exists, nothing is written and the earlier
        /// value stays. For example, a parcel polyline whose path Id is "1234" gets an Xrecord
        /// "parcel" holding 1234.
        /// </summary>
        public void AddExtensionDict(Transaction tx, string name, ObjectId entId, long value)
        {
            var dbObj = tx.GetObject(entId, OpenMode.ForRead);
            if (dbObj.ExtensionDictionary == ObjectId.Null)
            {
                // The object is opened for read, so it is upgraded only long enough to create the
                // dictionary and then returned to read mode.
                dbObj.UpgradeOpen();
                dbObj.CreateExtensionDictionary();
                dbObj.DowngradeOpen();
            }
            // At this point an extension dictionary exists, either found or created just above.
            var extDict = tx.GetObject(dbObj.ExtensionDictionary, OpenMode.ForRead) as DBDictionary;
            if (!extDict.Contains(name))
            {
                using (Xrecord xRecord = new Xrecord())
                {
                    // The dictionary is opened for write only when a new record is actually added.
                    extDict.UpgradeOpen();
                    using (ResultBuffer dataRB = new ResultBuffer())
                    {
                        dataRB.Add(new TypedValue((int)DxfCode.Int64, value));
                        xRecord.Data = dataRB;
                        extDict.SetAt(name, xRecord);
                        // The new Xrecord must be registered with the transaction after SetAt so
                        // that it is committed together with the entity.
                        tx.AddNewlyCreatedDBObject(xRecord, true);
                    }
                }
            }
        }

        /// <summary>
        /// Reads back a value written by AddExtensionDict. It locks the document, opens its own
        /// transaction, and returns the first TypedValue in the Xrecord whose type code equals
        /// dxfCode. It returns null when the entity has no extension dictionary, the key is
        /// missing, or no value has that code. The transaction is only read from and is never
        /// committed.
        /// </summary>
        public object GetExtensionDict(Document doc, string name, ObjectId entId, DxfCode dxfCode)
        {
            object ret = null;

            using (doc.LockDocument())
            {
                using (Transaction tx = doc.Database.TransactionManager.StartTransaction())
                {
                    var dbObj = tx.GetObject(entId, OpenMode.ForRead);
                    if (dbObj.ExtensionDictionary != ObjectId.Null)
                    {
                        var extDict = tx.GetObject(dbObj.ExtensionDictionary, OpenMode.ForRead) as DBDictionary;
                        if (extDict.Contains(name))
                        {
                            var xId = extDict.GetAt(name);
                            var xRecord = tx.GetObject(xId, OpenMode.ForRead) as Xrecord;
                            var rb = xRecord.Data;
                            // Only the first value with a matching code is returned; any later
                            // values with the same code are ignored.
                            foreach (var t in rb)
                            {
                                if (t.TypeCode == (short)dxfCode)
                                {
                                    ret = t.Value;
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Runs the two passes in order. PreprocessGroup must finish first because ProcessGroup
        /// indexes layerDefinitions and textStyleDefinitions directly, and an unregistered key
        /// throws KeyNotFoundException. transformPoint shifts the SVG origin before any coordinate
        /// is converted.
        /// </summary>
        public override void Generate(Document targetDoc, ProgressForm pf = null, MelroBex.Point2D transformPoint = default(MelroBex.Point2D))
        {
            var settings = Properties.Settings.Default;

            // This writes to fileArgs itself, so later reads of fileArgs.DownloadFile also see the
            // replacement path.
            if (SvgFromVfkFile != null)
            {
                fileArgs.DownloadFile = SvgFromVfkFile;
            }

            Objects.Svg svg = XmlParser.DeserializeElement<Objects.Svg>(fileArgs.DownloadFile);
            // A parse failure ends generation with isGenerated false, so ShowMessage stays silent.
            if (svg == null)
            {
                isGenerated = false;
                return;
            }

            // With no target document the SVG is parsed but nothing is drawn, and generation still
            // counts as successful.
            if (targetDoc != null)
            {
                // The unit factor multiplies every converted coordinate, text height and block
                // scale; a Units value of 0 is treated as 1 so that geometry does not collapse to
                // the origin.
                double multiply = svg.Units;
                if (multiply == 0)
                {
                    multiply = 1;
                }

                var svgOrigin = svg.GetOrigin();
                // The shift is applied only when both origin coordinates differ from the negated
                // transform coordinates. For example, origin (100,200) with transformPoint (10,20)
                // becomes (90,180).
                if (svgOrigin.X != -transformPoint.X && svgOrigin.Y != -transformPoint.Y)
                {
                    svgOrigin.X -= transformPoint.X;
                    svgOrigin.Y -= transformPoint.Y;
                }

                // Shared by both passes: layer name maps to (layer id, colour), and text style
                // name without suffix maps to style id.
                var layerDefinitions = new Dictionary<string, KeyValuePair<ObjectId, Color>>();
                var textStyleDefinitions = new Dictionary<string, ObjectId>();
                // Filled by PreprocessGroup with the number of paths, labels, symbols, uses and
                // lines across all groups, and used as the progress maximum.
                var elementCount = 0;
                foreach (var group in svg.Groups)
                {
                    PreprocessGroup(group, svgOrigin, multiply, targetDoc, ref elementCount, layerDefinitions, textStyleDefinitions, settings);
                }

                pf?.SetMaximum(elementCount);
                if (pf != null) pf.Format = LocalizationManager.GetString("GenProgress", '\n');

                using (Transaction tx = targetDoc.Database.TransactionManager.StartTransaction())
                {
                    // The block table is opened for read; ProcessGroup upgrades it itself when it
                    // has to add a symbol definition.
                    using (BlockTable bt = tx.GetObject(targetDoc.Database.BlockTableId, OpenMode.ForRead) as BlockTable)
                    {
                        BlockTableRecord modelSpace = tx.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                        using (modelSpace)
                        {
                            foreach (var group in svg.Groups)
                            {
                                ProcessGroup(group, svgOrigin, multiply, targetDoc, ref elementCount, layerDefinitions, textStyleDefinitions,
                                            settings, modelSpace, tx, bt, pf);
                            }
                            // Every group is written in this single transaction, which is
                            // committed once after the last top-level group.
                            tx.Commit();
                        }
                    }
                }
            }

            // Reached both after drawing and when there was no target document.
            isGenerated = true;
        }

        /// <summary>
        /// Adds one group's content to model space, handling child groups first and then the
        /// group's own paths, lines, labels, symbol definitions and symbol uses. Because children
        /// come first, a use can refer to a symbol defined in a subgroup or an earlier group, but
        /// not one defined in a later sibling. elementCount is passed through but not changed here.
        /// </summary>
        private void ProcessGroup(Objects.Group group, Objects.Point svgOrigin, double multiply, Document targetDoc, ref int elementCount,
                            Dictionary<string, KeyValuePair<ObjectId, Color>> layerDefinitions, Dictionary<string, ObjectId> textStyleDefinitions,
                            Properties.Settings settings, BlockTableRecord modelSpace, Transaction tx, BlockTable bt, ProgressForm pf)
        {
            // Only these two layer names mark entities whose path or label Id is stored as a
            // parcel number.
            bool hasParcelId = (group.Layer == "BT_text_parcel" || group.Layer == "BT_hranice_parcel");
            var layerId = targetDoc.Database.Clayer;
            Color clr = null;
            if (!string.IsNullOrEmpty(group.Layer))
            {
                // The lookup relies on PreprocessGroup having registered every non-empty layer
                // name. A group with no layer falls back to the drawing's current layer and a null
                // colour.
                layerId = layerDefinitions[group.Layer].Key;
                clr = layerDefinitions[group.Layer].Value;
            }

            var textStyleId = ObjectId.Null;
            if (!string.IsNullOrEmpty(group.TextStyle))
            {
                // Like layers, text styles are looked up by the group's unsuffixed style name, as
                // PreprocessGroup registered them.
                textStyleId = textStyleDefinitions[group.TextStyle];
            }

            foreach (var gr in group.Groups)
            {
                if (gr.Layer == null) // inherit layer from parent group
                {
                    // The child object itself is changed, and before the recursion, so the child's
                    // layer lookup uses the parent's already registered key.
                    gr.Layer = group.Layer;
                }

                ProcessGroup(gr, svgOrigin, multiply, targetDoc, ref elementCount, layerDefinitions, textStyleDefinitions, settings, modelSpace, tx, bt, pf);
            }

            foreach (var path in group.Paths)
            {
                // Paths are drawn only through their sub-paths, so a path that yields no sub-paths
                // adds no polyline here but still advances the progress bar once.
                var subPaths = path.GetSubPaths().ToList();
                if (subPaths.Count > 0) // path contains separated paths
                {
                    foreach (var subPath in subPaths)
                    {
                        CreateAndAddPolyline(group, subPath, clr, svgOrigin, multiply, layerId, modelSpace, tx, targetDoc, hasParcelId);
                    }
                }

                pf?.Increment(1);
            }

            foreach (var svgLine in group.Lines)
            {
                // The caller owns the new Line and disposes it after the database has taken it.
                using (var line = GetLine(svgLine, svgOrigin, multiply, layerId))
                {
                    modelSpace.AppendEntity(line);
                    tx.AddNewlyCreatedDBObject(line, true);
                }
            }

            // One try covers all labels of the group. An exception, such as long.Parse on a
            // non-numeric parcel Id, ends the label loop for this group only; symbols and uses
            // below are still processed.
            try
            {
                foreach (var label in group.Labels)
                {
                    if (!String.IsNullOrEmpty(label.Text))
                    {
                        var db = targetDoc.Database;
                        using (var txt = new DBText())
                        {
                            // Defaults are applied first so that the explicit style, height, layer
                            // and position set below override them.
                            txt.SetDatabaseDefaults(db);
                            txt.TextString = label.Text;
                            if (textStyleId != ObjectId.Null)
                            {
                                txt.TextStyleId = textStyleId;
                            }

                            // Text height scales with the unit factor: a FontSize of 2.5 with
                            // multiply 1000 gives a height of 2500.
                            txt.Height = label.FontSize * multiply;
                            txt.WidthFactor = settings.WidthFactor;
                            txt.LayerId = layerId;
                            // Same transform as GetTransformedPoint3d: label (105,210), origin
                            // (100,200) and multiply 1 give (5,10).
                            txt.Position = new Point3d((label.X - svgOrigin.X) * multiply,
                                                       (label.Y - svgOrigin.Y) * multiply,
                                                       0);
                            txt.Justify = GetAttachmentPoint(label);
                            if (!txt.IsDefaultAlignment) // set alignment point only when text alignment is not set to Left/Base (default)
                            {
                                txt.AlignmentPoint = new Point3d((label.X - svgOrigin.X) * multiply,
                                                                 (label.Y - svgOrigin.Y) * multiply,
                                                                 0);
                            }
                            txt.Rotation = label.GetRotation();
                            // AdjustAlignment recomputes the text geometry from the justification,
                            // alignment point and rotation set above, so it must run after all of
                            // them.
                            txt.AdjustAlignment(db);

                            // The id from AppendEntity is needed because AddExtensionDict opens
                            // the entity through the transaction, which works only once the entity
                            // is in the database.
                            var txtId = modelSpace.AppendEntity(txt);
                            tx.AddNewlyCreatedDBObject(txt, true);
                            if (hasParcelId && label.Id != null)
                            {
                                AddExtensionDict(tx, "parcel", txtId, long.Parse(label.Id, CultureInfo.InvariantCulture));
                            }
                            pf?.Increment(1);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.StackTrace);
            }

            // Symbol geometry is built in block-local coordinates, with no origin shift and a
            // factor of 1; the unit factor is applied later as the scale of each BlockReference.
            var origin = new Objects.Point() { X = 0, Y = 0 };
            var mult = 1d;
            foreach (var symbol in group.Symbols)
            {
                ObjectId blkId = ObjectId.Null;
                // A block with the symbol's id that already exists, whether in the drawing or
                // defined by an earlier group, is reused as is, and this symbol's geometry is not
                // added to it.
                if (bt.Has(symbol.Id))
                {
                    blkId = bt[symbol.Id];
                }
                else // insert symbol definition into symbol table
                {
                    using (BlockTableRecord blk = new BlockTableRecord())
                    {
                        blk.Name = symbol.Id;
                        blk.Comments = symbol.Description;
                        blk.Units = UnitsValue.Undefined;
                        // The block table was opened for read by Generate and must be writable
                        // before Add.
                        bt.UpgradeOpen();
                        bt.Add(blk);
                        // The new record is added to the table and the transaction before entities
                        // are appended to it, so it has an owner when they are added.
                        tx.AddNewlyCreatedDBObject(blk, true);

                        // Add paths to the block definition
                        if (symbol.Paths != null)
                        {
                            foreach (var path in symbol.Paths)
                            {
                                var subPaths = path.GetSubPaths().ToList();
                                if (subPaths.Count > 0) // path contains separated paths
                                {
                                    foreach (var subPath in subPaths)
                                    {
                                        // Block contents use the group's layer and never carry
                                        // parcel Xrecords, because hasParcelId is passed as false.
                                        CreateAndAddPolyline(group, subPath, clr, origin, mult, layerId, blk, tx, targetDoc, false);
                                    }
                                }
                                else CreateAndAddPolyline(group, path, clr, origin, mult, layerId, blk, tx, targetDoc, false);
                            }
                        }

                        // Add circles to the block definition
                        if (symbol.Circles != null)
                        {
                            foreach (var circle in symbol.Circles)
                            {
                                // GetCircle keeps the radius unscaled, which matches the factor of
                                // 1 used for block contents.
                                using (var ncircle = GetCircle(circle, origin, mult, layerId))
                                {
                                    blk.AppendEntity(ncircle);
                                    tx.AddNewlyCreatedDBObject(ncircle, true);
                                }
                            }
                        }

                        // Add lines to the block definition
                        if (symbol.Lines != null)
                        {
                            foreach (var line in symbol.Lines)
                            {
                                using (var nline = GetLine(line, origin, mult, layerId))
                                {
                                    blk.AppendEntity(nline);
                                    tx.AddNewlyCreatedDBObject(nline, true);
                                }
                            }
                        }
                    }
                }
                // Each symbol advances progress once, whether its block was created or reused.
                pf?.Increment(1);
            }

            foreach (var use in group.Uses)
            {
                // Uses whose symbol id has no block are skipped but still counted in the progress
                // bar.
                if (bt.Has(use.GetSymbolId()))
                {
                    using (var blkRef = new BlockReference(GetTransformedPoint3d(use.GetPosition(), svgOrigin, multiply), bt[use.GetSymbolId()]))
                    {
                        blkRef.LayerId = layerId;
                        blkRef.Rotation = use.GetRotation();
                        // X and Y are scaled by the unit factor because the block contents are
                        // unscaled; Z stays 1.
                        blkRef.ScaleFactors = new Scale3d(multiply, multiply, 1);
                        modelSpace.AppendEntity(blkRef);
                        tx.AddNewlyCreatedDBObject(blkRef, true);
                    }
                }
                pf?.Increment(1);
            }
        }

        /// <summary>
        /// First pass over a group tree, children first. It places the group's existing raster
        /// images immediately, each in its own transaction, adds the group's direct element counts
        /// to elementCount, and registers a layer and a text style for the group. For each name,
        /// the first group to register it keeps its entry in the dictionary.
        /// </summary>
        private void PreprocessGroup(Objects.Group group, Objects.Point svgOrigin, double multiply, Document targetDoc, ref int elementCount, Dictionary<string, KeyValuePair<ObjectId, Color>> layerDefinitions, Dictionary<string, ObjectId> textStyleDefinitions, Properties.Settings settings)
        {
            foreach (var gr in group.Groups)
            {
                PreprocessGroup(gr, svgOrigin, multiply, targetDoc, ref elementCount, layerDefinitions, textStyleDefinitions, settings);
            }

            if (group.Images.Count > 0)
            {
                foreach (var image in group.Images)
                {
                    if (image.ImageFilePathExists)
                    {
                        // Image failures are reported to the active document's command line and do
                        // not stop the pass.
                        if (!PlaceImage(image, group, svgOrigin, multiply, targetDoc))
                        {
                            NordaRia.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage(
                                    "\nCannot insert orthomap image!");
                        }
                    }
                }
                
            }
            
            // Only direct members are counted here; the recursion above has already added the
            // descendants' counts.
            elementCount += group.Paths.Count;
            elementCount += group.Labels.Count;
            elementCount += group.Symbols.Count;
            elementCount += group.Uses.Count;
            elementCount += group.Lines.Count;

            var layerId = ObjectId.Null;
            Color clr = null;
            // A layer is created only when the group has both a layer name and an "r,g,b" colour.
            // A named layer with no colour is registered with the current layer's id and a null
            // colour, unless an earlier group already registered that name.
            if (!string.IsNullOrEmpty(group.Layer) && !string.IsNullOrEmpty(group.Color))
            {
                var rgb = group.Color.Split(',');
                // "255,128,0" gives RGB(255,128,0). Fewer than three parts throws
                // IndexOutOfRangeException, and a part outside 0–255 makes Convert.ToByte throw.
                clr = Color.FromRgb(Convert.ToByte(rgb[0]), Convert.ToByte(rgb[1]), Convert.ToByte(rgb[2]));
                layerId = CreateLayer(targetDoc, group.Layer, clr, (LineWeight)group.LineWeight);
            }
            else
            {
                layerId = targetDoc.Database.Clayer;
            }
            if (!string.IsNullOrEmpty(group.Layer) && !layerDefinitions.ContainsKey(group.Layer))
            {
                layerDefinitions.Add(group.Layer, new KeyValuePair<ObjectId, Color>(layerId, clr));
            }

            ObjectId textStyleId = ObjectId.Null;
            if (!string.IsNullOrEmpty(group.TextStyle))
            {
                string textStyleName = group.TextStyle;
                // A unit factor of 1000 adds the suffix "_mm" and a factor of 1 adds "_m"; any
                // other factor uses the bare name. Because Units 0 was turned into 1, it also gets
                // "_m".
                if (multiply == 1000)
                {
                    textStyleName = group.TextStyle + "_mm";
                }
                if (multiply == 1.0)
                {
                    textStyleName = group.TextStyle + "_m";
                }

                // The style's height is the group font size times the unit factor, for example 2.5
                // × 1000 = 2500.
                textStyleId = styleManager.CreateTextStyle(targetDoc, textStyleName, group.FontSize * multiply, settings.Font, group.IsBold, group.IsItalic, settings.WidthFactor);
            }
            // The dictionary key is the unsuffixed name that ProcessGroup looks up, even though
            // the created style may carry a suffix.
            if (!string.IsNullOrEmpty(group.TextStyle) && !textStyleDefinitions.ContainsKey(group.TextStyle))
            {
                textStyleDefinitions.Add(group.TextStyle, textStyleId);
            }
        }

        /// <summary>
        /// Returns true when both sequences have the same length and equal X and Y at every index,
        /// using exact floating-point comparison. Two empty sequences count as the same.
        /// </summary>
        private bool AreSame(IEnumerable<Objects.Point> pointsSubpath, IEnumerable<Objects.Point> points)
        {
            var pointsSubpathArray = pointsSubpath.ToArray();
            var pointsArray = points.ToArray();

            if (pointsSubpathArray.Length == pointsArray.Length)
            {
                for (int i = 0; i < pointsSubpathArray.Length; i++)
                {
                    if (pointsSubpathArray[i].X != pointsArray[i].X || pointsSubpathArray[i].Y != pointsArray[i].Y)
                    {
                        return false;
                    }
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds one polyline from the path's segments, placing each segment's end coordinate as a
        /// vertex, and appends it to the given block record (model space or a symbol block). If
        /// requested and the path has an Id, it also attaches the parcel number. The clr argument
        /// is not read here.
        /// </summary>
        private void CreateAndAddPolyline(Objects.Group group, Objects.Path path, Color clr, Objects.Point svgOrigin, double multiply, ObjectId layerId, 
                                            BlockTableRecord modelSpace, Transaction tx, Document targetDoc, bool hasParcelId)
        {
            using (var poly = new Polyline())
            {
                poly.LayerId = layerId;

                int i = 0;
                foreach (var pathSegment in path.GetSegments())
                {
                    var p1 = GetTransformedPoint2d(pathSegment.Coords, svgOrigin, multiply);
                    // Vertices are added in order at index i with zero bulge and zero widths; an
                    // arc is filled in afterwards by setting the bulge on the vertex where it
                    // starts.
                    poly.AddVertexAt(i, p1, 0, 0, 0);
                    // Bulge belongs to the segment that begins at a vertex, so an arc ending at
                    // vertex i sets the bulge on i-1. For example, vertices (0,0) and (10,0) with
                    // bulge 1 on vertex 0 form a half circle. An arc as the very first segment has
                    // no previous vertex, so its bulge is dropped. Bulge is a ratio, so it stays
                    // valid under the uniform scale multiply.
                    if (pathSegment.IsArc && pathSegment.ArcParams != null && i > 0)
                    {
                        poly.SetBulgeAt(i - 1, pathSegment.ArcParams.Bulge);
                    }
                    i++;
                }

                poly.Closed = path.Closed;
                var polyId = modelSpace.AppendEntity(poly);
                tx.AddNewlyCreatedDBObject(poly, true);
                // A non-numeric Id makes long.Parse throw, and nothing here catches it, so the
                // exception leaves this method.
                if (hasParcelId && path.Id != null)
                {
                    AddExtensionDict(tx, "parcel", polyId, long.Parse(path.Id, CultureInfo.InvariantCulture));
                }
            }
        }

        /// <summary>
        /// Creates a circle in the XY plane with a transformed centre but the radius unchanged,
        /// returned undisposed for the caller to append and dispose.
        /// </summary>
        private Circle GetCircle(Objects.Circle circle, Objects.Point svgOrigin, double multiply, ObjectId layerId)
        {
            var ncircle = new Circle()
            {
                Center = GetTransformedPoint3d(circle.GetCenter(), svgOrigin, multiply),
                Radius = circle.R,
                Normal = new Vector3d(0, 0, 1)
            };
            ncircle.LayerId = layerId;
            return ncircle;
        }

        /// <summary>
        /// Creates a line with both endpoints transformed; the caller appends and disposes it.
        /// </summary>
        private Line GetLine(Objects.Line line, Objects.Point svgOrigin, double multiply, ObjectId layerId)
        {
            var nline = new Line();
            nline.StartPoint = GetTransformedPoint3d(line.GetPoint1(), svgOrigin, multiply);
            nline.EndPoint = GetTransformedPoint3d(line.GetPoint2(), svgOrigin, multiply);
            nline.LayerId = layerId;
            return nline;
        }

        /// <summary>
        /// Reads a colour from an SVG style such as "fill:none;stroke:#FF8000", which gives
        /// RGB(255,128,0). The first declaration whose text contains "stroke", in any case, decides
        /// the result. Black and any parse failure, for example a hex value shorter than six
        /// digits, return null. The exception message goes to the console.
        /// </summary>
        private Color GetColorFromStyle(string style)
        {
            try
            {
                var strs = style.Split(';');
                foreach (var str in strs)
                {
                    if (str.IndexOf("stroke", StringComparison.OrdinalIgnoreCase) > -1)
                    {
                        var colorStr = str.Split(':')[1].Trim();
                        if (colorStr.StartsWith("#"))
                        {
                            int r = int.Parse(colorStr.Substring(1, 2), NumberStyles.HexNumber);
                            int gr = int.Parse(colorStr.Substring(3, 2), NumberStyles.HexNumber);
                            int b = int.Parse(colorStr.Substring(5, 2), NumberStyles.HexNumber);

                            // Black is returned as null, so the caller keeps its default colour.
                            if (r == 0 && gr == 0 && b == 0) // black could be displayed differently in various applications
                            {
                                return null;
                            }
                            
                            return Color.FromRgb((byte)r, (byte)gr, (byte)b);
                        }
                        else
                        {
                            return NamedColorToColor(colorStr);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Maps lower-cased CSS colour names to RGB. "black" returns null, but an unknown name
        /// returns an explicit RGB(0,0,0), so the two cases differ for callers.
        /// </summary>
        private Color NamedColorToColor(string colorName)
        {
            Color clr = new Color();

            switch (colorName.ToLower())
            {
                case "red":
                    clr = Color.FromRgb(255, 0, 0);
                    break;
                case "green":
                    clr = Color.FromRgb(0, 128, 0);
                    break;
                case "blue":
                    clr = Color.FromRgb(0, 0, 255);
                    break;
                case "black":
                    return null;
                case "white":
                    clr = Color.FromRgb(255, 255, 255);
                    break;
                case "yellow":
                    clr = Color.FromRgb(255, 255, 0);
                    break;
                case "cyan":
                case "aqua":
                    clr = Color.FromRgb(0, 255, 255);
                    break;
                case "magenta":
                case "fuchsia":
                    clr = Color.FromRgb(255, 0, 255);
                    break;
                case "silver":
                    clr = Color.FromRgb(192, 192, 192);
                    break;
                case "gray":
                case "grey":
                    clr = Color.FromRgb(128, 128, 128);
                    break;
                case "maroon":
                    clr = Color.FromRgb(128, 0, 0);
                    break;
                case "olive":
                    clr = Color.FromRgb(128, 128, 0);
                    break;
                case "purple":
                    clr = Color.FromRgb(128, 0, 128);
                    break;
                case "lime":
                    clr = Color.FromRgb(0, 255, 0);
                    break;
                case "navy":
                    clr = Color.FromRgb(0, 0, 128);
                    break;
                case "teal":
                    clr = Color.FromRgb(0, 128, 128);
                    break;
                case "orange":
                    clr = Color.FromRgb(255, 165, 0);
                    break;
                default:
                    clr = Color.FromRgb(0, 0, 0);
                    break;
            }

            return clr;
        }

        /// <summary>
        /// Shifts by the SVG origin, then scales, with no axis flipped. For example, (1250.5, 980)
        /// with origin (1000, 900) and multiply 1000 gives (250500, 80000).
        /// </summary>
        private Point2d GetTransformedPoint2d(Objects.Point pCoord, Objects.Point svgOrigin, double multiply)
        {
            return new Point2d((pCoord.X - svgOrigin.X) * multiply,
                               (pCoord.Y - svgOrigin.Y) * multiply);
        }

        /// <summary>
        /// Same transform as GetTransformedPoint2d, with Z fixed at 0.
        /// </summary>
        private Point3d GetTransformedPoint3d(Objects.Point pCoord, Objects.Point svgOrigin, double multiply)
        {
            return new Point3d((pCoord.X - svgOrigin.X) * multiply,
                                (pCoord.Y - svgOrigin.Y) * multiply,
                                0);
        }

        /// <summary>
        /// Queues a zoom-extents command after a one-millisecond delay, so it runs after the
        /// current call has returned. Any exception is ignored.
        /// </summary>
        private async Task DeferredZoomExtents(Document curDoc)
        {
            try
            {
                await Task.Delay(1);
                curDoc.SendStringToExecute("._zoom _e ", false, false, false);
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Zooms to extents and prints the localized completion message, but only when isGenerated
        /// is true. That flag also starts out true before Generate runs.
        /// </summary>
        public override void ShowMessage(Document targetDoc)
        {
            if (isGenerated)
            {
                targetDoc.SendStringToExecute("_zoom e ", true, false, false);
                targetDoc.Editor.WriteMessage("\n" + LocalizationManager.GetString("MsgCadastreDone", '\n') + "\n");
            }
        }

        /// <summary>
        /// Joins the horizontal and vertical anchor strings and matches them case-sensitively;
        /// "middle" + "hanging" gives TopCenter. Any unmatched pair gives BaseLeft, and a null part
        /// simply joins as an empty string.
        /// </summary>
        private AttachmentPoint GetAttachmentPoint(Objects.Label label)
        {
            switch (label.HorizontalAnchor + label.VerticalAnchor)
            {
                case "startbaseline":
                    return AttachmentPoint.BaseLeft;
                case "middlebaseline":
                    return AttachmentPoint.BaseCenter;
                case "endbaseline":
                    return AttachmentPoint.BaseRight;
                case "startmiddle":
                    return AttachmentPoint.MiddleLeft;
                case "middlemiddle":
                    return AttachmentPoint.MiddleCenter;
                case "endmiddle":
                    return AttachmentPoint.MiddleRight;
                case "starthanging":
                    return AttachmentPoint.TopLeft;
                case "middlehanging":
                    return AttachmentPoint.TopCenter;
                case "endhanging":
                    return AttachmentPoint.TopRight;
                default:
                    return AttachmentPoint.BaseLeft;
            }
        }

        /// <summary>
        /// Copies the image next to the drawing, or into the user's Personal folder if that copy
        /// fails. It then reuses or creates a raster definition named by the file name and adds a
        /// RasterImage to model space placed by the combined group and image transforms. It returns
        /// false when the name is not a plain file name, both copies fail, or the definition cannot
        /// load.
        /// </summary>
        protected bool PlaceImage(Objects.SvgImage image, Objects.Group group, Objects.Point origin, double multiply, Document targetDoc)
        {
            var imageName = image.ImageFile;
            var imageOriginalPath = image.ImageFilePath;

            // Only a bare file name is accepted, so Path.Combine below stays inside the target
            // folder.
            if (!IsPlainFileName(imageName))
            {
                return false;
            }

            var imagePath = Path.Combine(Path.GetDirectoryName(targetDoc.Name), imageName);

            try
            {
                File.Copy(image.ImageFilePath, imagePath, true);
                // After a copy next to the drawing, the definition is given a path relative to the
                // drawing's folder.
                imageOriginalPath = ".\\" + imageName;
            }
            catch
            {
                // Second attempt: the copy goes to the user's Personal folder, and the definition
                // uses that full path.
                var docPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                var fallbackPath = Path.Combine(docPath, imageName);
                imagePath = Path.Combine(docPath, imageName);
                try
                {
                    File.Copy(image.ImageFilePath, imagePath, true);
                    imageOriginalPath = imagePath;
                    targetDoc.Editor.WriteMessage("\nWARNING: Orthoimage stored in temporary location as the drawing is not saved yet.\n→ " + fallbackPath);
                }
                catch (Exception e)
                {
                    // After both copies fail, the user gets an alert and the method returns false,
                    // which makes PreprocessGroup print its own message as well.
                    Application.ShowAlertDialog("Failure while copying orthoimage to " + docPath + ":\n" + e.Message);
                    return false;
                }
            }

            // Missing translations count as (0,0) and missing scales as (1,1). Translations and
            // rotations are added, and scales are multiplied per axis: group scale (2,2) with
            // image scale (0.5,1) gives scaleX 1 and scaleY 2.
            var groupTranslation = group.GetTranslation() ?? new Objects.Point(0, 0);
            var imageTranslation = image.GetTranslation() ?? new Objects.Point(0, 0);
            var allTranslation = new Objects.Point(groupTranslation.X + imageTranslation.X, groupTranslation.Y + imageTranslation.Y);
            var rotation = group.GetRotation() + image.GetRotation();
            var groupScale = group.GetScale() ?? new Objects.Point(1, 1);
            var imageScale = image.GetScale() ?? new Objects.Point(1, 1);
            var scaleX = groupScale.X * imageScale.X;
            var scaleY = groupScale.Y * imageScale.Y;
            
            Database db = targetDoc.Database;
            {
                using (Transaction tx = db.TransactionManager.StartTransaction())
                {
                    RasterImageDef pimgDef;
                    ObjectId objId;
                    bool newImgDef = false;

                    // The image dictionary is created on first use so that SetAt below has
                    // somewhere to store definitions.
                    ObjectId dictId = RasterImageDef.GetImageDictionary(db);
                    if (dictId.IsNull)
                    {
                        dictId = RasterImageDef.CreateImageDictionary(db);
                    }

                    DBDictionary imgDict = tx.GetObject(dictId, OpenMode.ForRead) as DBDictionary;
                    using (imgDict)
                    {
                        // A definition with the same file name is reused as is, without being
                        // reloaded from the new copy.
                        if (imgDict.Contains(imageName))
                        {
                            objId = imgDict.GetAt(imageName);
                            pimgDef = tx.GetObject(objId, OpenMode.ForWrite) as RasterImageDef;
                        }
                        else
                        {
                            RasterImageDef imgDef = new RasterImageDef();
                            try
                            {
                            // If the first path is rejected, the full path of the copied file is
                            // used instead.
                            imgDef.SourceFileName = imageOriginalPath;
                            } 
                            catch
                            {
                                imgDef.SourceFileName = imagePath;
                            }
                            try
                            {
                                imgDef.Load();
                            }
                            catch
                            {
                                imgDef.Dispose();
                                // A definition that fails to load is disposed before anything is
                                // added, and the method returns without committing.
                                return false;
                            }
                        
                        imgDict.UpgradeOpen();
                        objId = imgDict.SetAt(imageName, imgDef);
                        tx.AddNewlyCreatedDBObject(imgDef, true);

                        pimgDef = imgDef;
                        newImgDef = true;
                        }
                        
                        using (BlockTable bt = tx.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable)
                        {
                            using (BlockTableRecord btr = tx.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord)
                            {
                                using (RasterImage img = new RasterImage())
                                {
                                    img.ImageTransparency = true;
                                    img.ImageDefId = objId;
                                    var imgW = img.ImageWidth;
                                    var imgH = img.ImageHeight;

                                    // The image starts at (image.X, image.Y), with U along X and V
                                    // along Y, sized by the image's width and height.
                                    Vector3d uVec = new Vector3d(imgW, 0, 0);           //U vector (along width)
                                    Vector3d vVec = new Vector3d(0, imgH, 0);           // V vector (along height)
                                    Point3d imageOrigin = new Point3d(image.X, image.Y, 0);  // top left
                                    CoordinateSystem3d coordSys = new CoordinateSystem3d(imageOrigin, uVec, vVec);
                                    img.Orientation = coordSys;

                                    try
                                    {
                                        // The order matters. Rotation and scaling act about (0,0),
                                        // so they come before the translations that would
                                        // otherwise be rotated and scaled as well. Scaling is
                                        // uniform with scaleX. For example, an image at (10,0)
                                        // with scale 2, translation (100,50) and origin (100,0)
                                        // moves to (20,0), then (120,50), then (20,50).
                                        img.TransformBy(Matrix3d.Rotation(-rotation, new Vector3d(0, 0, 1), new Point3d(0, 0, 0)));                                   
                                        img.TransformBy(Matrix3d.Scaling(scaleX * multiply, new Point3d(0, 0, 0)));
                                        img.TransformBy(Matrix3d.Displacement(new Vector3d(allTranslation.X * multiply, allTranslation.Y * multiply, 0)));

                                        // move origin to 0,0 
                                        img.TransformBy(Matrix3d.Displacement(new Vector3d(-origin.X * multiply, -origin.Y * multiply, 0)));
                                    }
                                    catch(Exception ex)
                                    {
                                        // A transform error is reported in full, but the image is
                                        // still appended with whatever transforms were applied.
                                        targetDoc.Editor.WriteMessage(LocalizationManager.GetString("ErrDuringGen", '\n')
                                            + ":\n" + ex.Message + "\n" + "Stack:" + ex.StackTrace + "\n" + "ToString:" + ex.ToString() + "\n");
                                    }

                                    btr.AppendEntity(img);
                                    tx.AddNewlyCreatedDBObject(img, true);
                                        
                                    try
                                    {
                                        // Any failure to enable reactors is ignored.
                                        RasterImage.EnableReactors(true);
                                    }
                                    catch { }
                                   
                                    img.AssociateRasterDef(pimgDef);
                                    // Only a definition created in this call is disposed here; a
                                    // reused one was opened through the transaction.
                                    if (newImgDef)
                                    {
                                        pimgDef.Dispose();
                                    }

                                    var origWidth = imgW * scaleX * multiply; // original picture size - after scale
                                    var origHeight = -imgH * scaleY * multiply;

                                    var recenterX = origWidth / 2;
                                    var recenterY = origHeight / 2;

                                    Point3d correctCenter = new Point3d(allTranslation.X - origin.X, allTranslation.Y - origin.Y, 0);
                                    Point3d p = new Point3d(correctCenter.X - recenterX, correctCenter.Y - recenterY, correctCenter.Z);
                                    var p1 = RotatePoint(p, imageOrigin, -rotation);
                                    var p2 = RotatePoint(p, imageOrigin, +rotation);
                                }
                            }
                        }
                    }
                    tx.Commit();
                }
            }
            
            return true;
        }

        /// <summary>
        /// Rejects null or empty names, names containing any character from
        /// Path.GetInvalidFileNameChars (which include path separators), and "." or "..". For
        /// example, "ortho.jpg" passes and "sub\ortho.jpg" fails.
        /// </summary>
        private static bool IsPlainFileName(string name)
        {
            if (string.IsNullOrEmpty(name) || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                return false;
            }
            return name != "." && name != "..";
        }

        /// <summary>
        /// Rotates a point counterclockwise by angle, in radians, about center, keeping Z. For
        /// example, (2,1) about (1,1) by π/2 gives (1,2).
        /// </summary>
        private Point3d RotatePoint(Point3d point, Point3d center, double angle)
        {
            var cos = Math.Cos(angle);
            var sin = Math.Sin(angle);

            var xDifference = point.X - center.X;
            var yDifference = point.Y - center.Y;

            double x = center.X + ((xDifference * cos) - (yDifference * sin));
            double y = center.Y + ((xDifference * sin) + (yDifference * cos));

            return new Point3d(x, y, point.Z);
        }



    }
}
