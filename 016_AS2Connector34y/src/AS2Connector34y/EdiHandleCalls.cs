// The helpers the EDI handle operations (EdiHandleManager, VdaReader, VdaWriter, GetFeedOperation,
// BeginOperation) call, under the names they call them by. FileHelper is 017's FileUtils (with
// CreateWriteStream, which opens a file to write without appending, and ReadToEnd, which reads a stream to its end); TaskException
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
		public static Stream CreateWriteStream(RSBContext ctx, string path) { return OpenWriteStream(ctx, path, false); }

		public static byte[] ReadToEnd(Stream input)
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
