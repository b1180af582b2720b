namespace QuadeRix
{
	/// <summary>
	/// Listener of the bzip2 pass of a tar archive: forwards the progress positions to the owner's
	/// ILongListener; the other callbacks do nothing.
	/// </summary>
	internal sealed class ArchiveEventSink : IListSink, IBaseWriter
	{
		internal ILongListener sink;

		public ArchiveEventSink(ILongListener owner)
		{
			this.sink = owner;
		}

		public void ReportProgress(byte[] data, string name, long offset, int length)
		{
			if (this.sink != null)
			{
				this.sink.ReportProgressAlt(offset, length);
			}
		}

		public void OnFilesListed(int code, string[] files) { }
		public void OnEntries(string[] names, bool[] flags) { }
		public void OnFileStart(string name, int index, int count, string text, bool[] flags) { }
		public void OnBlockStart(int index, bool[] flags) { }
		public void OnEnd(int code) { }
	}
}
