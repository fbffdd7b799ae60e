// Stand-in for the CAD host's drawing database (not rebuilt): database objects, entities, symbol tables, dictionaries, xrecords.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NordaRia.Colors;
using NordaRia.Geometry;
using NordaRia.GraphicsInterface;

namespace NordaRia.DatabaseServices
{
    public abstract class DBObject : IDisposable
    {
        internal long handle;
        internal ObjectId ownerId, extDictId;
        internal List<TypedValue> xdata;
        internal bool erased;
        [NonSerialized] internal ObjectId id;
        [NonSerialized] internal Database db;
        [NonSerialized] internal bool writeEnabled = true;

        public ObjectId Id => id;
        public ObjectId ObjectId => id;
        public Database Database => db;
        public Handle Handle => new Handle(handle);
        public bool IsErased => erased;
        public bool IsWriteEnabled => writeEnabled;
        public ObjectId ExtensionDictionary => extDictId;

        public void UpgradeOpen() { db?.TransactionManager.TopTransaction?.Track(this); writeEnabled = true; }
        public void DowngradeOpen() { writeEnabled = false; }
        public void Erase() => Erase(true);

        public void Erase(bool erasing)
        {
            db?.TransactionManager.TopTransaction?.Track(this);
            erased = erasing;
            foreach (var c in OwnedIds().ToList())
                if (c.Slot?.Obj is DBObject o) o.Erase(erasing);
        }

        public void CreateExtensionDictionary()
        {
            if (db == null) throw new InvalidOperationException("eNoDatabase");
            if (extDictId.IsValid && !extDictId.IsErased) return;
            extDictId = db.AddObject(new DBDictionary(), id);
        }

        public ResultBuffer XData
        {
            get => xdata == null || xdata.Count == 0 ? null : new ResultBuffer(xdata.ToArray());
            set
            {
                var all = xdata ?? new List<TypedValue>();
                foreach (var group in Groups(value?.items ?? new List<TypedValue>()))
                {
                    var old = Groups(all).FirstOrDefault(g => g[0].Value as string == group[0].Value as string);
                    int at = old == null ? all.Count : all.IndexOf(old[0]);
                    if (old != null) all.RemoveRange(at, old.Count);
                    if (group.Count > 1) all.InsertRange(at, group);
                }
                xdata = all;
            }
        }

        public ResultBuffer GetXDataForApplication(string applicationName)
        {
            var g = xdata == null ? null : Groups(xdata).FirstOrDefault(x => string.Equals(x[0].Value as string, applicationName, StringComparison.OrdinalIgnoreCase));
            return g == null ? null : new ResultBuffer(g.ToArray());
        }

        static List<List<TypedValue>> Groups(List<TypedValue> values)
        {
            var r = new List<List<TypedValue>>();
            foreach (var tv in values)
            {
                if (tv.TypeCode == (short)DxfCode.ExtendedDataRegAppName) r.Add(new List<TypedValue>());
                if (r.Count > 0) r[r.Count - 1].Add(tv);
            }
            return r;
        }

        /// <summary>Copy of the object, not in any database.</summary>
        public virtual object Clone() => DrawingFile.CloneObject(this);

        /// <summary>Objects this one owns (erased, cloned and read with it).</summary>
        internal virtual IEnumerable<ObjectId> OwnedIds()
        {
            if (!extDictId.IsNull) yield return extDictId;
        }

        /// <summary>Called after the object got its id in a database.</summary>
        internal virtual void OnAdded() { }

        /// <summary>Disposing a wrapper never erases a database-resident object.</summary>
        public void Dispose() { }
    }

    public abstract class Entity : DBObject
    {
        internal ObjectId layerId;
        internal Color color;
        internal LineWeight lineWeight = LineWeight.ByLayer;
        internal bool visible = true;
        internal List<string> contexts;

        public ObjectId LayerId { get => layerId; set => layerId = value; }
        public Color Color { get => color ?? Color.FromColorIndex(ColorMethod.ByLayer, 256); set => color = value; }
        public LineWeight LineWeight { get => lineWeight; set => lineWeight = value; }
        public bool Visible { get => visible; set => visible = value; }

        public string Layer => (layerId.Slot?.Obj as SymbolTableRecord)?.Name;

        public virtual Extents3d GeometricExtents => throw new InvalidOperationException("eNullExtents");
        public virtual void TransformBy(Matrix3d transform) { }
        public virtual void SetDatabaseDefaults(Database db)
        {
            if (db == null) return;
            layerId = db.Clayer;
            color = null;
            lineWeight = LineWeight.ByLayer;
        }

        public void AddContext(ObjectContext context)
        {
            (contexts ?? (contexts = new List<string>())).Add(context.Name);
        }
    }

    public abstract class SymbolTableRecord : DBObject
    {
        internal string name = "";
        public string Name { get => name; set => name = value; }
    }

    public abstract class SymbolTable : DBObject, IEnumerable<ObjectId>
    {
        internal List<ObjectId> records = new List<ObjectId>();

        SymbolTableRecord Find(string name) => records.Select(r => r.Slot?.Obj as SymbolTableRecord)
            .FirstOrDefault(r => r != null && !r.erased && string.Equals(r.name, name, StringComparison.OrdinalIgnoreCase));

        public bool Has(string key) => Find(key) != null;
        public bool Has(ObjectId id) => records.Contains(id) && !id.IsErased;
        public ObjectId this[string key] => Find(key)?.id ?? throw new KeyNotFoundException("eKeyNotFound: " + key);

        public ObjectId Add(SymbolTableRecord value)
        {
            if (db == null) throw new InvalidOperationException("eNoDatabase");
            if (Has(value.name)) throw new ArgumentException("eDuplicateRecordName: " + value.name);
            var rid = value.db == db ? value.id : db.AddObject(value, id);
            value.ownerId = id;
            records.Add(rid);
            return rid;
        }

        public IEnumerator<ObjectId> GetEnumerator() => records.Where(r => r.IsValid && !r.IsErased).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        internal override IEnumerable<ObjectId> OwnedIds() => base.OwnedIds().Concat(records);
    }

    public class BlockTable : SymbolTable { }
    public class LayerTable : SymbolTable { }
    public class TextStyleTable : SymbolTable { }
    public class RegAppTable : SymbolTable { }
    public class RegAppTableRecord : SymbolTableRecord { }

    public class LayerTableRecord : SymbolTableRecord
    {
        internal Color color = Color.FromColorIndex(ColorMethod.ByAci, 7);
        internal LineWeight lineWeight = LineWeight.ByLineWeightDefault;
        internal bool isOff, isHidden;

        public Color Color { get => color; set => color = value; }
        public LineWeight LineWeight { get => lineWeight; set => lineWeight = value; }
        public bool IsOff { get => isOff; set => isOff = value; }
        public bool IsHidden { get => isHidden; set => isHidden = value; }
    }

    public class TextStyleTableRecord : SymbolTableRecord
    {
        internal double textSize, xScale = 1;
        internal FontDescriptor font = new FontDescriptor("Arial", false, false, 0, 0);
        internal string fileName = "";

        public double TextSize { get => textSize; set => textSize = value; }
        public double XScale { get => xScale; set => xScale = value; }
        public FontDescriptor Font { get => font; set => font = value; }
        public string FileName { get => fileName; set => fileName = value; }
    }

    public class BlockTableRecord : SymbolTableRecord, IEnumerable<ObjectId>
    {
        public const string ModelSpace = "*Model_Space";
        public const string PaperSpace = "*Paper_Space";
        internal List<ObjectId> entities = new List<ObjectId>();
        internal string comments = "";
        internal UnitsValue units = UnitsValue.Undefined;
        internal Point3d origin;
        internal AnnotativeStates annotative = AnnotativeStates.NotApplicable;

        public string Comments { get => comments; set => comments = value; }
        public UnitsValue Units { get => units; set => units = value; }
        public Point3d Origin { get => origin; set => origin = value; }
        public AnnotativeStates Annotative { get => annotative; set => annotative = value; }
        public bool HasAttributeDefinitions => entities.Any(e => e.Slot?.Obj is AttributeDefinition a && !a.erased);

        public ObjectId AppendEntity(Entity entity)
        {
            if (db == null) throw new InvalidOperationException("eNoDatabase");
            if (entity.db == null)
            {
                if (entity.layerId.IsNull) entity.layerId = db.Clayer;
                db.AddObject(entity, id);
            }
            entity.ownerId = id;
            entities.Add(entity.id);
            return entity.id;
        }

        public ObjectIdCollection GetBlockReferenceIds(bool directOnly, bool forceValidity) =>
            new ObjectIdCollection(db.Objects.OfType<BlockReference>().Where(r => !r.erased && r.btrId == id && r.ownerId.IsValid).Select(r => r.id).ToArray());

        public IEnumerator<ObjectId> GetEnumerator() => entities.Where(e => e.IsValid && !e.IsErased).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        internal override IEnumerable<ObjectId> OwnedIds() => base.OwnedIds().Concat(entities);
    }

    public struct DBDictionaryEntry
    {
        public DBDictionaryEntry(string key, ObjectId value) { Key = key; Value = value; }
        public string Key { get; }
        public ObjectId Value { get; }
    }

    public class DBDictionary : DBObject, IEnumerable<DBDictionaryEntry>
    {
        internal Dictionary<string, ObjectId> entries = new Dictionary<string, ObjectId>();

        public int Count => entries.Count(e => e.Value.IsValid && !e.Value.IsErased);
        public bool Contains(string name) => entries.TryGetValue(name, out var v) && v.IsValid && !v.IsErased;
        public ObjectId GetAt(string name) => Contains(name) ? entries[name] : throw new KeyNotFoundException("eKeyNotFound: " + name);

        public ObjectId SetAt(string searchKey, DBObject newValue)
        {
            if (db == null) throw new InvalidOperationException("eNoDatabase");
            if (newValue.db == null) db.AddObject(newValue, id);
            newValue.ownerId = id;
            if (entries.TryGetValue(searchKey, out var old) && old != newValue.id && old.Slot?.Obj is DBObject o) o.Erase();
            entries[searchKey] = newValue.id;
            return newValue.id;
        }

        public IEnumerator<DBDictionaryEntry> GetEnumerator() =>
            entries.Where(e => e.Value.IsValid && !e.Value.IsErased).Select(e => new DBDictionaryEntry(e.Key, e.Value)).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        internal override IEnumerable<ObjectId> OwnedIds() => base.OwnedIds().Concat(entries.Values);
    }

    public class Xrecord : DBObject
    {
        internal List<TypedValue> data = new List<TypedValue>();

        public ResultBuffer Data
        {
            get => new ResultBuffer(data.ToArray());
            set => data = value == null ? new List<TypedValue>() : new List<TypedValue>(value.items);
        }
    }
}
