/*
 * Reads bytes from a bit source eight bits at a time. Before each read, if the source reports that
 * all of its input is buffered, the notifier is asked to read the next chunk.
 */
using FenreNix;
using System;
using System.IO;

namespace ZipOpsc
{

	internal sealed class ZipEntryReadStream : ReadStream 
	{
		private ZipHelpers.HelperState state;
		private ConstantTableI gz;

		public ZipEntryReadStream (ConstantTableI source, BZip2Stream notifier) 
		{
			state = new ZipHelpers.HelperState();

			gz = source;
			state.T  = notifier;
		}

		public override int ReadByte ()
		{

			if (gz.AllInputBuffered())
				state.T.ReadNextChunk();

			int num = gz.GetBits(8);

			return num;
		}


		internal static DateTime GetLastWriteTime<T0>(T0 file, short check1, char check2) where T0 : System.IO.FileSystemInfo
		{
			return file.LastWriteTime;
		}

		internal sealed class StateHolder
		{
			internal ChecksumState Sink = null;

			internal StateHolder()
			{

			}

		}
	}
}
