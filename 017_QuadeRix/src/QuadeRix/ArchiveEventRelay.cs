namespace QuadeRix
{
	/// <summary>
	/// Listener of the gzip pass of a tar archive: forwards the progress positions to the owner's
	/// ILongSink; the other callbacks do nothing.
	/// </summary>
	internal sealed class ArchiveEventRelay : IListSink, IBaseWriter
	{
		internal ILongSink sink;

		public ArchiveEventRelay(ILongSink owner)
		{
			this.sink = owner;
		}

		public void ReportProgress(byte[] data, string name, long offset, int length)
		{
			if (this.sink != null)
			{
				this.sink.ReportProgress(offset, length);
			}
		}

		public void OnFilesListed(int code, string[] files) { }
		public void OnEntries(string[] names, bool[] flags) { }
		public void OnFileStart(string name, int index, int count, string text, bool[] flags) { }
		public void OnBlockStart(int index, bool[] flags) { }
		public void OnEnd(int code) { }
	}
}
