// Stand-in for the CAD host's drawing database (not rebuilt): nested transactions with rollback and ObjectModified.
using System;
using System.Collections.Generic;
using System.Linq;

namespace NordaRia.DatabaseServices
{
    public class TransactionManager
    {
        readonly Database db;
        internal readonly List<Transaction> stack = new List<Transaction>();

        internal TransactionManager(Database db) { this.db = db; }

        public Transaction TopTransaction => stack.Count == 0 ? null : stack[stack.Count - 1];

        public Transaction StartTransaction()
        {
            var t = new Transaction(this, db, TopTransaction);
            stack.Add(t);
            return t;
        }

        public DBObject GetObject(ObjectId id, OpenMode mode) => GetObject(id, mode, false);
        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased) =>
            TopTransaction?.GetObject(id, mode, openErased) ?? throw new InvalidOperationException("eNoActiveTransactions");

        public void AddNewlyCreatedDBObject(DBObject obj, bool add) =>
            (TopTransaction ?? throw new InvalidOperationException("eNoActiveTransactions")).AddNewlyCreatedDBObject(obj, add);
    }

    public class Transaction : IDisposable
    {
        readonly Database db;
        readonly Transaction parent;
        /// <summary>State of each object before this transaction first opened it for write (GetObject ForWrite, UpgradeOpen, Erase).</summary>
        internal readonly Dictionary<DBObject, string> snapshots = new Dictionary<DBObject, string>();
        internal readonly List<DBObject> created = new List<DBObject>();
        readonly HashSet<DBObject> createdSet = new HashSet<DBObject>();
        bool done;

        internal Transaction(TransactionManager tm, Database db, Transaction parent)
        {
            TransactionManager = tm; this.db = db; this.parent = parent;
        }

        public TransactionManager TransactionManager { get; }

        public DBObject GetObject(ObjectId id, OpenMode mode) => GetObject(id, mode, false);
        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased)
        {
            if (done) throw new InvalidOperationException("eInactive transaction");
            var db = id.Database ?? this.db;
            var obj = db.Open(id, mode, openErased);
            if (mode == OpenMode.ForWrite) (db == this.db ? this : db.TransactionManager.TopTransaction)?.Track(obj);
            return obj;
        }

        bool IsCreated(DBObject o) => createdSet.Contains(o) || (parent?.IsCreated(o) ?? false);

        internal void Track(DBObject obj)
        {
            if (obj.db == null || snapshots.ContainsKey(obj) || IsCreated(obj)) return;
            snapshots[obj] = DrawingFile.Snapshot(obj);
        }

        internal void Created(DBObject obj)
        {
            if (createdSet.Add(obj)) created.Add(obj);
        }

        public void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
            if (obj.db == null) return;
            if (add) Created(obj);
            else obj.db.Remove(obj);
        }

        public void Commit()
        {
            if (done) return;
            Finish();
            if (parent != null)
            {
                foreach (var kv in snapshots)
                    if (!parent.snapshots.ContainsKey(kv.Key) && !parent.IsCreated(kv.Key)) parent.snapshots[kv.Key] = kv.Value;
                foreach (var o in created) parent.Created(o);
                return;
            }
            var changed = snapshots.Where(kv => kv.Key.db == db && !kv.Key.erased && DrawingFile.Snapshot(kv.Key) != kv.Value)
                .Select(kv => kv.Key).ToList();
            foreach (var o in changed) db.RaiseObjectModified(o);
        }

        public void Abort()
        {
            if (done) return;
            Finish();
            for (int i = created.Count - 1; i >= 0; i--) created[i].db?.Remove(created[i]);
            foreach (var kv in snapshots) DrawingFile.Restore(kv.Key, kv.Value);
        }

        void Finish()
        {
            done = true;
            TransactionManager.stack.Remove(this);
        }

        public void Dispose()
        {
            if (!done) Abort();
        }
    }
}
