// Stand-in for the CAD host's drawing database (not rebuilt): the in-memory drawing database, its events and services.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NordaRia.DatabaseServices
{
    public delegate void ObjectEventHandler(object sender, ObjectEventArgs e);

    public class ObjectEventArgs : EventArgs
    {
        public ObjectEventArgs(DBObject dbObject) { DBObject = dbObject; }
        public DBObject DBObject { get; }
    }

    /// <summary>Ids of the database's root objects and current settings (saved with the drawing).</summary>
    internal class DatabaseHeader
    {
        internal ObjectId blockTable, layerTable, textStyleTable, regAppTable, namedObjects, clayer, textstyle;
    }

    public partial class Database : IDisposable
    {
        internal readonly Dictionary<long, ObjectId> byHandle = new Dictionary<long, ObjectId>();
        internal long nextHandle = 1;
        internal DatabaseHeader header = new DatabaseHeader();

        public Database() : this(true, false) { }

        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            TransactionManager = new TransactionManager(this);
            ObjectContextManager = new ObjectContextManager();
            if (buildDefaultDrawing) BuildDefault();
        }

        void BuildDefault()
        {
            header.blockTable = AddObject(new BlockTable(), ObjectId.Null);
            header.layerTable = AddObject(new LayerTable(), ObjectId.Null);
            header.textStyleTable = AddObject(new TextStyleTable(), ObjectId.Null);
            header.regAppTable = AddObject(new RegAppTable(), ObjectId.Null);
            header.namedObjects = AddObject(new DBDictionary(), ObjectId.Null);
            var bt = (BlockTable)header.blockTable.Slot.Obj;
            bt.Add(new BlockTableRecord { Name = BlockTableRecord.ModelSpace });
            bt.Add(new BlockTableRecord { Name = BlockTableRecord.PaperSpace });
            header.clayer = ((LayerTable)header.layerTable.Slot.Obj).Add(new LayerTableRecord { Name = "0" });
            header.textstyle = ((TextStyleTable)header.textStyleTable.Slot.Obj).Add(new TextStyleTableRecord { Name = "Standard" });
            ((RegAppTable)header.regAppTable.Slot.Obj).Add(new RegAppTableRecord { Name = "ACAD" });
        }

        public TransactionManager TransactionManager { get; }
        public ObjectContextManager ObjectContextManager { get; }
        /// <summary>Path the drawing was read from or last saved to.</summary>
        public string Filename { get; internal set; } = "";
        public event ObjectEventHandler ObjectModified;

        public ObjectId BlockTableId => header.blockTable;
        public ObjectId LayerTableId => header.layerTable;
        public ObjectId TextStyleTableId => header.textStyleTable;
        public ObjectId RegAppTableId => header.regAppTable;
        public ObjectId NamedObjectsDictionaryId => header.namedObjects;
        public ObjectId Clayer { get => header.clayer; set => header.clayer = value; }
        public ObjectId CurrentSpaceId => ((BlockTable)BlockTableId.Slot.Obj)[BlockTableRecord.ModelSpace];
        public ObjectId TableStyleDictionaryId => NamedDictionary("ACAD_TABLESTYLE", true);

        internal ObjectId NamedDictionary(string name, bool create)
        {
            var nod = (DBDictionary)NamedObjectsDictionaryId.Slot.Obj;
            if (nod.Contains(name)) return nod.GetAt(name);
            if (!create) return ObjectId.Null;
            TransactionManager.TopTransaction?.Track(nod);
            return nod.SetAt(name, new DBDictionary());
        }

        /// <summary>Live (not erased) objects of this database.</summary>
        internal IEnumerable<DBObject> Objects => byHandle.Values.Select(i => i.Slot.Obj).Where(o => o != null && !o.erased).ToList();

        public ObjectId GetObjectId(bool createIfNotFound, Handle objHandle, int identifier)
        {
            if (byHandle.TryGetValue(objHandle.Value, out var id) && (createIfNotFound || id.IsValid)) return id;
            if (createIfNotFound) return IdFor(objHandle.Value);
            throw new KeyNotFoundException("eUnknownHandle: " + objHandle);
        }

        internal ObjectId IdFor(long handle)
        {
            if (handle == 0) return ObjectId.Null;
            if (!byHandle.TryGetValue(handle, out var id)) byHandle[handle] = id = IdSlot.New(this, handle);
            if (handle >= nextHandle) nextHandle = handle + 1;
            return id;
        }

        /// <summary>Makes a new object database-resident: a handle, an id, the owner, the top transaction.</summary>
        internal ObjectId AddObject(DBObject obj, ObjectId owner)
        {
            if (obj.db != null) throw new InvalidOperationException("eAlreadyInDb");
            Adopt(obj, IdFor(nextHandle), owner);
            TransactionManager.TopTransaction?.Created(obj);
            obj.OnAdded();
            return obj.id;
        }

        internal void Adopt(DBObject obj, ObjectId id, ObjectId owner)
        {
            obj.db = this;
            obj.id = id;
            obj.handle = id.Slot.Handle;
            obj.ownerId = owner;
            id.Slot.Obj = obj;
        }

        /// <summary>Takes an object out of the database again (rollback of its creation).</summary>
        internal void Remove(DBObject obj)
        {
            if (obj.db != this) return;
            if (obj.id.Slot.Obj == obj) obj.id.Slot.Obj = null;
            byHandle.Remove(obj.handle);
            obj.db = null;
            obj.id = ObjectId.Null;
        }

        internal DBObject Open(ObjectId id, OpenMode mode, bool openErased)
        {
            var obj = id.Slot?.Obj;
            if (obj == null) throw new InvalidOperationException(id.IsNull ? "eNullObjectId" : "eInvalidObjectId");
            if (obj.erased && !openErased) throw new InvalidOperationException("eWasErased");
            obj.writeEnabled = mode == OpenMode.ForWrite;
            return obj;
        }

        internal void RaiseObjectModified(DBObject obj) => ObjectModified?.Invoke(this, new ObjectEventArgs(obj));

        public void ReadDwgFile(string fileName, FileShare fileSharing, bool allowCPConversion, string password) => DrawingFile.Read(this, fileName);
        public void SaveAs(string fileName, DwgVersion version) { DrawingFile.Write(this, fileName); Filename = fileName; }

        /// <summary>Deep clones of the entities, appended to the block owner (in this database).</summary>
        public void DeepCloneObjects(ObjectIdCollection identifiers, ObjectId id, IdMapping mapping, bool deferTranslation)
        {
            foreach (ObjectId source in identifiers)
                mapping.map[source] = ((BlockTableRecord)Open(id, OpenMode.ForWrite, false)).AppendEntity((Entity)DrawingFile.CloneObject(source.Slot.Obj, true));
        }

        public void WblockCloneObjects(ObjectIdCollection identifiers, ObjectId id, IdMapping mapping, DuplicateRecordCloning cloning, bool deferTranslation) =>
            DrawingFile.WblockClone(identifiers, this, id, mapping ?? new IdMapping());

        /// <summary>Disposing never discards a drawing (a document's database lives on).</summary>
        public void Dispose() { }
    }

    public class ObjectContext
    {
        public string Name { get; internal set; }
    }

    public class ObjectContextCollection
    {
        public string Name { get; internal set; }
        public ObjectContext CurrentContext { get; } = new ObjectContext { Name = "1:1" };
    }

    public class ObjectContextManager
    {
        readonly Dictionary<string, ObjectContextCollection> collections = new Dictionary<string, ObjectContextCollection>();

        public ObjectContextCollection GetContextCollection(string name) =>
            collections.TryGetValue(name, out var c) ? c : collections[name] = new ObjectContextCollection { Name = name };
    }
}
