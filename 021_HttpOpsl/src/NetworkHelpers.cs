using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Threading;

namespace HttpOpsl
{
	/// <summary>
	/// Threading, table and copy helpers the connection, cache and MIME code call.
	/// </summary>
	internal sealed class NetworkHelpers
	{
		/// <summary>Copies count bytes between arrays.</summary>
		internal static void CopyBytes(byte[] source, int sourceOffset, byte[] destination, int destinationOffset, int count)
		{
			Array.Copy(source, sourceOffset, destination, destinationOffset, count);
		}

		/// <summary>Wakes every thread waiting on the lock the caller holds.</summary>
		internal static void EnsureNotNull(object syncRoot)
		{
			Monitor.PulseAll(syncRoot);
		}

		/// <summary>Waits on the lock the caller holds, at most the given milliseconds.</summary>
		internal static void EnsureNotNullWithCode(object syncRoot, int milliseconds)
		{
			Monitor.Wait(syncRoot, milliseconds);
		}

		internal static Thread GetThread()
		{
			return Thread.CurrentThread;
		}

		internal static void SetItem(IDictionary table, object key, object value)
		{
			table[key] = value;
		}

		internal static object GetItem(IDictionary table, object key)
		{
			return table[key];
		}

		/// <summary>Walks the keys of the table.</summary>
		internal static IEnumerator GetDictionaryEnumerator(IDictionary table)
		{
			return table.Keys.GetEnumerator();
		}

		/// <summary>A text reader over the stream in the encoding.</summary>
		internal static TextReader CreateReader(Stream stream, Encoding encoding)
		{
			return new StreamReader(stream, encoding);
		}
	}
}
