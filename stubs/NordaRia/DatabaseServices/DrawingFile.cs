// Stand-in for the CAD host's drawing database (not rebuilt): the drawing file (readable JSON), snapshots, clones and WblockCloneObjects.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace NordaRia.DatabaseServices
{
    /// <summary>
    /// File: { "Format", "NextHandle", "Header": {root ids}, "Objects": [ {"$type": class, "handle": n, fields...} ] };
    /// an object id is written as the handle of the object it names (0 = null).
    /// </summary>
    internal static class DrawingFile
    {
        const string FormatName = "NordaRia drawing (stand-in) 1";

        class FileData
        {
            public string Format = FormatName;
            public long NextHandle;
            public DatabaseHeader Header;
            public List<DBObject> Objects;
        }

        [ThreadStatic] static Func<long, ObjectId> idIn;
        [ThreadStatic] static Action<ObjectId> idSeen;

        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldResolver(),
            TypeNameHandling = TypeNameHandling.Auto,
            SerializationBinder = new ShortNames(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            Converters = { new IdConverter(), new TypedValueConverter(), new Newtonsoft.Json.Converters.StringEnumConverter() },
            Formatting = Formatting.Indented,
        };

        /// <summary>Serializes every field of the stand-in's own types (except [NonSerialized] ones).</summary>
        class FieldResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type t)
            {
                if (t.Assembly != typeof(DBObject).Assembly) return base.GetSerializableMembers(t);
                var r = new List<MemberInfo>();
                for (var x = t; x != null && x != typeof(object) && x != typeof(ValueType); x = x.BaseType)
                    r.InsertRange(0, x.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => !f.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(f.FieldType)));
                return r;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization ms)
            {
                var p = base.CreateProperty(member, ms);
                if (member is FieldInfo && member.DeclaringType.Assembly == typeof(DBObject).Assembly)
                {
                    p.Readable = p.Writable = true;
                    if (p.PropertyName.StartsWith("<")) p.PropertyName = p.PropertyName.Substring(1, p.PropertyName.IndexOf('>') - 1);
                }
                return p;
            }

            protected override JsonContract CreateContract(Type t) =>
                typeof(DBObject).IsAssignableFrom(t) ? CreateObjectContract(t) : base.CreateContract(t);

            protected override JsonObjectContract CreateObjectContract(Type t)
            {
                var c = base.CreateObjectContract(t);
                if (t.Assembly == typeof(DBObject).Assembly && !t.IsAbstract && c.DefaultCreator == null && !t.IsValueType)
                    c.DefaultCreator = () => Activator.CreateInstance(t, true);
                return c;
            }
        }

        class ShortNames : ISerializationBinder
        {
            public Type BindToType(string assemblyName, string typeName) =>
                typeof(DBObject).Assembly.GetType("NordaRia.DatabaseServices." + typeName) ?? throw new JsonException("Unknown class " + typeName);

            public void BindToName(Type t, out string assemblyName, out string typeName) { assemblyName = null; typeName = t.Name; }
        }

        class IdConverter : JsonConverter<ObjectId>
        {
            public override void WriteJson(JsonWriter w, ObjectId id, JsonSerializer s)
            {
                idSeen?.Invoke(id);
                w.WriteValue(id.IsNull ? 0 : id.Handle.Value);
            }

            public override ObjectId ReadJson(JsonReader r, Type t, ObjectId existing, bool has, JsonSerializer s) =>
                idIn(Convert.ToInt64(r.Value));
        }

        class TypedValueConverter : JsonConverter<TypedValue>
        {
            public override void WriteJson(JsonWriter w, TypedValue tv, JsonSerializer s)
            {
                w.WriteStartArray();
                w.WriteValue(tv.TypeCode);
                w.WriteValue(tv.Value?.GetType().FullName);
                (tv.Value == null ? JValue.CreateNull() : JToken.FromObject(tv.Value)).WriteTo(w);
                w.WriteEndArray();
            }

            public override TypedValue ReadJson(JsonReader r, Type t, TypedValue existing, bool has, JsonSerializer s)
            {
                var a = JArray.Load(r);
                var type = (string)a[1] == null ? null : Type.GetType((string)a[1]) ?? typeof(DBObject).Assembly.GetType((string)a[1]);
                return new TypedValue((int)a[0], type == null ? null : a[2].ToObject(type));
            }
        }

        static T With<T>(Database db, Func<long, ObjectId> map, Action<ObjectId> seen, Func<T> f)
        {
            var (oldIn, oldSeen) = (idIn, idSeen);
            idIn = map ?? (h => db.IdFor(h));
            idSeen = seen;
            try { return f(); }
            finally { (idIn, idSeen) = (oldIn, oldSeen); }
        }

        internal static string Snapshot(DBObject o) => With(o.db, null, null, () => JsonConvert.SerializeObject(o, settings));

        internal static void Restore(DBObject o, string json) =>
            With(o.db, null, null, () => { JsonConvert.PopulateObject(json, o, settings); return 0; });

        static string Typed(DBObject o, Action<ObjectId> seen) =>
            With(o.db, null, seen, () => JsonConvert.SerializeObject(o, typeof(DBObject), settings));

        static DBObject FromTyped(string json, Database db, Func<long, ObjectId> map) =>
            With(db, map, null, () => JsonConvert.DeserializeObject<DBObject>(json, settings));

        /// <summary>
        /// A copy of the object outside any database, with no owner, handle or extension dictionary; a deep one also
        /// copies what the object owns (a reference's attributes), a shallow one leaves them out.
        /// </summary>
        internal static DBObject CloneObject(DBObject o, bool deep = false)
        {
            var ids = new Dictionary<long, ObjectId>();
            var c = FromTyped(Typed(o, id => ids[id.Handle.Value] = id), o.db, h => ids.TryGetValue(h, out var v) ? v : ObjectId.Null);
            c.handle = 0;
            c.ownerId = c.extDictId = ObjectId.Null;
            if (c is BlockReference br)
            {
                if (deep) br.pending.AddRange(br.attributes.Select(a => a.Slot?.Obj).OfType<AttributeReference>().Where(a => !a.erased).Select(a => (AttributeReference)CloneObject(a, true)));
                br.attributes.Clear();
            }
            return c;
        }

        internal static void Write(Database db, string path)
        {
            foreach (var f in db.Objects.OfType<Table>()) f.GenerateLayout();
            var data = new FileData { NextHandle = db.nextHandle, Header = db.header, Objects = db.Objects.OrderBy(o => o.handle).ToList() };
            File.WriteAllText(path, With(db, null, null, () => JsonConvert.SerializeObject(data, settings)));
        }

        internal static void Read(Database db, string path)
        {
            if (!File.Exists(path)) throw new FileNotFoundException("eFileNotFound", path);
            foreach (var id in db.byHandle.Values.ToList()) id.Slot.Obj = null;
            db.byHandle.Clear();
            var data = With(db, null, null, () => JsonConvert.DeserializeObject<FileData>(File.ReadAllText(path), settings));
            if (data?.Format != FormatName) throw new InvalidDataException("eNotADrawing: " + path);
            foreach (var o in data.Objects) db.Adopt(o, db.IdFor(o.handle), o.ownerId);
            db.header = data.Header;
            db.nextHandle = Math.Max(db.nextHandle, data.NextHandle);
            db.Filename = path;
        }

        static readonly string[] keepNames = { "0", "Standard", BlockTableRecord.ModelSpace, BlockTableRecord.PaperSpace };

        /// <summary>
        /// Copies the objects and all they refer to (entities of blocks, layers, styles, dictionaries...) into target,
        /// owning the top-level ones by ownerId. A record whose name exists in target is mapped to it (standard names,
        /// RegApps) or added under a new name (MangleName).
        /// </summary>
        internal static void WblockClone(ObjectIdCollection ids, Database target, ObjectId ownerId, IdMapping mapping)
        {
            var order = new List<DBObject>();
            var seen = new HashSet<ObjectId>();
            var queue = new Queue<ObjectId>(ids);
            while (queue.Count > 0)
            {
                var id = queue.Dequeue();
                var o = id.Slot?.Obj;
                if (o == null || o.erased || !seen.Add(id) || o is SymbolTable || id == o.db.NamedObjectsDictionaryId) continue;
                order.Add(o);
                if (!(o is SymbolTableRecord k && (keepNames.Contains(k.name, StringComparer.OrdinalIgnoreCase) || k is RegAppTableRecord)))
                    Typed(o, r => { if (!r.IsNull && r != o.ownerId) queue.Enqueue(r); });
            }
            var map = new Dictionary<long, ObjectId>();
            foreach (var o in order)
            {
                var table = o is SymbolTableRecord ? TableFor(target, o) : null;
                var name = (o as SymbolTableRecord)?.name;
                if (table != null && table.Has(name))
                {
                    if (keepNames.Contains(name, StringComparer.OrdinalIgnoreCase) || o is RegAppTableRecord)
                    { map[o.handle] = table[name]; continue; }
                }
                map[o.handle] = target.IdFor(target.nextHandle);
            }
            Func<long, ObjectId> mapIn = h => map.TryGetValue(h, out var v) ? v : ObjectId.Null;
            foreach (var o in order)
            {
                var newId = map[o.handle];
                mapping.map[o.id] = newId;
                var json = Typed(o, null);
                var copy = FromTyped(json, target, mapIn);
                bool topLevel = !seen.Contains(o.ownerId);
                var owner = topLevel ? ownerId : copy.ownerId;
                if (newId.Slot.Obj != null) continue;
                target.Adopt(copy, newId, owner);
                target.TransactionManager.TopTransaction?.Created(copy);
                var tbl = copy is SymbolTableRecord ? TableFor(target, copy) : null;
                if (tbl != null)
                {
                    var rec = (SymbolTableRecord)copy;
                    string baseName = rec.name;
                    for (int i = 0; tbl.Has(rec.name); i++) rec.name = baseName + "$" + i;
                    tbl.records.Add(newId);
                    copy.ownerId = tbl.id;
                }
            }
        }

        static SymbolTable TableFor(Database db, DBObject rec)
        {
            var id = rec is BlockTableRecord ? db.BlockTableId : rec is LayerTableRecord ? db.LayerTableId
                : rec is TextStyleTableRecord ? db.TextStyleTableId : rec is RegAppTableRecord ? db.RegAppTableId : ObjectId.Null;
            return id.Slot?.Obj as SymbolTable;
        }
    }
}
