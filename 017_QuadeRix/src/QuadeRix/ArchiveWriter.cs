/*
 * Wraps a ZipArchiver and forwards stream, path and entry calls to it. Settings are passed as
 * "Key=value" strings through GetConfigValue on the archiver cast to ProviderBase, and a bare key
 * reads a setting back. Entries are read and written as TarHeader items taken from the list that
 * ThrowUnspecifiedError() returns. The listener callbacks are empty, and Shutdown hands the
 * archiver to ud.
 */
using System.Collections;
using System.IO;

namespace QuadeRix
{
	internal sealed class ArchiveWriter : IListSink, IBaseWriter
	{
		private ZipArchiver archiver;

		public ArchiveWriter()
		{
			this.archiver = null;
			this.archiver = new ZipArchiver(this, new object());
			this.archiver.q(true);
		}

		public void WriteStream(StreamWrapper stream)
		{
			this.archiver.SetDataStream(stream);
		}

		public void CloseStream()
		{
			// Only a data stream that is a StreamWrapper is flushed. An IOException from the flush
			// is rethrown as a ConnectionException with code 501.
			StreamWrapper stream = this.archiver.GetDataStream() as StreamWrapper;
			if (stream != null)
			{
				try
				{
					stream.Flush();
				}
				catch (IOException ex)
				{
					throw new ConnectionException(501, global::MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("Close input stream error:", ex, 695, 698));
				}
			}
		}

		public void AddStream(StreamWrapper stream)
		{
			this.archiver.SetOutputStream(stream);
		}

		public void SetCloseStreamAfterCompress(bool value)
		{
			// The flag is sent as the literal "CloseStreamAfterCompress=true" or "=false"; the
			// getter below sends the bare key and returns what comes back.
			if (value)
			{
				((ProviderBase)this.archiver).GetConfigValue("CloseStreamAfterCompress=true");
			}
			else
			{
				((ProviderBase)this.archiver).GetConfigValue("CloseStreamAfterCompress=false");
			}
		}

		public string GetCloseStreamAfterCompress()
		{
			return ((ProviderBase)this.archiver).GetConfigValue("CloseStreamAfterCompress");
		}

		public void Finish()
		{
			this.archiver.Reset();
		}

		public void SaveToFile(string path)
		{
			this.archiver.SetArchivePath(path);
			this.archiver.Reset2();
		}

		public void WriteToFile(string path)
		{
			((ProviderBase)this.archiver).GetConfigValue("WriteToFile=true");
			this.archiver.SetArchivePath(path);
		}

		public string[] GetEntryNames()
		{
			// The count is read first, then each item is cast to TarHeader for its path, so an
			// empty list yields an empty array.
			int count = this.archiver.ThrowUnspecifiedError().GetCount();
			string[] names = new string[count];
			for (int i = 0; i < count; i++)
			{
				names[i] = ((TarHeader)this.archiver.ThrowUnspecifiedError().GetItem(i)).GetPath();
			}
			return names;
		}

		public TransferHandlerBase CreateProgressWriter(string target)
		{
			((ProviderBase)this.archiver).GetConfigValue("WriteToProgressEvent=true");
			// Progress-event output is switched on before the SkipOperation is built and bound to
			// the target.
			SkipOperation operation = new SkipOperation(this.archiver);
			operation.BindTarget(target);
			return operation;
		}

		public void AddEntry(string name, byte[] data)
		{
			this.archiver.AddItem();
			// The new entry is taken as the last item (count - 1), so this depends on AddItem
			// appending at the end.
			TarHeader entry = (TarHeader)this.archiver.ThrowUnspecifiedError().GetItem(this.archiver.ThrowUnspecifiedError().GetCount() - 1);
			entry.SetFileName(name);
			entry.SetDataBytes(data);
		}

		public void DisableProgressEvents()
		{
			((ProviderBase)this.archiver).GetConfigValue("WriteToProgressEvent=false");
			this.archiver.Prepare();
		}

		public void BeginEntry(string name)
		{
			this.archiver.DeleteEntries(name);
		}

		public void WriteNamedEntry(string name, byte[] data)
		{
			((ProviderBase)this.archiver).GetConfigValue("WriteToFile=true");
			this.archiver.DeleteEntries(name);
			// The list is cleared before AddItem so the new entry is the only item and can be
			// fetched at index 0; Append runs only after name and data are set.
			ListClearer.ClearList<ArrayList>(this.archiver.items, 'Ĥ', 'ŷ');
			this.archiver.AddItem();
			TarHeader entry = (TarHeader)this.archiver.ThrowUnspecifiedError().GetItem(0);
			entry.SetFileName(name);
			entry.SetDataBytes(data);
			this.archiver.Append();
		}

		public bool CanWrite(string name)
		{
			return this.archiver.ContainsEntry(name);
		}

		/// <summary>
		/// The listener callbacks through ReportProgress are empty; events reaching this writer are
		/// ignored.
		/// </summary>
		public void OnBlockStart(int index, bool[] cancel)
		{
		}

		public void OnEnd(int code)
		{
		}

		public void OnFileStart(string name, int index, int count, string path, bool[] skip)
		{
		}

		public void OnEntries(string[] names, bool[] cancel)
		{
		}

		public void OnFilesListed(int count, string[] names)
		{
		}

		public void ReportProgress(byte[] data, string name, long bytesDone, int percent)
		{
		}

		public void Shutdown()
		{
			// The null check lets Shutdown run even if the archiver was never assigned.
			if (this.archiver != null)
			{
				this.archiver.ud();
			}
		}
	}
}
