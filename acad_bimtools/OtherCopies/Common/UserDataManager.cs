/*
 * Stores and reads one typed value per name in a drawing object's extension dictionary, each value
 * held in an Xrecord under that name. It is a single shared instance, created lazily. Both methods
 * work inside the caller's transaction, so writes persist only if the caller commits it.
 */
using NordaRia.DatabaseServices;
using NordaRia.GraphicsInterface;
using System;

namespace acad_bimtools.Common
{
    public class UserDataManager
    {
        /// <summary>
        /// The default Lazy mode creates the instance once, even when several threads ask for it at
        /// the same time.
        /// </summary>
        private static readonly Lazy<UserDataManager> lazy = new Lazy<UserDataManager>(() => new UserDataManager());

        public static UserDataManager Instance { get { return lazy.Value; } }

        private UserDataManager()
        {
        }

        /// <summary>
        /// Each call replaces the whole content of the named Xrecord with a single TypedValue. Any
        /// earlier values under that name are lost.
        /// </summary>
        public void WriteData(Transaction tx, string name, ObjectId entId, DxfCode dxfCode, object value)
        {
            using (DBObject dbObj = tx.GetObject(entId, OpenMode.ForRead))
            {
                // The object is opened for write only long enough to add the missing dictionary,
                // then returned to read mode.
                if (dbObj.ExtensionDictionary == ObjectId.Null)
                {
                    dbObj.UpgradeOpen();
                    dbObj.CreateExtensionDictionary();
                    dbObj.DowngradeOpen();
                }

                using (DBDictionary dbObjectDictionary = tx.GetObject(dbObj.ExtensionDictionary, OpenMode.ForRead) as DBDictionary)
                {
                    if (dbObjectDictionary.Contains(name))
                    {
                        using (Xrecord dataXrec = (Xrecord)tx.GetObject(dbObjectDictionary.GetAt(name), OpenMode.ForWrite))
                        {
                            using (ResultBuffer rb = new ResultBuffer())
                            {
                                dbObjectDictionary.UpgradeOpen();
                                rb.Add(new TypedValue((int)dxfCode, value));
                                dataXrec.Data = rb;
                            }
                        }
                    }
                    else
                    {
                        using (Xrecord dataXrec = new Xrecord())
                        {
                            using (ResultBuffer rb = new ResultBuffer())
                            {
                                // The dictionary must be writable for SetAt. The new Xrecord is
                                // registered with the transaction only after it has an owner.
                                dbObjectDictionary.UpgradeOpen();
                                rb.Add(new TypedValue((int)dxfCode, value));

                                dataXrec.Data = rb;

                                dbObjectDictionary.SetAt(name, dataXrec);
                                tx.AddNewlyCreatedDBObject(dataXrec, true);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first value whose type code matches dxfCode. It returns null when the object
        /// has no extension dictionary, no entry of that name, or no matching code. For example,
        /// after WriteData(tx, "n", id, DxfCode.Text, "abc"), reading "n" with DxfCode.Text gives
        /// "abc", while reading it with DxfCode.Real gives null.
        /// </summary>
        public object ReadData(Transaction tx, string name, ObjectId entId, DxfCode dxfCode)
        {
            object retVal = null;

            using (DBObject dbObj = tx.GetObject(entId, OpenMode.ForRead))
            {
                if (dbObj.ExtensionDictionary != ObjectId.Null)
                {
                    using (DBDictionary dbObjectDictionary = tx.GetObject(dbObj.ExtensionDictionary, OpenMode.ForRead) as DBDictionary)
                    {
                        if (dbObjectDictionary.Contains(name))
                        {
                            ObjectId dictObjectId = dbObjectDictionary.GetAt(name);
                            using (Xrecord dataXrec = tx.GetObject(dictObjectId, OpenMode.ForRead) as Xrecord)
                            {
                                ResultBufferEnumerator rbe = dataXrec.Data.GetEnumerator();
                                while (rbe.MoveNext())
                                {
                                    TypedValue value = rbe.Current;
                                    if (value.TypeCode == (int)dxfCode)
                                    {
                                        retVal = value.Value;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return retVal;
        }
    }
}
