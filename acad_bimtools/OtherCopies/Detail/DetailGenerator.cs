/*
 * Imports a drawing detail into the current document as a block and lets the user place it.
 * Generate reads the downloaded DWG into a side database. An optional XML description can limit
 * which model-space entities are kept, and those entities are copied into a new, uniquely named
 * block whose origin is the lower-left corner of their extents. Non-"0" layers in that database
 * get a prefix before the block is cloned into the target. A drag jig then picks the insertion
 * point, and a reference to the block is added to the current space. ImportBlock is a separate
 * helper that copies one named block from a DWG into the target.
 */
using acad_bimtools.Common;
using acad_bimtools.Common.Generator;
using acad_bimtools.Detail.Objects;
using MelroBex;
using NordaRia.ApplicationServices;
using NordaRia.Colors;
using NordaRia.DatabaseServices;
using NordaRia.EditorInput;
using NordaRia.Geometry;
using System;
using System.Collections.Generic;
using System.IO;

namespace acad_bimtools.Detail
{
    public class DetailGenerator : BaseGenerator
    {
        /// <summary>
        /// Prefix for renamed source layers. For example, a layer "Walls" arrives in the target as
        /// "CADdetail_Walls".
        /// </summary>
        private const string CAD_DETAIL = "CADdetail";
        private const string LAYER_0 = "0";

        public DetailGenerator(ExtractedFileArg fileArgs) : base(fileArgs)
        {
        }

        /// <summary>
        /// Copies the block named blockName from fileName into the target database and returns its
        /// id there. DuplicateRecordCloning.Replace overwrites a block of the same name already in
        /// the target.
        /// </summary>
        private ObjectId ImportBlock(Document targetDoc, string fileName, string blockName)
        {
            ObjectId blockToInsert = ObjectId.Null;

            if (!File.Exists(fileName))
                throw new Exception("\n" + LocalizationManager.GetString("DwgNotExists", '\n'));

            using (Database sourceDb = new Database(false, true))
            {
                sourceDb.ReadDwgFile(fileName, FileShare.ReadWrite, true, "");

                using (ObjectIdCollection sourceIds = new ObjectIdCollection())
                {
                    using (Transaction tx = sourceDb.TransactionManager.StartTransaction())
                    {
                        using (BlockTable srcBlockTable = tx.GetObject(sourceDb.BlockTableId, OpenMode.ForRead) as BlockTable)
                        {
                            // A source without the block adds nothing, so no clone happens and the
                            // id comes from the target's own block table.
                            if (srcBlockTable.Has(blockName))
                                sourceIds.Add(srcBlockTable[blockName]);
                            tx.Commit();
                        }
                    }


                    if (sourceIds.Count > 0)
                    {
                        using (IdMapping mapping = new IdMapping())
                        {
                            targetDoc.Database.WblockCloneObjects(sourceIds, targetDoc.Database.BlockTableId, mapping, DuplicateRecordCloning.Replace, false);
                        }
                    }
                }
            }

            using (Transaction tx = targetDoc.Database.TransactionManager.StartTransaction())
            {
                using (BlockTable targBlockTable = tx.GetObject(targetDoc.Database.BlockTableId, OpenMode.ForRead) as BlockTable)
                {
                    blockToInsert = targBlockTable[blockName];
                    using (BlockTableRecord br = tx.GetObject(blockToInsert, OpenMode.ForRead) as BlockTableRecord)
                    {

                    }

                    tx.Commit();
                }
            }

            return blockToInsert;
        }


        public override void Generate(Document targetDoc, TalriTor.Common.ProgressForm pf = null, MelroBex.Point2D transformPoint = default)
        {
            ObjectId blockToInsert = ObjectId.Null;
            ObjectIdCollection sourceIds = new ObjectIdCollection();
            // A GUID-based name gives every import its own block definition. Later Replace cloning
            // therefore never overwrites an earlier detail.
            string tempBlockName = "BT_" + Guid.NewGuid().ToString();

            if (!File.Exists(fileArgs.DownloadFile))
                throw new Exception("\n" + LocalizationManager.GetString("DwgNotExists", '\n'));

            Objects.Detail detail = null;
            // The XML file is optional. Without it, detail stays null and every model-space entity
            // is kept. An XML file that is present but cannot be deserialized is treated as an
            // error.
            if (fileArgs.XmlFile != null && File.Exists(fileArgs.XmlFile))
            {
                detail = XmlParser.DeserializeElement<Objects.Detail>(fileArgs.XmlFile);
                if (detail == null)
                    throw new Exception("\n" + LocalizationManager.GetString("DetailIdNotFound", '\n'));
            }

            using (Database sourceDb = new Database(false, true))
            {
                sourceDb.ReadDwgFile(fileArgs.DownloadFile, FileShare.ReadWrite, true, "");

                using (Transaction tx = sourceDb.TransactionManager.StartTransaction())
                {
                    //filtrovat podle vrstev z XML
                    List<ObjectId> filteredLayers = null;
                    // filteredLayers stays null when there is nothing to filter by. Layer names
                    // from the XML that are missing in the drawing are skipped. If none of them
                    // match, the list is empty and no entity passes the filter, which produces an
                    // empty block.
                    if (detail != null && detail.Layers != null && detail.Layers.Count > 0)
                    {
                        filteredLayers = new List<ObjectId>();
                        using (LayerTable lt = tx.GetObject(sourceDb.LayerTableId, OpenMode.ForRead) as LayerTable)
                        {
                            foreach (string layerName in detail.Layers)
                            {
                                if (lt.Has(layerName))
                                {
                                    ObjectId lid = lt[layerName];
                                    filteredLayers.Add(lid);
                                }
                            }
                        }
                    }

                    using (BlockTable bt = tx.GetObject(sourceDb.BlockTableId, OpenMode.ForRead) as BlockTable)
                    {
                        using (BlockTableRecord btr = tx.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord)
                        {
                            using (BlockTableRecord btrNew = new BlockTableRecord())
                            {
                                btrNew.Name = tempBlockName;

                                bt.UpgradeOpen();
                                // The new block is added to the source database itself, so it is
                                // the one object later wblock-cloned into the target.
                                blockToInsert = bt.Add(btrNew);
                                tx.AddNewlyCreatedDBObject(btrNew, true);

                                // 1E+16 is a sentinel larger than any expected coordinate. Each
                                // kept entity lowers minX and minY to its extents' minimum. For
                                // example, minimum corners (10,5) and (3,8) give an origin of
                                // (3,5).
                                double minX = 1E+16, minY = 1E+16;
                                foreach (ObjectId oid in btr)
                                {
                                    using (Entity ent = oid.GetObject(OpenMode.ForRead) as Entity)
                                    {
                                        //filtrovat podle vrstev z XML
                                        if (filteredLayers == null || filteredLayers.Contains(ent.LayerId))
                                        {
                                            if (ent == null)
                                                throw new Exception("\n" + LocalizationManager.GetString("ErrDetailEntityLoad", '\n'));

                                            //zjisteni offsetu bloku, kvuli vypoctu vychoziho bodu
                                            try
                                            {
                                                // Entities whose extents cannot be computed are left
                                                // out of the origin calculation but are still copied
                                                // below.
                                                Point3d boundsMin = ent.GeometricExtents.MinPoint;
                                                if (boundsMin.X < minX) minX = boundsMin.X;
                                                if (boundsMin.Y < minY) minY = boundsMin.Y;
                                            }
                                            catch (Exception)
                                            {
                                            }

                                            try
                                            {
                                                // A failed copy is reported and skipped, so the
                                                // block may lack some entities rather than the whole
                                                // import failing. The deep clone brings what the
                                                // entity owns (attributes, vertices) along.
                                                using (IdMapping mapping = new IdMapping())
                                                    sourceDb.DeepCloneObjects(new ObjectIdCollection(new[] { oid }), blockToInsert, mapping, false);
                                            }
                                            catch (Exception ex)
                                            {
                                                // The error text and stack go to the command line,
                                                // and the loop moves on to the next entity.
                                                targetDoc.Editor.WriteMessage($"{LocalizationManager.GetString("ErrDuringGen", '\n')}:\n" + ex.Message + "\nStack:" + ex.StackTrace + "\nToString:" + ex.ToString() + "\n");
                                            }
                                        }
                                    }
                                }

                                //pokud se mi nepodarilo zjistit offset bloku, nastavim 0,0
                                if (minX > 1E+14)
                                {
                                    // The sentinel survived because no kept entity gave extents,
                                    // so the block origin falls back to (0,0).
                                    minX = 0;
                                    minY = 0;
                                }
                                // Setting the origin to the content's lower-left corner makes the
                                // jig and the insertion point refer to that corner, not to the
                                // source drawing's origin.
                                btrNew.Origin = new Point3d(minX, minY, 0);

                                // Only the new block's id is collected. Cloning it brings along
                                // the objects it depends on.
                                sourceIds.Add(blockToInsert);
                            }
                        }
                    }

                    tx.Commit();
                }

                // Layers are renamed in a separate, later transaction, after the block exists.
                // Layers that travel with the block then reach the target under prefixed names,
                // distinct from the target's own layers. They are also switched on, so the detail
                // is visible.
                using (Transaction tx = sourceDb.TransactionManager.StartTransaction())
                {
                    using (LayerTable lt = tx.GetObject(sourceDb.LayerTableId, OpenMode.ForWrite) as LayerTable)
                    {
                        foreach (ObjectId layerId in lt)
                        {
                            using (LayerTableRecord ltRec = tx.GetObject(layerId, OpenMode.ForWrite) as LayerTableRecord)
                            {
                                if (ltRec.Name != LAYER_0)
                                {
                                    ltRec.Name = $"{CAD_DETAIL}_{ltRec.Name}";
                                    ltRec.IsOff = false;
                                }
                            }
                        }
                    }
                    tx.Commit();
                }

                //Zapise se blok na drawing (primo do DB). Je ulozeny globalne, blok nepolze.
                if (sourceIds.Count > 0)
                {
                    using (IdMapping mapping = new IdMapping())
                    {
                        // Clones the block into the target database while the side database is
                        // still open.
                        targetDoc.Database.WblockCloneObjects(sourceIds, targetDoc.Database.BlockTableId, mapping, DuplicateRecordCloning.Replace, false);
                    }
                }
                else throw new Exception("\n" + LocalizationManager.GetString("ErrDetailImportFailed", '\n'));
            }

            //vylkadam si to v DB a vlozim do nahledu misto polohy kurzora mysi (mam GIZMO)
            using (Transaction tx = targetDoc.Database.TransactionManager.StartTransaction())
            {
                using (BlockTable targBlockTable = tx.GetObject(targetDoc.Database.BlockTableId, OpenMode.ForRead) as BlockTable)
                {
                    // Looks the block up again by its temporary name, since ids in the side
                    // database do not apply to the target.
                    blockToInsert = targBlockTable[tempBlockName];
                    using (BlockTableRecord br = tx.GetObject(blockToInsert, OpenMode.ForRead) as BlockTableRecord)
                    {
                        if (br != null)
                        {
                            InsertBlockJig jig = new InsertBlockJig();
                            Point3d pnt;
                            PromptResult pr = jig.DragMe(br.ObjectId, out pnt);

                            // If the user cancels the drag, no reference is inserted, but the
                            // block definition cloned above stays in the target.
                            if (pr.Status == PromptStatus.OK)
                            {
                                // Uses the current space, so the detail lands in model space or in
                                // the active layout, whichever is current.
                                using (BlockTableRecord btrMs = tx.GetObject(targetDoc.Database.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord)
                                {
                                    using (BlockReference bref = new BlockReference(pnt, br.ObjectId))
                                    {
                                        btrMs.AppendEntity(bref);
                                        tx.AddNewlyCreatedDBObject(bref, true);
                                    }
                                }
                            }
                        }
                        else throw new Exception("\n" + LocalizationManager.GetString("ErrImportedDetailNotFound", '\n'));
                    }
                }
                tx.Commit();
            }
        }

        public override void ShowMessage(Document targetDoc)
        {
            //no implementation
        }
    }
}
