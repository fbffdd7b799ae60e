/*
 * Creates, or reuses by name, text styles and table styles in a document's database, each inside a
 * document lock and a transaction. CreateTextStyle returns an existing style's id untouched;
 * otherwise it adds a record with the given size, scale and font, and on any exception calls
 * itself again with another font, counting tries in attemptNr. CreateTableStyle reuses a
 * dictionary entry by name or posts a new style with fixed cell margins. The class keeps no state,
 * so calls are independent.
 */
using NordaRia.ApplicationServices;
using NordaRia.DatabaseServices;
using System.Drawing.Text;
using System.Collections.Generic;
using NordaRia.GraphicsInterface;

namespace acad_bimtools
{
    public class StyleManager
    {
        /// <summary>
        /// Font used when the requested font's descriptor cannot be built, and on the first retry.
        /// </summary>
        private const string DEFAULT_FONT = "Arial";
        /// <summary>
        /// Font used on the second retry.
        /// </summary>
        private const string DEFAULT_FONT_2 = "Calibri";

        public StyleManager()
        {
        }
        /// <summary>
        /// Callers leave attemptNr at 0. Example trace: "Foo" fails at attempt 0, so it retries
        /// with Arial as attempt 1; if that fails, Calibri as attempt 2; attempts 2 to 19 then use
        /// the installed font family at index attemptNr; a failure at attempt 20 throws.
        /// </summary>
        public ObjectId CreateTextStyle(Document doc, string name, double fontSize, string fontName = DEFAULT_FONT,
            bool isBold = false, bool isItalic = false, double scale = 1.0, int attemptNr = 0)
        {
            ObjectId style = ObjectId.Null;
            try
            {
                // The usings dispose in reverse order, so the transaction ends before the document
                // lock is released.
                using (doc.LockDocument())
                using (Transaction tx = doc.Database.TransactionManager.StartTransaction())
                {
                    TextStyleTable tst
                        = tx.GetObject(doc.Database.TextStyleTableId, OpenMode.ForWrite) as TextStyleTable;

                    // Check if this text style already exists
                    if (tst.Has(name))
                    {
                        // An existing style is returned as it is: the size, font, scale and style
                        // arguments are not applied to it.
                        ObjectId old = tst[name];

                        // if text style exists, abort transaction for optimization
                        tx.Abort();
                        return old;
                    }

                    // If not exists, create new
                    TextStyleTableRecord tstr = new TextStyleTableRecord();
                    tstr.Name = name;
                    tstr.TextSize = fontSize;
                    tstr.XScale = scale;
                    FontDescriptor fd;
                    try
                    {
                        // If the descriptor cannot be built, Arial is used with the same bold and
                        // italic flags, without a retry.
                        fd = new FontDescriptor(fontName, isBold, isItalic, 0, 0);
                    }
                    catch
                    {
                        fd = new FontDescriptor(DEFAULT_FONT, isBold, isItalic, 0, 0);
                    }
                    tstr.Font = fd;

                    tst.Add(tstr);
                    // The record is added to the table first and then registered with the
                    // transaction, so the commit keeps it.
                    tx.AddNewlyCreatedDBObject(tstr, true);
                    style = tstr.ObjectId; // copy ObjectId for return

                    tx.Commit();
                }
            }
            catch
            {
                // Any exception from the lock, the transaction or the record lands here, and the
                // message names the font that failed.
                if (attemptNr == 0)
                {
                    doc.Editor.WriteMessage("Could not create TextStyle " + fontName);
                    return CreateTextStyle(doc, name, fontSize, DEFAULT_FONT, isBold, isItalic, scale, 1);
                }
                else if (attemptNr == 1)
                {
                    doc.Editor.WriteMessage("Could not create TextStyle " + fontName);
                    return CreateTextStyle(doc, name, fontSize, DEFAULT_FONT_2, isBold, isItalic, scale, 2);
                }
                else if (attemptNr < 20)
                {
                    // The list of installed families is rebuilt on every retry that reaches this
                    // branch.
                    var installedFonts = new List<string>();

                    using (var installedFontCollection = new InstalledFontCollection())
                        foreach (var family in installedFontCollection.Families)
                            installedFonts.Add(family.Name);

                    doc.Editor.WriteMessage("Could not create TextStyle " + fontName);
                    // Attempt 2 takes the third installed family, index 2, and each later retry
                    // takes the next one.
                    return CreateTextStyle(doc, name, fontSize, installedFonts[attemptNr],
                                           isBold, isItalic, scale, attemptNr + 1);
                }
                else
                {
                    throw new System.Exception("Could not create TextStyle " + fontName);
                }
            }
            return style;
        }

        /// <summary>
        /// There is no catch here, so exceptions reach the caller; an existing entry is returned
        /// without changing its margins.
        /// </summary>
        public ObjectId CreateTableStyle(Document doc, string styleName)
        {
            ObjectId tableStyle = ObjectId.Null;
            using (doc.LockDocument())
            using (Transaction tx = doc.Database.TransactionManager.StartTransaction())
            {
                // The dictionary is only read, and the new style reaches the database through
                // PostTableStyleToDatabase.
                DBDictionary tds
                    = tx.GetObject(doc.Database.TableStyleDictionaryId, OpenMode.ForRead) as DBDictionary;
                if (tds.Contains(styleName))
                {
                    tableStyle = tds.GetAt(styleName);
                }
                else
                {
                    using (TableStyle ts = new TableStyle())
                    {
                        // Only the two cell margins are set, both to 50; every other property
                        // keeps the TableStyle default.
                        ts.HorizontalCellMargin = 50;
                        ts.VerticalCellMargin = 50;
                        // The id returned by the post is the method's result, and the new object
                        // is registered with the transaction afterwards so the commit keeps it.
                        tableStyle = ts.PostTableStyleToDatabase(doc.Database, styleName);
                        tx.AddNewlyCreatedDBObject(ts, true);
                    }
                }
                // The commit also runs in the reuse branch, where nothing has changed.
                tx.Commit();
            }
            return tableStyle;
        }
    }
}
