/*
 * Stores and reads single typed values on a database object, each kept in an Xrecord under a given
 * name in the object's extension dictionary. Both methods work inside the caller's transaction,
 * and one shared instance is reached through Instance. WriteData creates the extension dictionary
 * when the object has none, then overwrites the named Xrecord or adds a new one. ReadData returns
 * the first value whose type code matches, or null when the dictionary, the entry or the code is
 * absent.
 */
namespace acad_bimtools.Common
{
    using System;
    using NordaRia.DatabaseServices;

    public class UserDataManager
    {
        #region Thread safe singleton

        /// <summary>
        /// Lazy creates the instance on first use of Instance, and only once even when threads race
        /// for it.
        /// </summary>
        private static readonly Lazy<UserDataManager> lazy =
            new Lazy<UserDataManager>(() => new UserDataManager());

        public static UserDataManager Instance { get { return lazy.Value; } }

        private UserDataManager()
        {
        }
        #endregion

        public void WriteData(Transaction tx, string name, ObjectId entId, DxfCode dxfCode, object value)
        {
            using (DBObject dbObj = tx.GetObject(entId, OpenMode.ForRead))
            {
                if (dbObj.ExtensionDictionary == ObjectId.Null)
                {
                    // Creating the dictionary changes the object, so it is opened for write just
                    // for that step and then set back to read.
                    dbObj.UpgradeOpen();
                    dbObj.CreateExtensionDictionary();
                    dbObj.DowngradeOpen();
                }

                using (DBDictionary extensionDictionary = tx.GetObject(dbObj.ExtensionDictionary, OpenMode.ForRead) as DBDictionary)
                {
                    if (extensionDictionary.Contains(name))
                    {
                        using (Xrecord xrec = (Xrecord)tx.GetObject(extensionDictionary.GetAt(name), OpenMode.ForWrite))
                        using (ResultBuffer resultBuffer = new ResultBuffer())
                        {
                            extensionDictionary.UpgradeOpen();

                            resultBuffer.Add(new TypedValue((int)dxfCode, value));
                            // Replacing Data drops whatever the record held before, so after a
                            // write it holds only this one value.
                            xrec.Data = resultBuffer;

                            return;
                        }
                    }
                    else
                    {
                        using (Xrecord xrec = new Xrecord())
                        using (ResultBuffer resultBuffer = new ResultBuffer())
                        {
                            extensionDictionary.UpgradeOpen();

                            resultBuffer.Add(new TypedValue((int)dxfCode, value));
                            xrec.Data = resultBuffer;

                            extensionDictionary.SetAt(name, xrec);
                            // The new record has to be registered with the transaction so that it
                            // is committed along with the dictionary entry.
                            tx.AddNewlyCreatedDBObject(xrec, true);
                            return;
                        }
                    }
                }
            }
        }

        public object ReadData(Transaction tx, string name, ObjectId entId, DxfCode dxfCode)
        {
            object result = null;

            using (DBObject dbObj = tx.GetObject(entId, OpenMode.ForRead))
            {
                if (dbObj.ExtensionDictionary != ObjectId.Null)
                {
                    using (DBDictionary extensionDictionary = tx.GetObject(dbObj.ExtensionDictionary, OpenMode.ForRead) as DBDictionary)
                    {
                        if (extensionDictionary.Contains(name))
                        {
                            ObjectId dictObjectId = extensionDictionary.GetAt(name);

                            using (Xrecord xrec = tx.GetObject(dictObjectId, OpenMode.ForRead) as Xrecord)
                            {
                                foreach (TypedValue tv in xrec.Data)
                                {
                                    // Only the first value with a matching code is taken; later
                                    // values with the same code are ignored.
                                    if (tv.TypeCode == (short)dxfCode)
                                    {
                                        result = tv.Value;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }
    }
}
