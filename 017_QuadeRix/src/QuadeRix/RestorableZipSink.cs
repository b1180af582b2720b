/*
 * Writes archive bytes straight to a RandomAccessFile with no buffering, so GetPosition is always
 * current. MarkRestorePoint pairs a label with the file position. RestoreTo saves the current
 * position in restorePosition and seeks to the newest position with that label, and RewindToMark
 * seeks back. IsSeekable always returns false.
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

internal sealed class RestorableZipSink : IAuthTokenSource
{
		private bool directWrite;
		internal long restorePosition;
		internal ElementList entries;
		internal ElementList offsets;
		private MelmeTro.help.mft.pg_scpintro_rst.FileHolder holder;
		public void SetDirectWrite(bool enabled)
		{
			directWrite = enabled;
		}
		public RestorableZipSink(RandomAccessFile file)
		{
			holder = new MelmeTro.help.mft.pg_scpintro_rst.FileHolder();
			directWrite = false;
			restorePosition = 0L;
			this.entries = new ElementList();
			offsets = new ElementList();
			holder.File = file;
		}
		public void Write(byte[] buffer, int offset, int count)
		{
			holder.File.WriteRange(buffer, offset, count);
		}
		public void WriteByte(int value)
		{
			holder.File.WriteByte(value);
		}
		public void Flush()
		{
		}
		public void Close()
		{
			// The finally block closes the file even if SeekSafe throws, but only when directWrite
			// is set.
			try
			{
				holder.File.SeekSafe(holder.File.GetPosition());
			}
			finally
			{
				if (directWrite)
				{
					holder.File.Close();
				}
			}
		}
		public void MarkRestorePoint(string label)
		{
			SessionHandler.CollectState<System.Collections.ArrayList, object>(this.entries, label, 997, 896);
			offsets.Add((object)holder.File.GetPosition());
		}
		public bool RestoreTo(string label)
		{
			// Saved before the search, so it is overwritten even when no label matches and false
			// is returned.
			restorePosition = holder.File.GetPosition();
			for (int index = this.entries.GetCount() - 1; index >= 0; index--)
			{
				if (TextHelper2.Matches<string, string>((string)this.entries.GetItem(index), label, 467, 484))
				{
					holder.File.Seek((long)offsets.GetItem(index));
					return true;
				}
			}
			return false;
		}
		public void CommitRestore()
		{
			// ZipOutput calls this right after a successful RestoreTo, while the file sits at the
			// marked position.
			holder.File.SeekSafe(holder.File.GetPosition());
		}
		public void RewindToMark()
		{
			holder.File.Seek(restorePosition);
		}
		public bool IsSeekable()
		{
			bool result = false;
			return result;
		}
		internal sealed class RestoreLabels
		{
			internal string PrimaryLabel;
			internal string SecondaryLabel;
			internal string TertiaryLabel;
			internal string QuaternaryLabel;
			internal string FifthLabel;
			internal string SixthLabel;
			internal string SeventhLabel;
			internal string EighthLabel;
			internal string NinthLabel;
			internal string TenthLabel;
			internal string EleventhLabel;
			internal RestoreLabels()
			{
			}
		}
}
}
