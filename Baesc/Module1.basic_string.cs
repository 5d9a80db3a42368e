using System;
using System.Runtime.InteropServices;

namespace std
{
	/// <summary>
	/// Stands for the native string that Module1.MarshalString fills: a zero-terminated copy of the
	/// bytes in unmanaged memory of its own, and their count.
	/// </summary>
	internal unsafe struct basic_string
	{
		public sbyte* ptr;
		public uint len;
	}
}

internal unsafe partial class Module1
{
	/// <summary>
	/// Copies the len bytes at ptr into os, which keeps them after the caller frees ptr.
	/// </summary>
	internal static unsafe void assign(std.basic_string* os, sbyte* ptr, uint len)
	{
		os->ptr = (sbyte*)Marshal.AllocHGlobal((int)len + 1).ToPointer();
		Buffer.MemoryCopy(ptr, os->ptr, len + 1, len);
		os->ptr[len] = 0;
		os->len = len;
	}
}
