/*
 * Brings a downloaded DWG detail into the active drawing as a new block and lets the user place
 * one reference of it. Generate reads the file into a side database and gathers the model-space
 * entities into a block with a GUID-based name. An optional XML description can limit those
 * entities to named layers. The block's base point goes to the lower-left corner of their extents,
 * and the side database's layer names get a prefix. The block is then cloned into the target
 * drawing, found again by its name, dragged with a jig and inserted into the current space.
 * ImportBlock separately copies an existing named block from a DWG file into the target drawing.
 */
namespace acad_bimtools.Detail
{
    using System.IO;
    using acad_bimtools.Common;
    using acad_bimtools.Common.Generator;
    using acad_bimtools.Detail.Objects;
    using MelroBex;
    using TalriTor.Common;
    using NordaRia.ApplicationServices;
    using NordaRia.DatabaseServices;
    using NordaRia.EditorInput;
    using NordaRia.Geometry;
    using NordaRia.Runtime;

    public class DetailGenerator : BaseGenerator
    {
        /// <summary>
        /// Prefix put in front of every imported layer name except layer 0, e.g. a layer "Walls"
        /// arrives as "CADdetail_Walls".
        /// </summary>
        private const string CAD_DETAIL = "CADdetail";
        /// <summary>
        /// Layer 0 keeps its name, so entities on it land on the target's own layer 0.
        /// </summary>
        private const string LAYER_0 = "0";

        public DetailGenerator(ExtractedFileArg fileArgs)
            : base(fileArgs)
        {
        }

        /// <summary>
        /// Imports the block.
        /// </summary>
        /// <param name="targetDoc">The target document.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="blockName">Name of the block.</param>
        /// <returns>Imports the block.</returns>
        private ObjectId ImportBlock(Document targetDoc, string fileName, string blockName)
        {
            // Returns the target drawing's block named blockName after trying to clone it from the
            // file. If the file lacks the block, nothing is cloned and the lookup below finds
            // whatever block of that name the target already has.
            ObjectId blockId = ObjectId.Null;
            if (!File.Exists(fileName))
                throw new System.Exception("\n" + LocalizationManager.GetString("DwgNotExists", '\n'));

            using (Database tempDb = new Database(false, true))
            {
                tempDb.ReadDwgFile(fileName, FileShare.ReadWrite, allowCPConversion: true, password: string.Empty);

                using (ObjectIdCollection ids = new ObjectIdCollection())
                {
                    using (Transaction transaction = tempDb.TransactionManager.StartTransaction())
                    {
                        using (BlockTable blockTable = transaction.GetObject(tempDb.BlockTableId, OpenMode.ForRead) as BlockTable)
                        {
                            // Only the block record itself is collected; WblockCloneObjects brings
                            // along the objects it references.
                            if (blockTable.Has(blockName))
                            {
                                ids.Add(blockTable[blockName]);
                            }
                            transaction.Commit();
                        }
                    }

                    if (ids.Count > 0)
                    {
                        using (IdMapping idMap = new IdMapping())
                        {
                            targetDoc.Database.WblockCloneObjects(ids, targetDoc.Database.BlockTableId, idMap, DuplicateRecordCloning.MangleName, false);
                        }
                    }
                }
            }

            using (Transaction trans = targetDoc.Database.TransactionManager.StartTransaction())
            {
                using (BlockTable blockTable = trans.GetObject(targetDoc.Database.BlockTableId, OpenMode.ForRead) as BlockTable)
                {
                    blockId = blockTable[blockName];
                    using (BlockTableRecord block = (trans.GetObject(blockId, OpenMode.ForRead) as BlockTableRecord))
                    {
                    }
                    trans.Commit();
                }
            }

            return blockId;
        }

        /// <summary>
        /// Generates the specified target document.
        /// </summary>
        /// <param name="targetDoc">The target document.</param>
        /// <param name="pf">The Progress Dialog.</param>
        /// <exception cref="System.Exception">
        /// Dwg stavební prvek nebyl stažen.
        /// or
        /// Chyba při generování. Detail nebyl nalezen."
        /// </exception>
        public override void Generate(Document targetDoc, ProgressForm pf = null, Point2D transformPoint = default(Point2D))
        {
            ObjectId blockId = ObjectId.Null;
            ObjectIdCollection ids = new ObjectIdCollection();
            // A fresh GUID gives the new block a name that won't clash in either drawing, so it
            // can be found again by this name once cloned into the target.
            string blockName = "BT_" + System.Guid.NewGuid().ToString();

            //  Check downloaded detail file
            if (!File.Exists(fileArgs.DownloadFile))
                throw new System.Exception("\n" + LocalizationManager.GetString("DwgNotExists", '\n'));

            Objects.Detail detail = null;
            //  Check downloaded detail in list
            if (fileArgs.XmlFile != null && File.Exists(fileArgs.XmlFile))
            {
                detail = XmlParser.DeserializeElement<Objects.Detail>(fileArgs.XmlFile);

                if (detail == null)
                    throw new System.Exception("\n" + LocalizationManager.GetString("DetailIdNotFound", '\n'));
            }

            using (Database clonedDatabase = new Database(false, true))
            {
                clonedDatabase.ReadDwgFile(fileArgs.DownloadFile, FileShare.ReadWrite, allowCPConversion: true, password: string.Empty);

                using (Transaction transaction = clonedDatabase.TransactionManager.StartTransaction())
                {
                    //  Getting object IDs of needed layers
                    System.Collections.Generic.List<ObjectId> layerIDs = null;
                    // layerIDs stays null, meaning no filter, unless the description lists layers.
                    // Names not found in the DWG are dropped: with Layers "A","B" and only "A"
                    // present, only entities on A are cloned. If none are present, the block ends
                    // up empty.
                    if (detail != null && detail.Layers != null && detail.Layers.Count > 0)
                    {
                        layerIDs = new System.Collections.Generic.List<ObjectId>();
                        using (LayerTable layerTable = transaction.GetObject(clonedDatabase.LayerTableId, OpenMode.ForRead) as LayerTable)
                        {
                            foreach (string layerName in detail.Layers)
                            {
                                if (layerTable.Has(layerName))
                                {
                                    ObjectId layerId = layerTable[layerName];
                                    layerIDs.Add(layerId);
                                }
                            }
                        }
                    }

                    using (BlockTable blkTbl = transaction.GetObject(clonedDatabase.BlockTableId, OpenMode.ForRead) as BlockTable)
                    using (BlockTableRecord blkTblRec = transaction.GetObject(blkTbl[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord)
                    {
                        using (BlockTableRecord newBlock = new BlockTableRecord())
                        {
                            newBlock.Name = blockName;
                            // The block table was opened read-only; adding the new record needs
                            // write access.
                            blkTbl.UpgradeOpen();
                            blockId = blkTbl.Add(newBlock);
                            transaction.AddNewlyCreatedDBObject(newBlock, true);

                            // The minimum starts far above any real coordinate so the first
                            // entity's extents replace it.
                            double minX = 1e16, minY = 1e16;
                            foreach (ObjectId entityId in blkTblRec)
                            {
                                using (Entity entity = entityId.GetObject(OpenMode.ForRead) as Entity)
                                {
                                    // Entities on layers outside the filter are neither measured
                                    // nor cloned.
                                    if (layerIDs != null && !layerIDs.Contains(entity.LayerId))
                                    {
                                        continue;
                                    }

                                    if (entity == null)
                                        throw new System.Exception("\n" + LocalizationManager.GetString("ErrDetailEntityLoad", '\n'));

                                    // Entities whose extents can't be computed throw here; they
                                    // are left out of the minimum but still cloned below.
                                    try
                                    {
                                        Point3d min = entity.GeometricExtents.MinPoint;
                                        if (min.X < minX)
                                            minX = min.X;
                                        if (min.Y < minY)
                                            minY = min.Y;
                                    }
                                    catch (System.Exception)
                                    { }

                                    try
                                    {
                                        // A deep clone into the new block brings what the entity owns
                                        // (attributes, vertices) along. If that fails, the error goes
                                        // to the command line and the entity is skipped.
                                        using (IdMapping idMap = new IdMapping())
                                            clonedDatabase.DeepCloneObjects(new ObjectIdCollection(new[] { entityId }), blockId, idMap, false);
                                    }
                                    catch (System.Exception ex)
                                    {
                                        targetDoc.Editor.WriteMessage(LocalizationManager.GetString("ErrDuringGen", '\n') + ":\n" + ex.Message +
                                            "\nStack:" + ex.StackTrace +
                                            "\nToString:" + ex.ToString() + "\n");
                                    }
                                }
                            }
                            // If no extents were found, the sentinel survives and the origin falls
                            // back to (0,0).
                            if (minX > 1e14)
                            {
                                minX = 0;
                                minY = 0;
                            }

                            // The base point is the lower-left corner of the cloned geometry.
                            // Entities with minimum corners (5,2) and (3,7) give an origin of
                            // (3,2), so the picked insertion point places that corner.
                            newBlock.Origin = new Point3d(minX, minY, 0);
                            ids.Add(blockId);
                        }
                    }

                    transaction.Commit();
                }
                //  Prefix layers
                using (Transaction transaction = clonedDatabase.TransactionManager.StartTransaction())
                {
                    // Renaming happens in the side database, so the target's existing layers are
                    // untouched and the cloned block brings its layers in under the prefixed
                    // names. Every prefixed layer is also switched on.
                    using (LayerTable lt = transaction.GetObject(clonedDatabase.LayerTableId, OpenMode.ForWrite, false) as LayerTable)
                    {
                        foreach (ObjectId ltrId in lt)
                        {
                            using (LayerTableRecord ltr = transaction.GetObject(ltrId, OpenMode.ForWrite) as LayerTableRecord)
                            {
                                if (ltr.Name != LAYER_0)
                                {
                                    ltr.Name = string.Format("{0}_{1}", CAD_DETAIL, ltr.Name);
                                    ltr.IsOff = false;
                                }
                            }
                        }
                    }
                    transaction.Commit();
                }

                if (ids.Count > 0)
                {
                    using (IdMapping idMap = new IdMapping())
                    {
                        // Cloning into the target's block table copies the new block record and
                        // what it references from the side database.
                        targetDoc.Database.WblockCloneObjects(ids, targetDoc.Database.BlockTableId, idMap, DuplicateRecordCloning.MangleName, false);
                    }
                }
                else
                {
                    throw new System.Exception("\n" + LocalizationManager.GetString("ErrDetailImportFailed", '\n'));
                }
            }


            using (Transaction trans = targetDoc.Database.TransactionManager.StartTransaction())
            {
                using (BlockTable blockTable = trans.GetObject(targetDoc.Database.BlockTableId, OpenMode.ForRead) as BlockTable)
                {
                    // The GUID name finds the clone just made.
                    blockId = blockTable[blockName];
                    using (BlockTableRecord block = (trans.GetObject(blockId, OpenMode.ForRead) as BlockTableRecord))
                    {
                        if (block != null)
                        {
                            InsertBlockJig jig = new InsertBlockJig();

                            Point3d position;
                            // The jig supplies the insertion point. If the user cancels, no
                            // reference is inserted, but the block definition stays in the target
                            // drawing because it was already cloned and the transaction still
                            // commits.
                            if (jig.DragMe(block.ObjectId, out position).Status == PromptStatus.OK)
                            {
                                // The reference goes into the current space, which can be model
                                // space or a layout.
                                using (BlockTableRecord btr = (trans.GetObject(targetDoc.Database.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord))
                                using (BlockReference br = new BlockReference(position, block.ObjectId))
                                {
                                    btr.AppendEntity(br);
                                    trans.AddNewlyCreatedDBObject(br, true);
                                }
                            }
                        }
                        else
                        {
                            throw new System.Exception("\n" + LocalizationManager.GetString("ErrImportedDetailNotFound", '\n'));
                        }
                    }
                    trans.Commit();
                }
            }
        }

        /// <summary>
        /// Shows the message.
        /// </summary>
        /// <param name="targetDoc">The target document.</param>
        public override void ShowMessage(Document targetDoc)
        {
        }
    }
}
