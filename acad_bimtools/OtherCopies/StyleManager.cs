/*
 * Creates named text and table styles in a document's database, or returns the existing one under
 * that name. CreateTextStyle retries itself on failure with a different font each time and throws
 * after twenty attempts. CreateTableStyle posts a new table style with 50-unit cell margins when
 * none exists. Both lock the document and run in their own transaction.
 */
using NordaRia.ApplicationServices;
using NordaRia.DatabaseServices;
using NordaRia.GraphicsInterface;
using System.Drawing;
using System.Drawing.Text;

namespace acad_bimtools
{
    public class StyleManager
    {
        private const string DEFAULT_FONT = "Arial";
        private const string DEFAULT_FONT_2 = "Calibri";

        public StyleManager()
        {
        }
        /// <summary>
        /// Retry chain: attempt 0 uses fontName, 1 uses Arial, 2 uses Calibri, and attempts 3 to 20
        /// use installed families[2] to families[19]. A failure after attempt 20 throws.
        /// </summary>
        public ObjectId CreateTextStyle(Document doc, string name, double fontSize, string fontName = "Arial", bool isBold = false, bool isItalic = false, double scale = 1.0, int attemptNr = 0)
        {
            ObjectId styleId = ObjectId.Null;
            try
            {
                using (doc.LockDocument())
                {
                    using (Transaction t = doc.Database.TransactionManager.StartTransaction())
                    {
                        // existing
                        TextStyleTable tst = t.GetObject(doc.Database.TextStyleTableId, OpenMode.ForWrite) as TextStyleTable;
                        // must return exist
                        if (tst.Has(name))
                        {
                            ObjectId id = tst[name];
                            // The table was opened for write but not changed, so the transaction
                            // is aborted. The existing style is returned as it is, ignoring size,
                            // font and scale.
                            t.Abort(); // no edit
                            return id;
                        }
                        TextStyleTableRecord ttr = new TextStyleTableRecord();
                        ttr.Name = name;
                        ttr.TextSize = fontSize;
                        ttr.XScale = scale;
                        FontDescriptor fd;
                        try
                        {
                            fd = new FontDescriptor(fontName, isBold, isItalic, 0, 0);
                        }
                        catch
                        {
                            // A descriptor that cannot be built falls back to Arial within the
                            // same attempt, without starting a retry.
                            fd = new FontDescriptor(DEFAULT_FONT, isBold, isItalic, 0, 0);
                        }
                        ttr.Font = fd;
                        tst.Add(ttr);
                        // The record must be added to the table and registered with the
                        // transaction before commit, or it is not kept.
                        t.AddNewlyCreatedDBObject(ttr, true);
                        styleId = ttr.ObjectId;
                        // commit!
                        t.Commit();
                    }
                }
            }
            catch
            {
                if (attemptNr == 0)
                {
                    doc.Editor.WriteMessage("Could not create TextStyle " + fontName);
                    // The retry runs in a fresh transaction, because the failed one was disposed
                    // when leaving the using block.
                    return CreateTextStyle(doc, name, fontSize, DEFAULT_FONT, isBold, isItalic, scale, 1);
                }
                else if (attemptNr == 1)
                {
                    doc.Editor.WriteMessage("Could not create TextStyle " + fontName);
                    return CreateTextStyle(doc, name, fontSize, DEFAULT_FONT_2, isBold, isItalic, scale, 2);
                }
                else if (attemptNr < 20)
                {
                    // list of all possible fonts
                    using (InstalledFontCollection fonts = new InstalledFontCollection())
                    {
                        FontFamily[] families = fonts.Families;
                        doc.Editor.WriteMessage("Could not create TextStyle " + fontName);
                        // families is indexed by attemptNr, which is at least 2 here, so the first
                        // two installed families are never tried.
                        return CreateTextStyle(doc, name, fontSize, families[attemptNr].Name, isBold, isItalic, scale, attemptNr + 1);
                    }
                }
                else
                {
                    throw new System.Exception("Could not create TextStyle " + fontName);
                }
            }
            // Reached only after a successful commit; the early return above handles an existing
            // style.
            return styleId;
        }


        public ObjectId CreateTableStyle(Document doc, string styleName)
        {
            ObjectId styleId = ObjectId.Null;
            using (doc.LockDocument())
            {
                using (Transaction t = doc.Database.TransactionManager.StartTransaction())
                {
                    DBDictionary dbDict = t.GetObject(doc.Database.TableStyleDictionaryId, OpenMode.ForRead) as DBDictionary;
                    // create new table style
                    if (dbDict.Contains(styleName))
                    {
                        // An existing style is returned unchanged; its margins are not reset to
                        // 50.
                        styleId = dbDict.GetAt(styleName);
                    }
                    else
                    {
                        using (TableStyle ts = new TableStyle())
                        {
                            ts.HorizontalCellMargin = 50;
                            ts.VerticalCellMargin = 50;
                            // create/update table style in the drawing database
                            styleId = ts.PostTableStyleToDatabase(doc.Database, styleName);
                            t.AddNewlyCreatedDBObject(ts, true);
                        }
                    }
                    // Committed in both branches; when the style already existed nothing was
                    // changed.
                    t.Commit();
                }
            }
            return styleId;
        }
    }
}
