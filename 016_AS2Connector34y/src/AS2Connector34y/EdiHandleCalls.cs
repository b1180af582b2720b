// The helpers the EDI handle operations (EdiHandleManager, VdaReader, VdaWriter, GetFeedOperation,
// BeginOperation) call, under the names they call them by. FileHelper is 017's FileUtils (members
// these callers name differently are one-line aliases; A reads a stream to its end); TaskException
// is 017's BusException; ObjectHashtable is 017's ObjectTable (an operation error from a message or from the exception that caused it).
// ErrorNotifier, BlockCipherTransform.CachedValue and StreamAdapter.StreamState, which no built file
// holds, are the holders the callers name.
using System;
using System.IO;
using MelmeTro;

namespace AS2Connector34y
{
	internal class FileHelper : QuadeRix.FileUtils
	{
		public static bool x(string value, bool defaultValue) { return ParseBool(value, defaultValue); }
		public static bool RY(string value) { return IsNullOrEmpty(value); }
		public static bool i(string path) { return IsDirectory(path); }
		public static string[] t(string path, string pattern) { return SplitString(path, pattern); }
		public static int D(string value, int defaultValue) { return ParseIntOrDefault(value, defaultValue); }
		public static string RA(Exception ex) { return ExceptionMessage(ex); }
		public static string Rj(byte[] data) { return BytesToUtf8String(data); }
		public static byte[] Rd(string text) { return GetUtf8Bytes(text); }
		public static string[] r(string text, bool removeEmpty, string delimiter) { return SplitByString(text, removeEmpty, delimiter); }
		public static Stream M(RSBContext ctx, string path) { return OpenRead(ctx, path); }
		public static Stream b(RSBContext ctx, string path) { return OpenWriteStream(ctx, path, false); }

		public static byte[] A(Stream input)
		{
			MemoryStream data = new MemoryStream();
			input.CopyTo(data);
			return data.ToArray();
		}
	}

	/// <summary>017's ObjectTable under the names EdiHandleManager calls its members by.</summary>
	internal class ObjectHashtable : QuadeRix.ObjectTable
	{
		public object GetValue(object key) { return Get(key); }
		public object SetValue(object key, object value) { return Set(key, value); }
		public object RemoveValue(object key) { return RemoveKey(key); }
	}

	internal class TaskException : QuadeRix.BusException
	{
		public TaskException(string message) : base(message) { }
		public TaskException(Exception inner) : base(inner) { }
	}

	/// <summary>The library's notifier, named only as the type of a state field.</summary>
	internal class ErrorNotifier
	{
	}

	internal sealed class BlockCipherTransform
	{
		/// <summary>VdaReader's warnings.</summary>
		internal struct CachedValue
		{
			internal TypedArrayList<string> Value;
		}
	}

	internal sealed class StreamAdapter
	{
		/// <summary>VdaWriter's warnings.</summary>
		internal sealed class StreamState
		{
			internal TypedArrayList<string> Errors;
		}
	}
}
