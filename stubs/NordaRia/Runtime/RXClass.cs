// Stand-in for the CAD host's drawing database (not rebuilt): run-time class of database objects.
using System;
using System.Collections.Concurrent;

namespace NordaRia.Runtime
{
    public class RXClass
    {
        static readonly ConcurrentDictionary<Type, RXClass> cache = new ConcurrentDictionary<Type, RXClass>();
        readonly Type type;

        RXClass(Type t) { type = t; }

        public static RXClass GetClass(Type type) => type == null ? null : cache.GetOrAdd(type, t => new RXClass(t));
        public string Name => type.Name;
        public string DxfName => type.Name.ToUpperInvariant();
        public bool IsDerivedFrom(RXClass other) => other != null && other.type.IsAssignableFrom(type);
        public override string ToString() => Name;
    }
}
