/*
 * Wraps a whole byte array, or a slice of one, in a MemoryStream and hands it to the EdiStream
 * base. ParseState is a plain bag of fields with no behavior, and LayoutKind.Auto lets the runtime
 * order them.
 */
using System.IO;

namespace AS2Connector34y
{
	internal sealed class MemoryByteStream : EdiStream
	{
		internal MemoryByteStream( byte[] data ) : base( (System.IO.Stream)new System.IO.MemoryStream( data ) )
		{
		}
		internal MemoryByteStream( byte[] data, int offset, int count ) : base( (System.IO.Stream)new System.IO.MemoryStream( data, offset, count ) )
		{
		}
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
		internal struct ParseState
		{
			internal byte[] Buffer;
			internal int Offset;
			internal int Position;
			internal int Count;
			internal bool IsDone;
			internal string Name;
			internal string Title;
			internal byte[] Header;
			internal byte[] Payload;
			internal string Label;
			internal EdiStream Source;
			internal bool IsFinal;
			internal int Length;
			internal bool IsValid;
			internal long Total;
			internal int Index;
			internal bool IsActive;
			internal jd Context;
		}
	}
}
