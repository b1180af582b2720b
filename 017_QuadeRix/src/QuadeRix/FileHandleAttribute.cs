using System;
namespace QuadeRix
{
	internal sealed class FileHandleAttribute : AttributeBase
	{
		public FileHandleAttribute()
		{
		}

		internal static IntPtr GetFileHandle<T0>(T0 a, short b, short c) where T0 : System.IO.FileStream
		{
			// The handle is returned only when b XOR c equals 109. Otherwise the result is
			// IntPtr.Zero.
			if ((c ^ b) - 109 != 0)
			{
				return IntPtr.Zero;
			}
			return a.Handle;
		}
		internal SequenceEncoder AttributeType { get { return first; } set { first = value; } }
		internal AttributeSetEncoder Values { get { return second; } set { second = value; } }
	}
}
