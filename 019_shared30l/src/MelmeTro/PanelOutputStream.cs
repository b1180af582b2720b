/*
 * Collects bytes written through the Stream interface in an in-memory buffer and later replays
 * them as text into an HtmlTextWriter. Callers write first through Write, then call RenderOutput
 * to emit everything gathered so far.
 */
using System;
using System.IO;
using System.Web.UI;
using System.Text;

namespace MelmeTro
{
	public class PanelOutputStream : System.IO.Stream
	{

		/// <summary>
		/// Holds every byte passed to Write and is never cleared, so each RenderOutput call emits
		/// the whole accumulated content.
		/// </summary>
		private MemoryStream baseStream = new MemoryStream(); 

		#region Stream required overrides
		public override bool CanRead
		{
			get {throw new Exception("The method or operation is not implemented.");}
		}

		public override bool CanSeek
		{
            get {throw new Exception("The method or operation is not implemented.");}
		}

		public override bool CanWrite
		{
            get {throw new Exception("The method or operation is not implemented.");}
		}

		public override void Flush()
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public override long Length
		{
            get {throw new Exception("The method or operation is not implemented.");}
		}

		public override long Position
		{
            get {throw new Exception("The method or operation is not implemented.");}
            set {throw new Exception("The method or operation is not implemented.");}
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
            throw new Exception("The method or operation is not implemented.");
		}

		public override long Seek(long offset, System.IO.SeekOrigin origin)
		{
            throw new Exception("The method or operation is not implemented.");
		}

		public override void SetLength(long value)
		{
            throw new Exception("The method or operation is not implemented.");
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			// Appends at the buffer's current position; after RenderOutput reads to the end, the
			// position is back at the end, so later writes still append.
			baseStream.Write(buffer, offset, count);
		}
		
		// write the panel contents
		public void RenderOutput(HtmlTextWriter writer)
		{
			// A null writer makes the call do nothing and leaves the buffer untouched.
			if( writer != null )
			{
				// Writes leave the position at the end, so without this rewind Read would return
				// no bytes.
				baseStream.Seek(0, SeekOrigin.Begin);
				byte[] outputBytes = new byte[baseStream.Length];
				baseStream.Read(outputBytes, 0, (int)baseStream.Length);
				// Bytes are decoded with the system default encoding, so text must have been
				// written in that encoding to come out intact.
				string strOutput = Encoding.Default.GetString(outputBytes);
				writer.Write(strOutput);
			}
		}
		#endregion
	}
}
