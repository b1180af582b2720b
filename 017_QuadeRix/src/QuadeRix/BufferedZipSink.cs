/*
 * Sends archive bytes to a wrapped StreamWrapper, an optional IChunkWriter2, or both. Single bytes
 * are batched in a 1000-byte buffer, while block writes go straight through after any pending
 * bytes. Every write, flush, mark, seek or close first drains that buffer through Write(null, 0,
 * 0), so recorded positions match what has reached the target. Restore points pair a label in
 * entries with a position in offsets. RestoreTo seeks to the newest match and saves where it was,
 * RewindToMark returns there, and none of this runs with a chunk writer set or no target.
 */
namespace QuadeRix {
using MelmeTro.help.mft.pg_scpintro_rst;
using MelmeTro;
using MelmeTro.help.mft;
using MelmeTro.DatabaseOps;
using System.Data.Common;
using System.Collections;
using System.Data.SqlClient;
using System.Management;

internal sealed class BufferedZipSink : IAuthTokenSource
{
		/// <summary>
		/// entries and offsets are read as parallel lists by index: labels in entries, stream
		/// positions in offsets.
		/// </summary>
		internal ElementList entries;
		internal ElementList offsets;
		/// <summary>
		/// Position saved by RestoreTo just before it seeks; RewindToMark seeks back to it.
		/// </summary>
		internal long streamPosition;
		private IChunkWriter2 chunkWriter;
		internal byte[] buffer;
		internal int bufferCount;
		/// <summary>
		/// While false, Close drains the buffer but leaves the target stream open.
		/// </summary>
		private bool directWrite;
		private StyleSettings.StreamHolderType holder;
		public void SetDirectWrite(bool enabled)
		{
			directWrite = enabled;
		}
		public BufferedZipSink(StreamWrapper stream, IChunkWriter2 writer)
		{
			holder = new StyleSettings.StreamHolderType();
			entries = new ElementList();
			offsets = new ElementList();
			this.streamPosition = 0L;
			buffer = new byte[1000];
			bufferCount = 0;
			directWrite = false;
			holder.Target = stream;
			chunkWriter = writer;
		}
		public void Write(byte[] data, int offset, int count)
		{
			// Pending single bytes go out first so they stay ahead of this block in both outputs.
			if (bufferCount != 0)
			{
				if (holder.Target != null)
				{
					holder.Target.WriteBlock(buffer, 0, bufferCount);
				}
				if (chunkWriter != null)
				{
					chunkWriter.WriteChunk(buffer, 0, bufferCount);
				}
				bufferCount = 0;
			}
			if (count != 0)
			{
				if (holder.Target != null)
				{
					holder.Target.WriteBlock(data, offset, count);
				}
				if (chunkWriter != null)
				{
					chunkWriter.WriteChunk(data, offset, count);
				}
			}
		}
		/// <summary>
		/// Example: the 1001st consecutive call sends the full 1000-byte buffer to both outputs,
		/// then stores its byte at index 0.
		/// </summary>
		public void WriteByte(int value)
		{
			if (bufferCount == buffer.Length)
			{
				if (holder.Target != null)
				{
					holder.Target.WriteBlock(buffer, 0, buffer.Length);
				}
				if (chunkWriter != null)
				{
					chunkWriter.WriteChunk(buffer, 0, buffer.Length);
				}
				bufferCount = 0;
			}
			buffer[bufferCount++] = (byte)value;
		}
		public void Flush()
		{
			// A count of 0 makes Write only drain the buffer.
			this.Write(null, 0, 0);
			if (holder.Target != null)
			{
				holder.Target.Flush();
			}
		}
		public void Close()
		{
			this.Write(null, 0, 0);
			if (holder.Target != null)
			{
				if (directWrite)
				{
					holder.Target.Close();
				}
			}
		}
		public void MarkRestorePoint(string label)
		{
			// With a chunk writer set no mark is recorded, so a later RestoreTo for this label
			// finds nothing and returns false.
			bool skip = holder.Target == null || chunkWriter != null;
			if (!skip)
			{
				this.Write(null, 0, 0);
				SessionHandler.CollectState<System.Collections.ArrayList, object>(entries, label, 432, 469);
				offsets.Add((object)AtanFunction.StreamPosition<System.IO.Stream>(holder.Target.baseStream, 928, 'ω'));
			}
		}
		public bool RestoreTo(string label)
		{
			bool canRestore = chunkWriter == null && holder.Target != null && MelmeTro.help.mft.pg_op_filemakedir_rst.IsStreamSeekable<System.IO.Stream>(holder.Target.baseStream, 'Â', 130);
			if (!canRestore)
			{
				return false;
			}
			this.Write(null, 0, 0);
			this.streamPosition = AtanFunction.StreamPosition<System.IO.Stream>(holder.Target.baseStream, 789, 'ͼ');
			// Searches from the newest mark, so a label reused for each entry resolves to its
			// latest position.
			for (int index = entries.GetCount() - 1; index >= 0; index--)
			{
				if (TextHelper2.Matches<string, string>((string)entries.GetItem(index), label, 570, 525))
				{
					ItemSequenceEncoder.SeekStream<System.IO.Stream>(holder.Target.baseStream, (long)offsets.GetItem(index), System.IO.SeekOrigin.Begin, 827, 797);
					return true;
				}
			}
			return false;
		}
		public void RewindToMark()
		{
			bool canRewind = chunkWriter == null && holder.Target != null && MelmeTro.help.mft.pg_op_filemakedir_rst.IsStreamSeekable<System.IO.Stream>(holder.Target.baseStream, '×', 151);
			if (canRewind)
			{
				this.Write(null, 0, 0);
				holder.Target.baseStream.Seek(this.streamPosition, System.IO.SeekOrigin.Begin);
			}
		}
		public bool IsSeekable()
		{
			bool result;
			// True exactly when RestoreTo would refuse: a chunk writer is set, there is no target,
			// or the stream is not seekable.
			bool notSeekable = chunkWriter != null || holder.Target == null || !MelmeTro.help.mft.pg_op_filemakedir_rst.IsStreamSeekable<System.IO.Stream>(holder.Target.baseStream, 'Ɔ', 454);
			if (!notSeekable)
			{
				result = false;
			}
			else
			{
				result = true;
			}
			return result;
		}
}
}
