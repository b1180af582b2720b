/*
 * Opens a local file as a write-only stream, truncating or appending, and adds static helpers that
 * set a cipher block size, set an HTTP referer or sleep, each only when two integer arguments XOR
 * to a fixed value.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading;


namespace AS2Connector34y
{
	internal sealed class LocalFileWriter : EdiStream
	{
		[StructLayout(LayoutKind.Auto)]
		internal struct WriteEntry
		{
			internal HeaderEntry Header;

			internal int Index;

			internal long Offset;

			internal int Count;

			internal HeaderEntry Trailer;

			internal EdiSegment Segment;

			internal NodeBase Node;

			internal NodeBase Parent;

			internal EdiNodeFactory Factory;
		}

		internal LocalFileWriter(SafeFile file)
			: this(file.FullName(), false)
		{
		}

		internal LocalFileWriter(SafeFile file, bool append)
			: this(file.Path(), append)
		{
		}

		internal LocalFileWriter(string fileName)
			: this(fileName, false)
		{
		}

		internal LocalFileWriter(string fileName, bool append)
			: this(fileName, append, FileShare.None)
		{
		}

		/// <summary>
		/// FileMode.Create replaces an existing file, while Append keeps it and writes at its end;
		/// the shorter constructors pass FileShare.None, refusing other opens meanwhile.
		/// </summary>
		internal LocalFileWriter(string fileName, bool append, FileShare share)
		{
			try
			{
				InnerStream = SafeFile.OpenStream(fileName, append ? FileMode.Append : FileMode.Create, FileAccess.Write, share);
			}
			catch (Exception ex)
			{
				// Any opening exception is rewrapped as IOException, keeping the original as inner
				// exception.
				throw new IOException(FeedItemCallback.GetExceptionMessage(ex, 'Ɋ', 572), ex);
			}
		}

		internal static void SetBlockSize<T0>(T0 algorithm, int blockSize, short key, int check) where T0 : SymmetricAlgorithm
		{
			// For example, key 5 and check 9 give 5 ^ 9 = 12, so the size is applied; other pairs
			// change nothing.
			if ((key ^ check) == 12)
			{
				algorithm.BlockSize = blockSize;
			}
		}

		internal static void SetReferer<T0, T1>(T0 request, T1 referer, int key, char check) where T0 : HttpWebRequest where T1 : class
		{
			if ((key ^ check) == 47)
			{
				// This cast throws InvalidCastException unless referer is a string or null.
				request.Referer = (string)(object)referer;
			}
		}

		internal static void Pause(int milliseconds, int key, int check)
		{
			if ((check ^ key) == 57)
			{
				Thread.Sleep(milliseconds);
			}
		}
	}
}
