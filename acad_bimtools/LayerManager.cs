/*
 * Adds a layer with the given name, color, line weight and hidden and off flags to a document's
 * layer table, or returns the id of a layer that already has that name, all inside one locked
 * transaction.
 */
using NordaRia.ApplicationServices;
using NordaRia.DatabaseServices;
using NordaRia.Colors;

namespace acad_bimtools {

    public class LayerManager {

        public LayerManager() {

        }

        public ObjectId CreateLayer(Document doc, string name, Color color, LineWeight lineWeight, bool isHidden = false, bool isOff = false) {

            ObjectId returnLayerid = ObjectId.Null;

            using (doc.LockDocument()) {
                using (var trans = doc.Database.TransactionManager.StartTransaction()) {
                    
                    LayerTable acLyrTbl = trans.GetObject(doc.Database.LayerTableId, OpenMode.ForWrite) as LayerTable;

                    // An existing name wins: its id is returned unchanged, the transaction is
                    // aborted and none of the passed settings are applied to that layer.
                    if (acLyrTbl.Has(name)) {
                        var existingLayerId = acLyrTbl[name];
                        trans.Abort();
                        return existingLayerId;
                    }
                    else {
                        LayerTableRecord layer = new LayerTableRecord();

                        layer.Name = name;
                        layer.Color = color;
                        layer.LineWeight = lineWeight;
                        layer.IsHidden = isHidden;
                        layer.IsOff = isOff;


                        acLyrTbl.Add(layer);
                        // The record is added to the table before it is registered with the
                        // transaction, and its ObjectId is read only once it belongs to the table.
                        trans.AddNewlyCreatedDBObject(layer, true);

                        returnLayerid = layer.ObjectId;

                        trans.Commit();
                    }
                }

            }

            return returnLayerid;
        }
    }

}
