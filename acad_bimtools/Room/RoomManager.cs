/*
 * Creates room tags and room tables and keeps them in step with the closed polylines they
 * describe. InsertRoomTag asks for a name and a level, builds or reuses a tag block for the
 * current scale, fills its attributes from the polyline (area, next free number, a GUID kept in
 * the curve's XData) and lets the user place it. Two static maps, shared by all instances, link
 * each curve to its area attribute and each table to the tag references it lists.
 * UpdateExtensionDictionary saves both maps as handle strings in the model space extension
 * dictionary, and ReloadExtensionDictionary reads them back. When a tracked curve changes,
 * ObjectModified uses the maps to rewrite its area text and refill every known table.
 */
using acad_bimtools.Common;
using acad_bimtools.Properties;
using acad_bimtools.Utils;
using MelroBex;
using NordaRia.ApplicationServices;
using NordaRia.Colors;
using NordaRia.DatabaseServices;
using NordaRia.EditorInput;
using NordaRia.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Application = NordaRia.ApplicationServices.Application;
using AttributeCollection = NordaRia.DatabaseServices.AttributeCollection;
using Table = NordaRia.DatabaseServices.Table;

namespace acad_bimtools.Room
{
    using Settings = acad_bimtools.Properties.Settings;
    public class RoomManager
    { 
        /// <summary>
        /// Registered application name under which the curve GUID is stored in XData; GUID lookups
        /// read XData under this name.
        /// </summary>
        static string appName = "BT_ROOM_APP";
        /// <summary>
        /// Static, so it is shared by every RoomManager and every open document: it maps the id
        /// pointer of a tracked polyline to the id pointer of its area attribute. Pointers hold
        /// only for the session, so this map is rebuilt from stored handles on reload.
        /// </summary>
        static Dictionary<IntPtr, IntPtr> mCurveIdToTextRefId = new Dictionary<IntPtr, IntPtr>();
        /// <summary>
        /// Static map from each room table id to the tag references whose rows it shows;
        /// ObjectModified refills every table listed here.
        /// </summary>
        static Dictionary<ObjectId, TableData> mTables= new Dictionary<ObjectId, TableData>();
        /// <summary>
        /// Holds the tag reference ids of one table; their list order is the row order.
        /// </summary>
        public class TableData
        {
            public List<ObjectId> objIds;
        }

        /// <summary>
        /// Name of the annotation scale context collection, used when the tag block is annotative.
        /// </summary>
        private const string annoScalesDict = "ACDB_ANNOTATIONSCALES";
        private string roomBlock;
        /// <summary>
        /// Creates the attribute definitions when GetRoomTagBlockId defines a new tag block.
        /// </summary>
        private BlockManager blockManager;

        public RoomManager(string roomBlock)
        {
            this.roomBlock = roomBlock;
            blockManager = new BlockManager();
        }

        public void InsertNewRoomTag(Document doc, ObjectId curveId, string blockName)
        {
        }

        /// <summary>
        /// Gives the polyline a new GUID in XData under appName and returns it, so the caller can
        /// store it as the ID_KRIVKY attribute text.
        /// </summary>
        public string AttachNewGUIDToPolyline(Polyline poly, Transaction tr)
        {
            // Runs first so that appName is in the RegApp table before the XData names it.
            EnsureApplicationRegistration(poly.Database);

            string newGuid = Guid.NewGuid().ToString();
            ResultBuffer resBuf = new ResultBuffer(
                new TypedValue((int)DxfCode.ExtendedDataRegAppName, appName),
                new TypedValue((int)DxfCode.ExtendedDataAsciiString, newGuid)           // The GUID
            );

            // InsertRoomTag opens the polyline for read, so it is upgraded to write only when
            // needed before the XData is set.
            if (!poly.IsWriteEnabled)
            {
                poly.UpgradeOpen();
            }
            poly.XData = resBuf;
            return newGuid;
        }

        // Ensures the application is registered in XData
        public void EnsureApplicationRegistration(Database db)
        {
            // Runs in a transaction of its own, started while InsertRoomTag's transaction is still
            // open, and commits even when nothing was added.
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                RegAppTable regTable = (RegAppTable)tr.GetObject(db.RegAppTableId, OpenMode.ForRead);
                // The record is added only once; later calls find it and change nothing.
                if (!regTable.Has(appName))
                {
                    regTable.UpgradeOpen();
                    RegAppTableRecord newRegApp = new RegAppTableRecord { Name = appName };
                    regTable.Add(newRegApp);
                    tr.AddNewlyCreatedDBObject(newRegApp, true);
                }
                tr.Commit();
            }
        }

        /// <summary> 
        ///     Vloží novou značku místnosti na danou křivku.
        /// </summary>
        public void InsertRoomTag(Document doc, ObjectId curveId, string blockName)
        {
            Settings settings = Settings.Default;
            using (Transaction tx = doc.Database.TransactionManager.StartTransaction())
            {
                // Only a closed Polyline is accepted; an open one throws with a localized message
                // before any prompt appears.
                Polyline poly = tx.GetObject(curveId, OpenMode.ForRead) as Polyline;
                if (!poly.Closed)
                {
                    throw new Exception("\n" + LocalizationManager.GetString("ErrRoomTagCurveNotClosed"));
                }

                // The name prompt allows spaces and takes Enter as the localized default; a cancel
                // returns before Commit, so the transaction is disposed and nothing is written.
                PromptStringOptions nameOptions = new PromptStringOptions("\n" + LocalizationManager.GetString("PromptRoomNumber"));
                nameOptions.AllowSpaces = true;
                nameOptions.UseDefaultValue = true;
                nameOptions.DefaultValue = LocalizationManager.GetString("Room");
                PromptResult nameResult = doc.Editor.GetString(nameOptions);
                if (nameResult.Status != PromptStatus.OK)
                {
                    return;
                }

                PromptStringOptions levelOptions = new PromptStringOptions("\n" + LocalizationManager.GetString("PromptLevelNumber"));
                levelOptions.UseDefaultValue = true;
                // The level defaults to App.roomLevel, and the answer is stored back there, so the
                // next tag or table offers the same level.
                levelOptions.DefaultValue = App.roomLevel;
                PromptResult levelResult = doc.Editor.GetString(levelOptions);
                if (levelResult.Status != PromptStatus.OK)
                {
                    return;
                }
                App.roomLevel = levelResult.StringResult;

                StyleManager styleManager = new StyleManager();
                // Style named after the scale, with height Scale×3: at scale 100 that is BT_100,
                // 300 units high.
                ObjectId textStyleId = styleManager.CreateTextStyle(doc, $"BT_{settings.Scale}", settings.Scale * 3, settings.Font, false, false, settings.WidthFactor, 0);
                LayerManager layerManager = new LayerManager();
                ObjectId layerId = layerManager.CreateLayer(doc, "BT_" + LocalizationManager.GetString("RoomTagBlock"), Color.FromColorIndex(ColorMethod.ByLayer, 131), LineWeight.LineWeight015);

                BlockTable bt = tx.GetObject(doc.Database.BlockTableId, OpenMode.ForRead) as BlockTable;
                // Returns the tag block for the current scale and defines it on first use.
                ObjectId blockId = GetRoomTagBlockId(blockName, bt, tx, layerId, textStyleId);

                BlockTableRecord btrBlock = tx.GetObject(blockId, OpenMode.ForRead) as BlockTableRecord;
                // Next free two-digit number on this level among the existing references of that
                // block.
                int roomNumber = GetRoomNumber(levelResult.StringResult, btrBlock, tx);

                tx.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);

                // get a block table record.  Designate that we will write to it.
                using (BlockTableRecord btr = tx.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord)
                {
                    // register event handler
                    doc.Database.ObjectModified -= ObjectModified;
                    // Removing the handler before adding it keeps one subscription per database,
                    // however many tags are inserted.
                    doc.Database.ObjectModified += ObjectModified;


                    // create a new block reference
                    BlockReference bref = new BlockReference(new Point3d(0, 0, 0), btrBlock.ObjectId);
                    // The reference is built at the origin and moved into the current UCS; the jig
                    // then sets its final position.
                    bref.TransformBy(doc.Editor.CurrentUserCoordinateSystem);

                    // add the new object to the block table & transaction
                    btr.AppendEntity(bref);
                    tx.AddNewlyCreatedDBObject(bref, true);

                    // Check the annotative state of the block table record
                    if (btrBlock.Annotative == AnnotativeStates.True)
                    {
                        ObjectContextCollection contextCollection = doc.Database.ObjectContextManager.GetContextCollection(annoScalesDict);
                        // Annotative blocks get the current annotation scale as a context; any
                        // other block is scaled by its unit factor instead.
                        bref.AddContext(contextCollection.CurrentContext);
                    }
                    else
                    {
                        bref.ScaleFactors = new Scale3d(bref.UnitFactor);
                    }

                    // Open up all attribute definitions in block template and add them to the block reference
                    Dictionary<ObjectId, ObjectId> refIdToDef = new Dictionary<ObjectId, ObjectId>();
                    // refIdToDef pairs each new attribute reference with its definition, so the
                    // jig can lay out the attributes again as the block moves.
                    if (btrBlock.HasAttributeDefinitions)
                    {

                        // We may have attributes
                        foreach (ObjectId attId in btrBlock)
                        {

                            // Look for the attribute
                            AttributeDefinition attDef = tx.GetObject(attId, OpenMode.ForRead) as AttributeDefinition;
                            if (attDef != null)
                            {
                                // Constant attributes live only in the definition and get no
                                // reference.
                                if (!attDef.Constant)
                                {

                                    // For each AttributeDefinition object, create a new AttributeReference object
                                    AttributeReference attRef = new AttributeReference();

                                    // Set the value of the attribution reference with the attribution definition
                                    attRef.SetAttributeFromBlock(attDef, bref.BlockTransform);

                                    attRef.TextString = attDef.TextString;

                                    ObjectId attRefId;
                                    // The tag decides the content; any tag not listed keeps the
                                    // definition's default text.
                                    switch (attDef.Tag)
                                    {
                                        case "PLOCHA_MISTNOSTI":
                                            // The area is divided by 1,000,000 and labelled m²:
                                            // 12,500,000 becomes "12.50 m²", with N2 using the
                                            // current culture's separators.
                                            double area = poly.Area / 1000000;
                                            attRef.TextString = area.ToString("N2") + " m²";
                                            break;
                                        case "NAZEV_MISTNOSTI":
                                            attRef.TextString = nameResult.StringResult;
                                            break;
                                        case "CISLO_MISTNOSTI":
                                            // Level, a dot and the number padded to two digits:
                                            // level 2 and number 5 give "2.05".
                                            attRef.TextString = levelResult.StringResult + "." + $"{roomNumber:00}";
                                            break;
                                        case "ID_KRIVKY":
                                            // Each new tag gives its curve a new GUID and stores
                                            // it here, so FillRoomTableData can find the curve
                                            // again by it.
                                            attRef.TextString = AttachNewGUIDToPolyline(poly, tx);
                                            break;
                                        default:
                                            attRef.TextString = attDef.TextString;
                                            break;
                                    }

                                    // AppendAttribute returns the id that goes into refIdToDef
                                    // below.
                                    attRefId = bref.AttributeCollection.AppendAttribute(attRef);

                                    // Only the area attribute is tracked: stale pairs are dropped,
                                    // the curve is mapped to this attribute (replacing an earlier
                                    // tag of the same curve), and both maps are written to the
                                    // drawing.
                                    if (attDef.Tag == "PLOCHA_MISTNOSTI")
                                    {
                                        CleanupDictionary(doc, tx);
                                        mCurveIdToTextRefId[poly.Id.OldIdPtr] = attRef.Id.OldIdPtr;
                                        UpdateExtensionDictionary(doc, tx);
                                    }

                                    // and add it to the transaction, so it's opened for write
                                    tx.AddNewlyCreatedDBObject(attRef, true);

                                    // Add the attribute ids to the list of those for the block reference object
                                    refIdToDef.Add(attRefId, attDef.ObjectId);

                                }
                            }
                        }
                        // Attributes are there
                    }

                    BlockEntityJig jig = new BlockEntityJig(doc.Editor.CurrentUserCoordinateSystem, tx, bref, refIdToDef);
                    // If the drag does not end with OK, the method returns before Commit, so the
                    // new block, its attributes, the GUID and the dictionary records are rolled
                    // back together.
                    if (jig.Run() != PromptStatus.OK)
                    {
                        return;
                    }
                }
                tx.Commit();
            }
        }

        /// <summary>
        /// Called for each object modified in a database where it is subscribed; it acts only for
        /// curves in the map. In a transaction of its own it first refills every registered table,
        /// then opens the curve's area attribute and writes the new area in the same format as
        /// InsertRoomTag. Any exception is written to the console and the change is dropped.
        /// </summary>
        public static void ObjectModified(object sender, ObjectEventArgs args)
        {
            if (mCurveIdToTextRefId.ContainsKey(args.DBObject.Id.OldIdPtr))
            {
                Document doc = Application.DocumentManager.MdiActiveDocument;
                IntPtr attrPtr = mCurveIdToTextRefId[args.DBObject.Id.OldIdPtr];

                try
                {
                    Polyline poly = args.DBObject as Polyline;

                    using (Transaction tx = args.DBObject.Database.TransactionManager.StartTransaction())
                    {
                        // update Table
                        if (mTables.Count > 0)
                        {
                            foreach (var item in mTables)
                            {
                                Table tb = tx.GetObject(item.Key, OpenMode.ForWrite) as Table;
                                TableData tableData = mTables[item.Key];
                                // The columns are rebuilt from the current settings, so a settings
                                // change alters which attribute fills each column on the next
                                // refill.
                                List<TableColumn> columns = GetTableColumns();
                                FillRoomTableData(appName, doc, tx, tableData.objIds, tb, columns);
                            }
                        }

                        // The stored pointer is turned back into an ObjectId to open the area
                        // attribute for write.
                        ObjectId id = new ObjectId(attrPtr);
                        AttributeReference areaAttRef = tx.GetObject(id, OpenMode.ForWrite) as AttributeReference;
                        // Same conversion as in InsertRoomTag: 7,500,000 drawing units show as
                        // "7.50 m²".
                        double area = poly.Area / 1000000;
                        areaAttRef.TextString = area.ToString("N2") + " m²";
                        tx.Commit();
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }

            }
        }

        /// <summary>
        /// Restores both static maps from the Xrecords in the model space extension dictionary and
        /// subscribes ObjectModified for this database. Each record, when present, replaces its
        /// whole map; a drawing without the records leaves the maps as they were. Every exception
        /// is caught and written to the console.
        /// </summary>
        public static void ReloadExtensionDictionary(Document doc, Transaction tx)
        {
            // The same remove-then-add pattern as InsertRoomTag, so repeated reloads keep one
            // subscription.
            doc.Database.ObjectModified -= ObjectModified;
            doc.Database.ObjectModified += ObjectModified;
            try
            {
                // The document is locked while model space is opened for write and a dictionary
                // may be created.
                using (DocumentLock docLock = doc.LockDocument())
                {
                    using (BlockTable bt = tx.GetObject(doc.Database.BlockTableId, OpenMode.ForRead) as BlockTable)
                    {
                        BlockTableRecord btr = bt[BlockTableRecord.ModelSpace].GetObject(OpenMode.ForWrite) as BlockTableRecord;
                        try
                        {
                            // A drawing without an extension dictionary gets an empty one, so
                            // neither key below is found and neither map is touched.
                            if (btr.ExtensionDictionary == ObjectId.Null)
                            {
                                try
                                {
                                    btr.UpgradeOpen();
                                    btr.CreateExtensionDictionary();
                                    btr.DowngradeOpen();
                                }
                                catch (Exception e)
                                {
                                    Console.WriteLine(e.ToString());
                                }
                            }
                            string tagKey = "BT_ROOM_TAG_DICTIONARY";
                            DBDictionary tagExtDict = (DBDictionary)tx.GetObject(btr.ExtensionDictionary, OpenMode.ForRead);
                            if (tagExtDict.Contains(tagKey))
                            {
                                var tagRecordId = tagExtDict.GetAt(tagKey);
                                var tagRecord = tx.GetObject(tagRecordId, OpenMode.ForRead) as Xrecord;
                                using (ResultBuffer resultBuffer = tagRecord.Data)
                                {
                                    TypedValue[] val = resultBuffer.AsArray();
                                    // Only the first value is read; UpdateExtensionDictionary
                                    // writes the whole handle string as that single value.
                                    TypedValue tv = val[0];
                                    String value = tv.Value as String;
                                    ProcessValueToDictionary(doc, value);
                                }
                            }

                            {
                                string tableKey = "BT_ROOM_TABLE_DICTIONARY";
                                {
                                    // The table record sits in the same extension dictionary under
                                    // its own key.
                                    DBDictionary tableExtDict = (DBDictionary)tx.GetObject(btr.ExtensionDictionary, OpenMode.ForRead);
                                    if (tableExtDict.Contains(tableKey))
                                    {
                                        var tableRecordId = tableExtDict.GetAt(tableKey);
                                        var tableRecord = tx.GetObject(tableRecordId, OpenMode.ForRead) as Xrecord;
                                        using (ResultBuffer resultBuffer2 = tableRecord.Data)
                                        {
                                            TypedValue[] val = resultBuffer2.AsArray();
                                            TypedValue tv = val[0];
                                            String value = tv.Value as String;
                                            ProcessValueToTableDictionary(doc, value);
                                        }
                                    }
                                }
                            }
                        }
                        finally
                        {
                            btr?.Dispose();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }

        }

        /// <summary>
        /// Parses "curveHandle&gt;attributeHandle;" items, e.g. "1234&gt;1240;1300&gt;1306;" gives
        /// two entries, and turns each decimal handle into an id pointer for this document. The map
        /// is cleared first, so the stored text replaces it instead of merging into it.
        /// </summary>
        private static void ProcessValueToDictionary(Document doc, String value)
        {
            mCurveIdToTextRefId.Clear();

            // Splitting leaves an empty piece after the last ";", which has no ">" and is skipped.
            string[] items = value.Split(';');
            foreach (string item in items)
            {
                if (item.Contains(">"))
                {
                    string[] pair = item.Split('>');
                    // The conversions run outside the try, so a non-numeric handle throws out to
                    // ReloadExtensionDictionary's catch.
                    Int64 key = Convert.ToInt64(pair[0]);
                    Int64 val = Convert.ToInt64(pair[1]);

                    try
                    {
                        IntPtr iKey = getObjectForHandle(doc, key);
                        IntPtr iValue = getObjectForHandle(doc, val);
                        // A pair whose lookup throws, or whose curve is already in the map, is
                        // dropped by the empty catch.
                        mCurveIdToTextRefId.Add(iKey, iValue);
                    }
                    catch (Exception ex)
                    {

                    }
                }
            }
        }

        /// <summary>
        /// Parses "tableHandle&gt;ref,ref,...,;" items: "2000&gt;1500,1520,;" maps table 2000 to
        /// two tag references in that order. The trailing comma leaves an empty piece whose
        /// conversion throws and is skipped by the inner catch, and any other unreadable reference
        /// is skipped the same way.
        /// </summary>
        private static void ProcessValueToTableDictionary(Document doc, String value)
        {
            mTables.Clear();

            string[] items = value.Split(';');
            foreach (string item in items)
            {
                if (item.Contains(">"))
                {
                    string[] pair = item.Split('>');
                    try
                    {
                        Int64 key = Convert.ToInt64(pair[0]);
                        IntPtr iKey = getObjectForHandle(doc, key);

                        // The references are kept in their written order, which is the table's row
                        // order.
                        string[] refHandles = pair[1].Split(',');
                        List<ObjectId> refs = new List<ObjectId>();
                        foreach (string refHandle in refHandles)
                        {
                            try
                            {
                                Int64 val = Convert.ToInt64(refHandle);
                                IntPtr refPtr = getObjectForHandle(doc, val);
                                refs.Add(new ObjectId(refPtr));
                            }
                            catch (Exception ex)
                            {

                            }

                        }

                        TableData td = new TableData();
                        td.objIds = refs;

                        // A failure on the table handle, or a table already in the map, drops the
                        // whole item.
                        mTables.Add(new ObjectId(iKey), td);

                    }
                    catch (Exception ex)
                    {

                    }
                }
            }
        }

        /// <summary>
        /// Turns a stored handle value into an id pointer that holds for the current session only.
        /// </summary>
        private static IntPtr getObjectForHandle(Document doc, long val)
        {
            Handle handle = new Handle(val);
            ObjectId id = doc.Database.GetObjectId(false, handle, 0);
            return id.OldIdPtr;
        }

        // Extension Dictionary to remember curve/text pairs
        private static void UpdateExtensionDictionary(Document doc, Transaction tx)
        {
            // Stale entries are dropped first, so the loops below meet only objects that still
            // open.
            CleanupDictionary(doc, tx);

            // Builds "curveHandle>attributeHandle;" for each pair: curve 1234 with attribute 1240
            // gives "1234>1240;". Handles, unlike id pointers, stay the same when the drawing is
            // saved and reopened.
            string curveTextHandles = "";
            foreach (KeyValuePair<IntPtr, IntPtr> item in mCurveIdToTextRefId)
            {
                try
                {
                    long curveID = getHandleForObject(doc, tx, item.Key);
                    long textID = getHandleForObject(doc, tx, item.Value);
                    curveTextHandles = curveTextHandles + curveID.ToString() + ">" + textID.ToString() + ";";
                }
                catch (Exception ex)
                {
                    mCurveIdToTextRefId.Remove(item.Key);
                }
            }

            // Each table becomes "tableHandle>ref,ref,...,;" with a comma after its last
            // reference, which the reader skips.
            string tableRefHandles = "";
            foreach (var item in mTables)
            {
                try
                {
                    long tbl = getHandleForObject(doc, tx, item.Key.OldIdPtr);
                    tableRefHandles = tableRefHandles + tbl.ToString() + ">";
                    foreach (var objectId in item.Value.objIds)
                    {
                        long val = getHandleForObject(doc, tx, objectId.OldIdPtr);
                        tableRefHandles = tableRefHandles + val.ToString() + ",";
                    }
                    tableRefHandles += ";";
                }
                catch (Exception ex)
                {
                    mTables.Remove(item.Key);
                }
            }

            using (BlockTable bt = tx.GetObject(doc.Database.BlockTableId, OpenMode.ForRead) as BlockTable)
            {
                using (BlockTableRecord btr = bt[BlockTableRecord.ModelSpace].GetObject(OpenMode.ForWrite) as BlockTableRecord)
                {
                    // Same creation step as in ReloadExtensionDictionary, for a model space that
                    // has no extension dictionary yet.
                    if (btr.ExtensionDictionary == ObjectId.Null)
                    {
                        btr.UpgradeOpen();
                        btr.CreateExtensionDictionary();
                        btr.DowngradeOpen();
                    }

                    string keyF = "BT_ROOM_TAG_DICTIONARY";

                    DBDictionary dbF = (DBDictionary)tx.GetObject(btr.ExtensionDictionary, OpenMode.ForWrite);
                    using (Xrecord xrF = new Xrecord())
                    {
                        dbF.UpgradeOpen();
                        using (ResultBuffer rbF = new ResultBuffer())
                        {
                            // The whole string is stored as one text value;
                            // ReloadExtensionDictionary reads only that first value.
                            rbF.Add(new TypedValue((int)DxfCode.Text, curveTextHandles));
                            xrF.Data = rbF;
                            // SetAt under a fixed key replaces the earlier Xrecord, so each call
                            // stores the complete current map rather than a change.
                            dbF.SetAt(keyF, xrF);
                            tx.AddNewlyCreatedDBObject(xrF, true);
                        }
                    }

                    string keyV = "BT_ROOM_TABLE_DICTIONARY";

                    DBDictionary dbV = (DBDictionary)tx.GetObject(btr.ExtensionDictionary, OpenMode.ForWrite);
                    using (Xrecord xrV = new Xrecord())
                    {
                        dbV.UpgradeOpen();
                        using (ResultBuffer rbV = new ResultBuffer())
                        {
                            rbV.Add(new TypedValue((int)DxfCode.Text, tableRefHandles));
                            xrV.Data = rbV;
                            dbV.SetAt(keyV, xrV);
                            tx.AddNewlyCreatedDBObject(xrV, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Drops map entries whose objects can no longer be opened in the transaction; the handles
        /// read along the way are not used, only the exception matters. A table entry is dropped
        /// whole if the table or any one of its references fails.
        /// </summary>
        private static void CleanupDictionary(Document doc, Transaction tx)
        {
            List<IntPtr> staleCurveIds = new List<IntPtr>();
            foreach (KeyValuePair<IntPtr, IntPtr> item in mCurveIdToTextRefId)
            {
                try
                {
                    long curveID = getHandleForObject(doc, tx, item.Key);
                    long textID = getHandleForObject(doc, tx, item.Value);
                }
                catch (Exception)
                {
                    staleCurveIds.Add(item.Key);
                }
            }
            // Stale keys are removed after the loop because a Dictionary cannot be changed while
            // it is being enumerated.
            foreach (IntPtr item in staleCurveIds)
            {
                mCurveIdToTextRefId.Remove(item);
            }

            List<ObjectId> staleTableIds = new List<ObjectId>();
            foreach (var item in mTables)
            {
                try
                {
                    long tbl = getHandleForObject(doc, tx, item.Key.OldIdPtr);
                    foreach (var objectId in item.Value.objIds)
                    {
                        long val = getHandleForObject(doc, tx, objectId.OldIdPtr);
                    }
                }
                catch (Exception)
                {
                    staleTableIds.Add(item.Key);
                }
            }
            foreach (ObjectId item in staleTableIds)
            {
                mTables.Remove(item);
            }
        }

        /// <summary>
        /// Opens the object to read its handle value, so it throws for an id that no longer opens;
        /// CleanupDictionary relies on that.
        /// </summary>
        private static long getHandleForObject(Document doc, Transaction tx, IntPtr value)
        {
            ObjectId oid = new ObjectId(value);
            return tx.GetObject(oid, OpenMode.ForRead).Handle.Value;
        }

        /// <summary>
        /// Looks up or defines the tag block named after the scale, e.g. "Tag" at scale 100 becomes
        /// "Tag_100". An existing block is returned unchanged, so changes to RName, RArea or
        /// WidthFactor reach only blocks defined later at a new scale.
        /// </summary>
        private ObjectId GetRoomTagBlockId(String blockName, BlockTable bt, Transaction tx, ObjectId layerId, ObjectId textStyleId)
        {
            Settings settings = Settings.Default;
            blockName = $"{blockName}_{settings.Scale}";

            // Parent of the block
            ObjectId btrId = ObjectId.Null;
            if (bt.Has(blockName))
            {
                btrId = bt[blockName];
            }
            else
            {
                using (BlockTableRecord btr = new BlockTableRecord())
                {
                    btr.Name = blockName;
                    // The block table is upgraded to write only on this path, where a block is
                    // added.
                    bt.UpgradeOpen();
                    btrId = bt.Add(btr);
                    tx.AddNewlyCreatedDBObject(btr, true);

                    // Attributes stack downward from the block origin in steps scaled by Scale:
                    // number at 0 (height 4×Scale), name at −6×Scale, area at −10.5×Scale, then
                    // the five hidden ones from −13×Scale in steps of 1.5×Scale; at scale 100 that
                    // is 0, −600, −1050, −1300, −1450, −1600, −1750 and −1900.
                    BlockAttribute numberAttr = new BlockAttribute();
                    numberAttr.Text = "000";
                    numberAttr.Tag = "CISLO_MISTNOSTI";
                    numberAttr.Prompt = LocalizationManager.GetString("RoomNumber");
                    numberAttr.TextHeight = settings.Scale * 4;
                    numberAttr.WidthFactor = settings.WidthFactor;
                    blockManager.CreateAttribute(btr, new Point3d(0, 0, 0), numberAttr, layerId, textStyleId);

                    BlockAttribute nameAttr = new BlockAttribute();
                    nameAttr.Text = LocalizationManager.GetString("Room");
                    nameAttr.Tag = "NAZEV_MISTNOSTI";
                    nameAttr.Prompt = LocalizationManager.GetString("RoomName");
                    nameAttr.TextHeight = settings.Scale * 3;
                    nameAttr.WidthFactor = settings.WidthFactor;
                    // Visibility of name and area follows the settings at the time the block is
                    // defined.
                    nameAttr.IsHidden = !settings.RName;
                    blockManager.CreateAttribute(btr, new Point3d(0, settings.Scale * -6, 0), nameAttr, layerId, textStyleId);

                    BlockAttribute areaAttr = new BlockAttribute();
                    areaAttr.Text = "";
                    areaAttr.Tag = "PLOCHA_MISTNOSTI";
                    areaAttr.Prompt = LocalizationManager.GetString("RoomArea");
                    areaAttr.TextHeight = settings.Scale * 2;
                    areaAttr.WidthFactor = settings.WidthFactor;
                    areaAttr.IsHidden = !settings.RArea;
                    blockManager.CreateAttribute(btr, new Point3d(0, settings.Scale * -10.5, 0), areaAttr, layerId, textStyleId);


                    // ID_KRIVKY holds the curve link and is both hidden and AbsolutelyHidden; the
                    // floor, wall, ceiling and note attributes are hidden in the tag and appear as
                    // table columns when enabled.
                    List<BlockAttribute> battList = new List<BlockAttribute>();
                    battList.Add(new BlockAttribute()
                    {
                        Text = "",
                        Tag = "ID_KRIVKY",
                        Prompt = LocalizationManager.GetString("CurveId"),
                        TextHeight = settings.Scale,
                        WidthFactor = 1,
                        IsHidden = true,
                        AbsolutelyHidden = true
                    });
                    battList.Add(new BlockAttribute()
                    {
                        Text = "",
                        Tag = "PODLAHA",
                        Prompt = LocalizationManager.GetString("Floor"),
                        TextHeight = settings.Scale,
                        WidthFactor = 1,
                        IsHidden = true,
                    });
                    battList.Add(new BlockAttribute()
                    {
                        Text = "",
                        Tag = "STENY",
                        Prompt = LocalizationManager.GetString("walls"),
                        TextHeight = settings.Scale,
                        WidthFactor = 1,
                        IsHidden = true,
                    });
                    battList.Add(new BlockAttribute()
                    {
                        Text = "",
                        Tag = "STROP",
                        Prompt = LocalizationManager.GetString("Ceiling"),
                        TextHeight = settings.Scale,
                        WidthFactor = 1,
                        IsHidden = true,
                    });
                    battList.Add(new BlockAttribute()
                    {
                        Text = "",
                        Tag = "POZNAMKA",
                        Prompt = LocalizationManager.GetString("note"),
                        TextHeight = settings.Scale,
                        WidthFactor = 1,
                        IsHidden = true,
                    });
                    // The first hidden attribute starts below the area text; each one after it is
                    // placed 1.5×Scale lower.
                    double posy = -settings.Scale * 13;
                    foreach (var item in battList)
                    {
                        blockManager.CreateAttribute(btr, new Point3d(0, posy, 0), item, layerId, textStyleId);
                        posy -= settings.Scale*1.5;
                    }

                }
            }

            return btrId;
        }

        /// <summary>
        /// Builds and evaluates a field that reads the polyline's Area through its session id
        /// pointer, with the same 1e-6 factor that the table's area cells use.
        /// </summary>
        private NordaRia.DatabaseServices.Field GetAreaField(NordaRia.DatabaseServices.Polyline polyline)
        {
            string strKey = polyline.Id.OldIdPtr.ToString();

            Field areaField = new Field(
                string.Format("%<\\AcObjProp.16.2 Object(%<\\_ObjId {0}>%).Area \\f \"%lu2%pr2%ps[, m²]%ds44%ct8[1e-006]\">%", strKey));
            areaField.Evaluate();

            return areaField;
        }

        /// <summary>
        /// Returns the lowest number from 1 to 99 not yet used on the level by a reference of the
        /// block. Only the CISLO_MISTNOSTI attribute counts, and only its last two digits: with
        /// level 2 and tags 2.01, 2.02 and 2.04 the result is 3. When all 99 numbers are taken,
        /// FirstOrDefault yields 0.
        /// </summary>
        private int GetRoomNumber(string level, BlockTableRecord block, Transaction tx)
        {
            HashSet<int> occupiedNumbers = new HashSet<int>();
            ObjectIdCollection ids = block.GetBlockReferenceIds(true, true);
            foreach (ObjectId id in ids)
            {
                using (BlockReference refer = tx.GetObject(id, OpenMode.ForRead) as BlockReference)
                {
                    foreach (ObjectId attrId in refer.AttributeCollection)
                    {
                        using (AttributeReference attRef = tx.GetObject(attrId, OpenMode.ForRead) as AttributeReference)
                        {
                            if (string.Equals(attRef.Tag, "CISLO_MISTNOSTI"))
                            {
                                // "21.05" does not start with "2.", so tags on level 21 do not
                                // block numbers on level 2.
                                if (attRef.TextString.StartsWith(level + "."))
                                {
                                    Match m = Regex.Match(attRef.TextString, @"\d{2}$");
                                    if (m.Success)
                                    {
                                        occupiedNumbers.Add(Convert.ToInt16(m.Groups[0].Value));
                                    }
                                }
                                // The search stops at the first number attribute of each
                                // reference, whether or not it was on the level.
                                break;
                            }
                        }
                    }
                }
            }
            int freeNumber = Enumerable.Range(1, 99).Except(occupiedNumbers).OrderBy(x => x).FirstOrDefault();

            return freeNumber;
        }

        /// <summary>
        /// Asks for a level, collects every reference of the tag block for the current scale whose
        /// number starts with that level and a dot, sorts them by that number and asks where to
        /// place the table. A missing block, no references or no match on the level each print a
        /// localized message and abort.
        /// </summary>
        public void CreateRoomTable(string roomBlockName)
        {
            Settings settings = Settings.Default;

            StyleManager styleManager = new StyleManager();
            LayerManager layerManager = new LayerManager();

            Document doc = Application.DocumentManager.MdiActiveDocument;

            PromptStringOptions pso = new PromptStringOptions("\n" + LocalizationManager.GetString("PromptLevelNumber"));
            pso.UseDefaultValue = true;
            pso.DefaultValue = App.roomLevel;
            PromptResult pr = doc.Editor.GetString(pso);
            if (pr.Status != PromptStatus.OK)
            {
                return;
            }
            string checkedLevel = pr.StringResult;

            using (Transaction tx = doc.Database.TransactionManager.StartTransaction())
            {
                // Only tags for the current Scale are listed, because the block name carries the
                // scale.
                string roomBlockCurrentName = $"{roomBlockName}_{settings.Scale}";
                BlockTable bt = tx.GetObject(doc.Database.BlockTableId, OpenMode.ForRead) as BlockTable;
                if (!bt.Has(roomBlockCurrentName))
                {
                    doc.Editor.WriteMessage(
                    "\n" + LocalizationManager.GetString("RoomLabelNotFound"));
                    tx.Abort(); return;
                }

                ObjectIdCollection ids = (tx.GetObject(bt[roomBlockCurrentName], OpenMode.ForRead) as BlockTableRecord).GetBlockReferenceIds(true, false);
                if (ids == null || ids.Count == 0)
                {
                    doc.Editor.WriteMessage(
                    "\n" + LocalizationManager.GetString("RoomLabelNotFound"));
                    tx.Abort();
                    return;
                }

                Dictionary<ObjectId, string> allRefs = new Dictionary<ObjectId, string>();
                foreach (ObjectId id in ids)
                {
                    using (BlockReference refer = tx.GetObject(id, OpenMode.ForRead) as BlockReference)
                    {
                        if (refer.AttributeCollection.Count > 0)
                        {
                            foreach (ObjectId attrId in refer.AttributeCollection)
                            {
                                using (AttributeReference attRef = tx.GetObject(attrId, OpenMode.ForRead) as AttributeReference)
                                {
                                    // Each reference is added once at most, because the loop
                                    // breaks at its first matching number attribute.
                                    if (string.Equals(attRef.Tag, "CISLO_MISTNOSTI") && attRef.TextString.StartsWith(checkedLevel + "."))
                                    {
                                        allRefs.Add(id, attRef.TextString);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                //sort the block references
                var sortedFilteredRefs = allRefs.OrderBy(x => x.Value).Select(v => v.Key).ToList();
                // The numbers are compared as text; the two-digit padding keeps 2.09 before 2.10.
                // An empty list here means the block has references, but none on this level.
                if (sortedFilteredRefs.Count == 0)
                {
                    doc.Editor.WriteMessage(string.Format(
                    "\n" + LocalizationManager.GetString("RoomLabelLevelNotFound"), checkedLevel));
                    tx.Abort();
                    return;
                }

                PromptPointResult pointResult = doc.Editor.GetPoint("\n" + LocalizationManager.GetString("PromptRoomTablePoint") + ": ");
                // A cancelled point prompt still reaches Commit, with nothing added.
                if (pointResult.Status == PromptStatus.OK)
                {
                    CreateRoomTableAtPoint(appName, settings, styleManager, layerManager, doc, tx, bt, sortedFilteredRefs, pointResult);
                }

                tx.Commit();
            }
        }

        /// <summary>
        /// Builds the table: a header row, one row per tag reference and a total row, with three
        /// fixed columns (number, name, area) followed by one column per enabled setting. An error
        /// while filling is shown on the command line, yet the table is still appended to model
        /// space, registered in mTables with its reference list and saved to the extension
        /// dictionary, so later curve edits refill it.
        /// </summary>
        private static void CreateRoomTableAtPoint(String appName, Settings settings, StyleManager styleManager, LayerManager layerManager, Document doc, Transaction tx, BlockTable bt, List<ObjectId> sortedFilteredRefs, PromptPointResult pr)
        {
            // At scale 100, text is 300 high and rows are 600 high; the header row ends up at 900.
            double textSize = settings.Scale * 3;
            double rowHeight = settings.Scale * 6; ;

            using (Table tb = new Table())
            {
                List<TableColumn> columns = new List<TableColumn>();

                columns = GetTableColumns();

                try
                {


                    // This style is named after the text size, so at scale 100 it is BT_300,
                    // whereas the tag style at that scale is BT_100 with the same height.
                    ObjectId textStyleId = styleManager.CreateTextStyle(doc, $"BT_{textSize}", textSize, settings.Font, false, false, settings.WidthFactor, 0);
                    ObjectId layerId = layerManager.CreateLayer(doc, "BT_" + LocalizationManager.GetString("RoomTableLayer"), Color.FromColorIndex(ColorMethod.ByLayer, 131), LineWeight.LineWeight015);
                    // The table's layer and style are set before any rows or columns are added.
                    tb.TableStyle = styleManager.CreateTableStyle(doc, "BT_" + LocalizationManager.GetString("RoomTableStyle"));
                    tb.LayerId = layerId;
                    tb.Position = pr.Value;

                    int currentRow = 0;


                    // Three fixed columns plus one per optional column, e.g. seven when all four
                    // options are on, each 10×Scale wide until the widths below are set.
                    tb.InsertColumns(0, settings.Scale * 10, columns.Count + 3);
                    // A header row is added only if the new table has no rows.
                    if (tb.Rows.Count <= 0)
                        tb.InsertRows(0, rowHeight, 1);

                    int currentColumn = 0;

                    {
                        // The fixed columns are 11, 11 and 15 times Scale wide; each optional
                        // column is 30×Scale, which is 3000 at scale 100.
                        tb.Columns[0].Width = settings.Scale * 11;
                        tb.Columns[1].Width = settings.Scale * 11;
                        tb.Columns[2].Width = settings.Scale * 15;
                        int col;
                        foreach (TableColumn item in columns)
                        {
                            // currentColumn is 0, so the Index from GetTableColumns, which starts
                            // at 3, is used directly as the column position.
                            col = item.Index + currentColumn;
                            tb.Columns[col].Width = settings.Scale * 30;
                        }

                        currentRow = 0;
                        tb.Rows[currentRow].Height = rowHeight + (settings.Scale * 2);
                        tb.Cells[currentRow, 0].TextString = LocalizationManager.GetString("STR_NUMBER_SHORT");
                        tb.Cells[currentRow, 1].TextString = LocalizationManager.GetString("name");
                        // The area header breaks before its unit, so the header row needs the
                        // extra height set below.
                        string areaHeader = LocalizationManager.GetString("AREA") + "\n\r[m²]";
                        tb.Cells[currentRow, 2].TextString = areaHeader;
                        foreach (TableColumn item in columns)
                        {
                            tb.Cells[currentRow, item.Index + currentColumn].TextString = item.Header;
                        }
                        tb.Rows[currentRow].TextHeight = textSize;
                        tb.Rows[currentRow].Height = rowHeight + (settings.Scale * 3);
                        // The header row is centred; only the name column is aligned left, as in
                        // the data rows.
                        tb.Rows[currentRow].IsMergeAllEnabled = false;
                        tb.Rows[currentRow].Alignment = CellAlignment.MiddleCenter;
                        tb.Cells[currentRow, 1].Alignment = CellAlignment.MiddleLeft;

                        FillRoomTableData(appName, doc, tx, sortedFilteredRefs, tb, columns);
                    }

                    // Set the style of all the cells in the table
                    for (int i = 0; i < tb.Rows.Count; i++)
                    {
                        for (int j = 0; j < tb.Columns.Count; j++)
                        {
                            // The style is applied after filling, so the rows inserted by
                            // FillRoomTableData get it as well.
                            tb.Cells[i, j].TextStyleId = textStyleId;
                        }
                    }
                }
                catch (Exception ex)
                {
                    doc.Editor.WriteMessage(ex.Message + "\n");
                }

                BlockTableRecord curSpace;
                curSpace = tx.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                curSpace.AppendEntity(tb);
                tx.AddNewlyCreatedDBObject(tb, true);
                tb.UpdateDataLink(UpdateDirection.SourceToData, UpdateOption.ForceFullSourceUpdate);
                tb.GenerateLayout();
                tb.UpdateDataLink(UpdateDirection.SourceToData, UpdateOption.ForceFullSourceUpdate);


                TableData td = new TableData();
                td.objIds = sortedFilteredRefs;
                // The table is registered with the same list that filled its rows, so
                // ObjectModified refills them in this order.
                mTables.Add(tb.Id, td);

                // Both maps, now with this table, are written in the same transaction that
                // CreateRoomTable commits.
                UpdateExtensionDictionary(doc, tx);
            }
        }

        /// <summary>
        /// Lists the optional columns enabled in Settings and numbers them from 3 upward after the
        /// fixed columns: with only RWall and RNote on, walls get index 3 and the note index 4.
        /// Table creation and ObjectModified both call this, so both follow the current settings.
        /// </summary>
        private static List<TableColumn> GetTableColumns()
        {
            int currentColumn = 2;
            List<TableColumn> columns = new List<TableColumn>();
            Settings settings = Settings.Default;
            if (settings.RFloor)
            {
                currentColumn++;
                columns.Add(new TableColumn
                { Index = currentColumn,
                    Header = LocalizationManager.GetString("Floor"),
                    AttrName = "PODLAHA",

                });
            }
            if (settings.RWall)
            {
                currentColumn++;
                columns.Add(new TableColumn
                {
                    Index = currentColumn,
                    Header = LocalizationManager.GetString("walls"),
                    AttrName = "STENY",

                });
            }
            if (settings.RCeiling)
            {
                currentColumn++;
                columns.Add(new TableColumn
                {
                    Index = currentColumn,
                    Header = LocalizationManager.GetString("Ceiling"),
                    AttrName = "STROP",

                });
            }
            if (settings.RNote)
            {
                currentColumn++;
                columns.Add(new TableColumn
                {
                    Index = currentColumn,
                    Header = LocalizationManager.GetString("NoteShort"),
                    AttrName = "POZNAMKA",

                });
            }

            return columns;
        }

        /// <summary>
        /// Returns the first ASCII string in the entity's XData under appName, which
        /// AttachNewGUIDToPolyline sets to the GUID, or null when the entity has no XData for that
        /// name.
        /// </summary>
        private static string GetGUIDFromEntity(string appName, Entity entity, Transaction tr)
        {
            ResultBuffer rb = entity.GetXDataForApplication(appName);
            if (rb != null)
            {
                foreach (TypedValue tv in rb)
                {
                    if (tv.TypeCode == (int)DxfCode.ExtendedDataAsciiString)
                    {
                        return tv.Value.ToString();
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Scans every block table record, so model space, paper space and block definitions alike,
        /// and returns the first Polyline whose stored GUID equals the one given, or ObjectId.Null.
        /// It runs once for each table row whose curve attribute is not numeric, and its cost grows
        /// with the number of entities in the drawing.
        /// </summary>
        private static ObjectId FindPolylineByGUID(string appName, Document doc, String guid, Transaction tr)
        {
            foreach (ObjectId btrId in (BlockTable)tr.GetObject(doc.Database.BlockTableId, OpenMode.ForRead))
            {
                foreach (ObjectId entId in (BlockTableRecord)tr.GetObject(btrId, OpenMode.ForRead))
                {
                    Entity ent = tr.GetObject(entId, OpenMode.ForRead) as Entity;
                    if (ent is Polyline && GetGUIDFromEntity(appName, ent, tr) == guid)
                    {
                        return entId;
                    }
                }
            }
            return ObjectId.Null; // Not found
        }

        /// <summary>
        /// True for text that parses as a long: "1234" is read as a handle, while a GUID with
        /// hyphens is not numeric and is looked up by GUID.
        /// </summary>
        private static bool IsNumeric(string input)
        {
            return long.TryParse(input, out var num);
        }

        /// <summary>
        /// Writes one row per tag reference from row 1 on, inserting rows when the table is too
        /// short, then a total row after the last filled row. Cells hold field codes pointing at
        /// the number, name and optional attributes and at the curve's Area, so they follow later
        /// edits; only the total is fixed text computed here.
        /// </summary>
        private static void FillRoomTableData(string appName, Document doc, Transaction tx, List<ObjectId> sortedFilteredRefs, Table tb, List<TableColumn> columns)
        {
            Settings settings = Settings.Default;
            double textSize = settings.Scale * 3;
            double rowHeight = settings.Scale * 6; ;
            double areaSum = 0;
            // Row 0 is the header, so data starts at row 1.
            int currentRow = 1;
            foreach (ObjectId id in sortedFilteredRefs)
            {
                BlockReference refer = tx.GetObject(id, OpenMode.ForRead) as BlockReference;
                Dictionary<string, ObjectId> attrDict = new Dictionary<string, ObjectId>();
                foreach (ObjectId attId in refer.AttributeCollection)
                {
                    AttributeReference attRef = tx.GetObject(attId, OpenMode.ForRead) as AttributeReference;
                    // Tag name to attribute id, so the cells below can address attributes by tag.
                    attrDict.Add(attRef.Tag, attRef.Id);
                }

                // Rows are inserted only when missing, so a refill from ObjectModified writes over
                // the existing rows.
                if (tb.Rows.Count <= currentRow)
                    tb.InsertRows(currentRow, rowHeight, 1);

                try
                {
                    ObjectId curveId = new ObjectId();
                    // The ID_KRIVKY text is either a numeric handle or a GUID set by
                    // AttachNewGUIDToPolyline; both paths end in the curve's id.
                    string curveIdAttr = (tx.GetObject(attrDict["ID_KRIVKY"], OpenMode.ForRead) as AttributeReference).TextString;
                    if (IsNumeric(curveIdAttr))
                    {
                        Handle curveHandle = new Handle(Convert.ToInt64(curveIdAttr));
                        curveId = doc.Database.GetObjectId(false, curveHandle, 0);
                    }
                    else
                    {
                        curveId = FindPolylineByGUID(appName, doc, curveIdAttr, tx);
                    }

                    Polyline polyline = tx.GetObject(curveId, OpenMode.ForRead) as Polyline;
                    // The area is summed in raw drawing units and converted once for the total:
                    // rooms of 12,500,000 and 7,500,000 give "20.00".
                    areaSum += polyline.Area;
                    // Number and name cells are fields that read the TextString of the tag
                    // attributes through their id pointers.
                    tb.Cells[currentRow, 0].TextString = string.Format("%<\\AcObjProp Object(%<\\_ObjId {0}>%).TextString>%", attrDict["CISLO_MISTNOSTI"].OldIdPtr.ToString());
                    tb.Cells[currentRow, 1].TextString = string.Format("%<\\AcObjProp Object(%<\\_ObjId {0}>%).TextString>%", attrDict["NAZEV_MISTNOSTI"].OldIdPtr.ToString());
                    // The area cell reads the curve's Area through a field with a 1e-6 factor,
                    // matching the division by 1,000,000 used for the total.
                    tb.Cells[currentRow, 2].TextString = string.Format("%<\\AcObjProp.16.2 Object(%<\\_ObjId {0}>%).Area \\f \"%lu2%pr2%ct8[1e-006]\">%", curveId.OldIdPtr.ToString());
                    foreach (var item in columns)
                    {
                        // Each optional column reads the attribute named by its AttrName; a
                        // reference without that attribute throws into the catch below.
                        tb.Cells[currentRow, item.Index].TextString = string.Format("%<\\AcObjProp Object(%<\\_ObjId {0}>%).TextString>%", attrDict[item.AttrName].OldIdPtr.ToString());
                    }
                    // Formatting
                    tb.Rows[currentRow].TextHeight = textSize;
                    tb.Rows[currentRow].Height = rowHeight;
                    tb.Rows[currentRow].Alignment = CellAlignment.MiddleCenter;
                    tb.Cells[currentRow, 1].Alignment = CellAlignment.MiddleLeft;

                    // A reference that throws before this point leaves currentRow unchanged, so
                    // the next reference writes over that row.
                    currentRow++;
                }
                catch(Exception ex)
                {

                }
            }

            // Total row: a label in the name column and the sum in the area column, without the m²
            // suffix that tag areas carry.
            if (tb.Rows.Count <= currentRow)
                tb.InsertRows(currentRow, rowHeight, 1);
            tb.Cells[currentRow, 2].TextString = (areaSum/1000000).ToString("N2");
            tb.Rows[currentRow].TextHeight = textSize;
            tb.Rows[currentRow].Height = rowHeight;
            tb.Rows[currentRow].Alignment = CellAlignment.MiddleCenter;
            tb.Cells[currentRow, 1].TextString = LocalizationManager.GetString("TOTAL");
            tb.Cells[currentRow, 1].Alignment = CellAlignment.MiddleLeft;
        }




    }
}
