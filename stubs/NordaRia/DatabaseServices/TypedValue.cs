// Stand-in for the CAD host's drawing database (not rebuilt): typed values and result buffers (XData, xrecords).
using System;
using System.Collections;
using System.Collections.Generic;

namespace NordaRia.DatabaseServices
{
    public partial struct TypedValue
    {
        readonly short typeCode;
        readonly object value;

        public TypedValue(int typeCode, object value) { this.typeCode = (short)typeCode; this.value = value; }
        public TypedValue(int typeCode) : this(typeCode, null) { }
        public short TypeCode => typeCode;
        public object Value => value;
        public override string ToString() => $"({typeCode},{value})";
    }

    public class ResultBuffer : IEnumerable<TypedValue>, IDisposable
    {
        internal readonly List<TypedValue> items = new List<TypedValue>();

        public ResultBuffer() { }
        public ResultBuffer(params TypedValue[] values) { items.AddRange(values); }
        public void Add(TypedValue value) => items.Add(value);
        public TypedValue[] AsArray() => items.ToArray();
        public IEnumerator<TypedValue> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public void Dispose() { }
    }
}
