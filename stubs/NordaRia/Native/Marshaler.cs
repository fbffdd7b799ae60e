// Stands in for the CAD host's marshaling of typed values into a native result-buffer chain (resbuf).
using System;
using System.Runtime.InteropServices;
using NordaRia.DatabaseServices;
using NordaRia.Geometry;

namespace NordaRia.Runtime
{
internal static class Marshaler
{
	// One node: next pointer at 0, type code at 8, value (24 bytes) at 16.
	private const int NodeSize = 40, TypeOffset = 8, ValueOffset = 16;

	/// <summary>Builds a chain of nodes allocated with AllocHGlobal (strings with StringToHGlobalUni) in array order; Zero for an empty array.</summary>
	internal static IntPtr TypedValuesToGdsResbuf(TypedValue[] values)
	{
		IntPtr head = IntPtr.Zero, last = IntPtr.Zero;
		foreach (TypedValue tv in values ?? new TypedValue[0])
		{
			IntPtr node = Marshal.AllocHGlobal(NodeSize);
			for (int i = 0; i < NodeSize; i += 8) Marshal.WriteInt64(node, i, 0L);
			Marshal.WriteInt16(node, TypeOffset, tv.TypeCode);
			WriteValue(node + ValueOffset, tv.Value);
			if (last == IntPtr.Zero) head = node; else Marshal.WriteIntPtr(last, node);
			last = node;
		}
		return head;
	}

	private static void WriteValue(IntPtr at, object value)
	{
		switch (value)
		{
			case null: break;
			case double d: WriteDoubles(at, d); break;
			case float f: WriteDoubles(at, f); break;
			case Point3d p: WriteDoubles(at, p.X, p.Y, p.Z); break;
			case Point2d p: WriteDoubles(at, p.X, p.Y); break;
			case short s: Marshal.WriteInt16(at, s); break;
			case bool b: Marshal.WriteInt16(at, (short)(b ? 1 : 0)); break;
			case int n: Marshal.WriteInt32(at, n); break;
			case long n: Marshal.WriteInt64(at, n); break;
			case string s: Marshal.WriteIntPtr(at, Marshal.StringToHGlobalUni(s)); break;
			case ObjectId id: Marshal.WriteIntPtr(at, id.OldIdPtr); break;
			default: throw new ArgumentException("No native form for a value of type " + value.GetType().Name);
		}
	}

	private static void WriteDoubles(IntPtr at, params double[] values)
	{
		Marshal.Copy(values, 0, at, values.Length);
	}
}
}
