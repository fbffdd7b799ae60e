// Stand-in for the CAD host (not rebuilt): the host's open drawings and the active one.
using System;
using System.Collections.Generic;
using System.IO;
using NordaRia.DatabaseServices;

namespace NordaRia.ApplicationServices
{
    public delegate void DocumentCollectionEventHandler(object sender, DocumentCollectionEventArgs e);

    public sealed class DocumentCollectionEventArgs : EventArgs
    {
        internal DocumentCollectionEventArgs(Document document)
        {
            Document = document;
        }

        public Document Document { get; }
    }

    public sealed partial class DocumentCollection
    {
        private readonly List<Document> documents = new List<Document>();

        internal DocumentCollection()
        {
        }

        public Document MdiActiveDocument { get; private set; }

        public event DocumentCollectionEventHandler DocumentActivated;

        /// <summary>Opens a drawing file (the host's text format), or a new drawing when fileName is null, and activates it.</summary>
        internal Document Open(string fileName)
        {
            Document doc = fileName == null ? null : documents.Find(d => string.Equals(Path.GetFullPath(d.Name), Path.GetFullPath(fileName), StringComparison.OrdinalIgnoreCase));
            if (doc == null)
            {
                Database db;
                if (fileName == null)
                {
                    db = new Database(true, false);
                    fileName = "Drawing" + (documents.Count + 1) + ".dwg";
                }
                else
                {
                    db = new Database(false, true);
                    db.ReadDwgFile(fileName, FileShare.ReadWrite, true, string.Empty);
                }
                doc = new Document(db, fileName);
                documents.Add(doc);
            }
            Activate(doc);
            return doc;
        }

        internal void Activate(Document doc)
        {
            MdiActiveDocument = doc;
            DocumentActivated?.Invoke(this, new DocumentCollectionEventArgs(doc));
        }
    }
}
