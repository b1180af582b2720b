using System;

namespace QuadeRix
{
	/// <summary>
	/// The writer that ZipEntryWriter writes a file-backed archive through: the bytes go to the data
	/// file, and labelled positions can be marked and returned to, to rewrite local headers. Works
	/// as RestorableZipSink does for ZipOutput over a RandomAccessFile.
	/// </summary>
	internal sealed class ArchiveWriter3 : IReadBuffer
	{
		private DataFile file;
		private bool closeInner;
		private long restorePosition;
		private ElementList labels = new ElementList();
		private ElementList offsets = new ElementList();

		public ArchiveWriter3(DataFile file)
		{
			this.file = file;
		}

		public void SetCloseInner(bool closeInner)
		{
			this.closeInner = closeInner;
		}

		public void WriteBlocks(byte[] b, int begin, int len)
		{
			this.file.WriteRange(b, begin, len);
		}

		public void WriteByteValue(int value)
		{
			this.file.WriteByte(value);
		}

		public void FinishOutput()
		{
		}

		/// <summary>
		/// The file is closed only when SetCloseInner asked for it; otherwise the caller keeps it open.
		/// </summary>
		public void FlushInner()
		{
			if (this.closeInner)
			{
				this.file.Close();
			}
		}

		public void MarkRestorePoint(string name)
		{
			this.labels.Add(name);
			this.offsets.Add(CurrentPosition());
		}

		/// <summary>
		/// Saves the current position for ResetUnsupported, then seeks to the newest mark with this
		/// label; false when there is none.
		/// </summary>
		public bool TryRestore(string name)
		{
			this.restorePosition = CurrentPosition();
			for (int index = this.labels.GetCount() - 1; index >= 0; index--)
			{
				if (string.Equals((string)this.labels.GetItem(index), name))
				{
					this.file.Seek((long)this.offsets.GetItem(index));
					return true;
				}
			}
			return false;
		}

		public void ResetUnsupported()
		{
			this.file.Seek(this.restorePosition);
		}

		/// <summary>
		/// False, so ZipEntryWriter never sets the data descriptor bit for entries written here: the
		/// local headers are rewritten in place instead.
		/// </summary>
		public bool CanRestore()
		{
			return false;
		}

		public void Commit()
		{
		}

		/// <summary>
		/// DataFile.GetLength reads the stream's current position.
		/// </summary>
		private long CurrentPosition()
		{
			return this.file.GetLength();
		}

		/// <summary>Ends the response of the request; the keys are not used.</summary>
		internal static void FinishRequest<T0>(T0 application, int key1, int key2) where T0 : System.Web.HttpApplication
		{
			application.CompleteRequest();
		}

		/// <summary>
		/// The sort types of SortComparer, one for each sorted attribute.
		/// </summary>
		internal sealed class OffsetTable
		{
			internal int[] x;

			internal OffsetTable()
			{
			}
		}
	}
}
