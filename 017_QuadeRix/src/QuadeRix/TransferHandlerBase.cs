namespace QuadeRix
{
	internal abstract class TransferHandlerBase : IListSink, IBaseWriter
	{
		protected internal ZipArchiver Session;
		protected internal string Target;
		protected internal IHandler Sink;
		protected internal byte[] PendingBytes;
		public abstract void Detach();
		public abstract bool SendTarget();
		/// <summary>
		/// Extracted data is routed to progress events instead of being written to a file, so
		/// ReportProgress receives every chunk.
		/// </summary>
		protected internal TransferHandlerBase(ZipArchiver a)
		{
			this.Session = a;
			((ProviderBase)this.Session).GetConfigValue("WriteToProgressEvent=true");
			((ProviderBase)this.Session).GetConfigValue("WriteToFile=false");
		}
		public virtual void BindTarget(string prop)
		{
			this.Session.Listener = this;
			this.Target = prop;
		}
		public void SetSink(IHandler a)
		{
			this.Sink = a;
		}
		public void OnFilesListed(int result, string[] svals)
		{
		}
		public virtual void ReportProgress(byte[] result, string asyncid, long localhostrcvidx, int result1)
		{
			if (result != null && this.Sink != null)
			{
				ByteBuffer5 buffer = new ByteBuffer5();
				// Leftover bytes from the previous chunk go first, so a record split across two
				// chunks is rebuilt whole.
				if (this.PendingBytes != null)
				{
					buffer.Append(this.PendingBytes);
					this.PendingBytes = null;
				}
				buffer.Append(result);
				TagReader sm = new TagReader(buffer);
				while (sm.SeekTagEnd())
				{
					object obj = sm.ReadText();
					// Parsing stops at the first record that is not text or is empty; the rest
					// waits for the next chunk.
					if (obj as string != null && EncodeStream.GetStringLength<string>(obj as string, 442, 397) > 0)
					{
						this.Sink.Send(obj as string);
					}
					else
					{
						break;
					}
				}
				// Unconsumed bytes are kept and prepended on the next call.
				this.PendingBytes = sm.ReadBytes();
			}
		}
		public void OnEntries(string[] results, bool[] bools)
		{
		}
		public void OnFileStart(string msg, int cnt, int result, string result1, bool[] bools)
		{
		}
		public void OnBlockStart(int result, bool[] bools)
		{
		}
		public void OnEnd(int result)
		{
		}
	}
}
