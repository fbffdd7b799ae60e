/*
 * Reads a sandwich description from the package's XML, turns it into a named block definition and
 * lets the user place one instance of it. Generate prepares the drawing layer and a text style
 * sized from the settings' scale. It then finds or builds the block inside one transaction and
 * commits only when placement succeeds. BuildBlock stacks one closed rectangle per layer downwards
 * from y = 0 and hatches it when a pattern is given. It adds a title attribute above the stack and
 * one numbered attribute per layer below it, and every entity goes through AddEntity onto the same
 * layer.
 */
namespace acad_bimtools.Sandwich
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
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
    /// from the origin, hatched with its pattern (the package's .pat file, copied to the support folder),
    /// the name above and one label per layer below as attributes; the user places it.
    /// Sizes follow the settings' scale: 1 mm on paper is Scale drawing units (thicknesses are real mm).
    /// </summary>
    public class SandwichGenerator : BaseGenerator
    {
        /// <summary>
        /// Hands the extracted file arguments to the base generator; Generate reads the XML path
        /// from them through fileArgs.
        /// </summary>
        public SandwichGenerator(ExtractedFileArg fileArgs)
            : base(fileArgs)
        {
        }

        public override void Generate(Document targetDoc, ProgressForm pf = null, Point2D transformPoint = default(Point2D))
        {
            // Without an XML file this throws a localized error naming *.xml before any layer,
            // style or block is created.
            if (fileArgs.XmlFile == null)
                throw new FileNotFoundException("\n" + string.Format(LocalizationManager.GetString("ErrFileNameNotFound"), "*.xml"));

            Objects.Sandwich sandwich = XmlParser.DeserializeElement<Objects.Sandwich>(fileArgs.XmlFile);
            // A null Layers is treated as empty, which still yields a block holding only the title
            // attribute with a total of 0 mm.
            List<Objects.Layer> layers = sandwich.Layers ?? new List<Objects.Layer>();
            Properties.Settings settings = Properties.Settings.Default;
            double scale = settings.Scale;

            ObjectId layerId = CreateLayer(targetDoc, "BT_sandwich", Color.FromColorIndex(ColorMethod.ByLayer, 7), LineWeight.LineWeight025);
            // Style name and text height both follow the scale, e.g. scale 50 gives style BT_50
            // with height 150, so each scale gets its own style.
            ObjectId textStyleId = styleManager.CreateTextStyle(targetDoc, $"BT_{scale}", scale * 3, settings.Font, false, false, settings.WidthFactor, 0);
            // The block name joins sandwich name and scale, so the same sandwich at 1:50 and 1:100
            // becomes two separate definitions.
            string blockName = $"BT_{sandwich.Name}_{scale}";

            using (Transaction tx = targetDoc.Database.TransactionManager.StartTransaction())
            {
                BlockTable bt = tx.GetObject(targetDoc.Database.BlockTableId, OpenMode.ForRead) as BlockTable;
                BlockTableRecord btr;
                // An existing definition of that name is reused as it is, so its geometry is not
                // rebuilt from the current XML.
                if (bt.Has(blockName))
                {
                    btr = tx.GetObject(bt[blockName], OpenMode.ForRead) as BlockTableRecord;
                }
                else
                {
                    btr = new BlockTableRecord();
                    btr.Name = blockName;
                    // The block table was opened for read and must be upgraded to write before
                    // Add.
                    bt.UpgradeOpen();
                    bt.Add(btr);
                    // The record is added to the table and registered with the transaction before
                    // BuildBlock appends entities to it.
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
            // Each rectangle is scale*20 units wide, e.g. 1000 at scale 50, while its height is
            // the raw thickness.
            double length = scale * 20;
            double top = 0;
            foreach (Objects.Layer layer in layers)
            {
                // Bands stack downwards from the previous bottom: thicknesses 15 then 100 give 0
                // to -15 and -15 to -115.
                double bottom = top - layer.Thickness;
                Polyline rect = new Polyline();
                rect.AddVertexAt(0, new Point2d(0, top), 0, 0, 0);
                rect.AddVertexAt(1, new Point2d(length, top), 0, 0, 0);
                rect.AddVertexAt(2, new Point2d(length, bottom), 0, 0, 0);
                rect.AddVertexAt(3, new Point2d(0, bottom), 0, 0, 0);
                rect.Closed = true;
                AddEntity(btr, tx, rect, layerId);

                // A layer without a pattern keeps only its outline.
                if (!string.IsNullOrEmpty(layer.Pattern))
                {
                    Hatch hatch = new Hatch();
                    // The loop below refers to rect's ObjectId, which exists only because
                    // AddEntity already appended rect to the block.
                    AddEntity(btr, tx, hatch, layerId);
                    // The pattern scale equals the drawing scale, so the pattern spacing grows
                    // with the scale.
                    hatch.PatternScale = scale;
                    hatch.SetHatchPattern(HatchPatternType.CustomDefined, layer.Pattern);
                    hatch.AppendLoop(HatchLoopTypes.Outermost, new ObjectIdCollection(new[] { rect.ObjectId }));
                }
                top = bottom;
            }

            BlockManager blockManager = new BlockManager();
            // The summed thickness is also how far the bottom of the stack lies below 0.
            double total = layers.Sum(x => x.Thickness);
            // The title sits scale*4 above the top edge, centred over the bands, and shows the
            // name with the total, e.g. "Floor (115 mm)".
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
                // Labels sit below the stack, scale*5 apart: with scale 50 and a total of 115 the
                // first is at y -365 and the second at -615. Tags run VRSTVA_1, VRSTVA_2 in layer
                // order.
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

        /// <summary>
        /// Puts the entity on the given layer, appends it to the block and registers it with the
        /// transaction, so Generate's commit or abort covers it too.
        /// </summary>
        private static void AddEntity(BlockTableRecord btr, Transaction tx, Entity entity, ObjectId layerId)
        {
            entity.LayerId = layerId;
            btr.AppendEntity(entity);
            tx.AddNewlyCreatedDBObject(entity, true);
        }
    }
}
