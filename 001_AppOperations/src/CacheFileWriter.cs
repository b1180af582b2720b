/*
 * Collects every byte written to it in a memory buffer. On Close it writes the whole buffer to the
 * named file in a single call through the context's file service, opened with mode "wf". An
 * RSBException from the service is rethrown as an IOException.
 */
using System.IO;
using MelmeTro;

namespace App.Operations
{
	// Custom cache, which writes to a file
	internal sealed class CacheFileWriter : StreamAdapter
	{
		// Data Members.
		private MemoryBuffer buffer = null;
		private int length = 0;
		private string mode = "";

		private string source = null;
		private string target = null;

		private bool disabled = true;
		private RequestContext context = null;

		private string fileName = null;


		// Constructor.
		public CacheFileWriter(string fileName, RequestContext context): base()
		{
			this.disabled = false;
			this.buffer = new MemoryBuffer();

			this.context = context;

			this.fileName = fileName;
		}

		// Override Methods.
		public override void Close()
		{
			byte[] data = this.buffer.ng();

		    if (this.disabled) {
		      return;
		    }
      	
		    RSBFileService _fs = (RSBFileService)context.sw(Constants.sH);

		    try {
			    // The file is opened only at Close, so nothing reaches disk if Close is never
			    // called.
			    StreamAdapter _fd = (StreamAdapter)_fs.OpenWrite(this.fileName, "wf", true);
			    _fd.WriteRange(data, 0, data.Length);
			    _fd.Close();
		    } catch (RSBException ex) {
			    throw new IOException(ex.GetMessage());
		    }
		}

		public override void Write(byte[] data)
		{

			this.buffer.sM(data);
		}

    /// <summary>
    /// Appends one value to the memory buffer; nothing is written to the file until Close.
    /// </summary>
    public override void Write(int value)
		{
			this.buffer.so(value);
		}

	}
}
