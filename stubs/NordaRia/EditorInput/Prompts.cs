// Stand-in for the CAD host (not rebuilt): prompt options and results the editor's prompts take and give.
using System;
using System.Collections.Generic;
using NordaRia.DatabaseServices;
using NordaRia.Geometry;

namespace NordaRia.EditorInput
{
    public sealed class PromptStringOptions : PromptEditorOptions
    {
        public PromptStringOptions(string message) : base(message)
        {
        }

        public bool AllowSpaces { get; set; }

        public new bool UseDefaultValue
        {
            get { return base.UseDefaultValue; }
            set { base.UseDefaultValue = value; }
        }

        public string DefaultValue
        {
            get { return (string)DefaultValueWorker; }
            set { DefaultValueWorker = value; }
        }
    }

    public sealed class PromptPointOptions : PromptEditorOptions
    {
        public PromptPointOptions(string message) : base(message)
        {
        }
    }

    public sealed class PromptEntityOptions : PromptEditorOptions
    {
        private readonly List<KeyValuePair<Type, bool>> allowedClasses = new List<KeyValuePair<Type, bool>>();

        public PromptEntityOptions(string message) : base(message)
        {
        }

        public new bool AllowNone
        {
            get { return base.AllowNone; }
            set { base.AllowNone = value; }
        }

        internal string RejectMessage { get; private set; }

        public void SetRejectMessage(string message)
        {
            RejectMessage = message;
        }

        public void AddAllowedClass(Type type, bool exactMatch)
        {
            allowedClasses.Add(new KeyValuePair<Type, bool>(type, exactMatch));
        }

        internal bool Allows(Type type)
        {
            return allowedClasses.Count == 0 || allowedClasses.Exists(c => c.Value ? c.Key == type : c.Key.IsAssignableFrom(type));
        }
    }

    public sealed class PromptPointResult : PromptResult
    {
        internal PromptPointResult(PromptStatus status, Point3d value) : base(status, null)
        {
            Value = value;
        }

        public Point3d Value { get; }
    }

    public sealed class PromptEntityResult : PromptResult
    {
        internal PromptEntityResult(PromptStatus status, ObjectId objectId) : base(status, null)
        {
            ObjectId = objectId;
        }

        public ObjectId ObjectId { get; }
    }
}
