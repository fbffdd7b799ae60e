// Stand-in for the CAD host's drawing database (not rebuilt): object ids, handles and id collections.
using System;
using System.Collections;
using System.Collections.Generic;

namespace NordaRia.DatabaseServices
{
    /// <summary>One slot per database object for the session; its index is the id's OldIdPtr.</summary>
    internal sealed class IdSlot
    {
        internal Database Db;
        internal long Handle;
        internal DBObject Obj;
        static readonly List<IdSlot> all = new List<IdSlot> { null };

        internal static ObjectId New(Database db, long handle)
        {
            lock (all) { all.Add(new IdSlot { Db = db, Handle = handle }); return new ObjectId(all.Count - 1); }
        }

        internal static IdSlot Get(int index)
        {
            lock (all) return index > 0 && index < all.Count ? all[index] : null;
        }
    }

    public partial struct ObjectId : IEquatable<ObjectId>
    {
        readonly int index;

        internal ObjectId(int index) { this.index = index; }
        /// <summary>
        /// The pointer's value is used as a slot index here rather than as the address of a native
        /// object, as it is in the host.
        /// </summary>
        public ObjectId(IntPtr oldId) { index = (int)oldId.ToInt64(); }

        public static ObjectId Null => default(ObjectId);
        internal IdSlot Slot => IdSlot.Get(index);
        public IntPtr OldIdPtr => new IntPtr(index);
        public bool IsNull => index == 0;
        public bool IsValid => Slot?.Obj != null;
        public bool IsErased => Slot?.Obj?.IsErased ?? false;
        public Handle Handle => new Handle(Slot?.Handle ?? 0);
        public Database Database => Slot?.Db;

        public DBObject GetObject(OpenMode mode) => GetObject(mode, false);

        public DBObject GetObject(OpenMode mode, bool openErased)
        {
            Transaction top = Database?.TransactionManager.TopTransaction;
            return top != null ? top.GetObject(this, mode, openErased)
                : Database?.Open(this, mode, openErased) ?? throw new InvalidOperationException("eNullObjectId");
        }

        public static bool operator ==(ObjectId a, ObjectId b) => a.index == b.index;
        public static bool operator !=(ObjectId a, ObjectId b) => a.index != b.index;
        public bool Equals(ObjectId other) => index == other.index;
        public override bool Equals(object obj) => obj is ObjectId o && o.index == index;
        public override int GetHashCode() => index;
        public override string ToString() => $"({index})";
    }

    public partial struct Handle : IEquatable<Handle>
    {
        readonly long value;

        public Handle(long value) { this.value = value; }
        public long Value => value;
        public bool Equals(Handle other) => value == other.value;
        public override bool Equals(object obj) => obj is Handle h && h.value == value;
        public override int GetHashCode() => value.GetHashCode();
        public static bool operator ==(Handle a, Handle b) => a.value == b.value;
        public static bool operator !=(Handle a, Handle b) => a.value != b.value;
        /// <summary>Hexadecimal, as the host shows handles.</summary>
        public override string ToString() => value.ToString("X");
    }

    public class ObjectIdCollection : IEnumerable<ObjectId>, IDisposable
    {
        readonly List<ObjectId> items = new List<ObjectId>();

        public ObjectIdCollection() { }
        public ObjectIdCollection(ObjectId[] ids) { items.AddRange(ids); }
        public int Count => items.Count;
        public ObjectId this[int index] => items[index];
        public int Add(ObjectId id) { items.Add(id); return items.Count - 1; }
        public IEnumerator<ObjectId> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        /// <summary>
        /// Dispose does nothing in this stub, where there is no native memory behind the collection
        /// to free.
        /// </summary>
        public void Dispose() { }
    }

    /// <summary>Source id to clone id of the last WblockCloneObjects.</summary>
    public class IdMapping : IDisposable
    {
        internal readonly Dictionary<ObjectId, ObjectId> map = new Dictionary<ObjectId, ObjectId>();
        /// <summary>
        /// This Dispose is also empty in this stub, and the map is only a managed dictionary.
        /// </summary>
        public void Dispose() { }
    }
}
