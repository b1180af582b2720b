/*
 * A second exception type with the same constructors, plus helpers that read a stream's position
 * and find a character in text, and a zero-initialised offset/line/column record.
 */
using System;
using System.IO;

namespace SFTPConnector10U
{
	internal sealed class SftpException : SftpException2
	{
		internal SftpException(int code, string message) : base(code, message) {}
		internal SftpException(Exception inner, int code, string message) : base(inner, code, message) {}

		internal static long GetStreamPosition<T>(T stream, char marker, short seed) where T : Stream
		{
			return stream.Position;
		}

		/// <summary>
		/// The text is cast to string; IndexOf returns -1 when absent, so "a=b" with '=' from 0
		/// gives 1, from 2 gives -1.
		/// </summary>
		internal static int FindCharIndex<T>(T text, char value, int startIndex, short first, short second) where T : class
		{
			return ((string)((object)text)).IndexOf(value, startIndex);
		}

		internal sealed class ParseState
		{
			internal long StartOffset = (long)0, EndOffset = (long)0;
			internal int LineIndex = 0, ColumnIndex = 0;

			internal ParseState() {}
		}
	}
}
