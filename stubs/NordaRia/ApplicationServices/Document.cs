// Stand-in for the CAD host (not rebuilt): an open drawing with its database and editor.
using System;
using NordaRia.DatabaseServices;
using NordaRia.EditorInput;
using NordaRia.Internal;

namespace NordaRia.ApplicationServices
{
    public sealed partial class Document
    {
        internal Document(Database database, string name)
        {
            Database = database;
            Name = name;
            Editor = new Editor(this);
        }

        public Database Database { get; }

        public Editor Editor { get; }

        public string Name { get; internal set; }

        public DocumentLock LockDocument()
        {
            return new DocumentLock();
        }

        /// <summary>Queues the text as typed input (a space or newline ends each item); the host runs it when idle.</summary>
        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand)
        {
            HostConsole.Queue(command);
        }
    }

    public sealed class DocumentLock : IDisposable
    {
        internal DocumentLock()
        {
        }

        public void Dispose()
        {
        }
    }
}
