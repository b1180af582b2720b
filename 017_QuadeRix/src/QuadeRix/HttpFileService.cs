using System;
using System.Net;
using System.IO;
using System.Web.UI;

namespace QuadeRix
{
	/// <summary>
	/// Uploads file content by HTTP POST through a write-only stream wrapper.
	/// </summary>
	sealed internal partial class HttpFileService : MelmeTro.RSBFileService
	{
		/// <summary>
		/// Every stream member forwards to the request body stream held in m_holder, so after
		/// Dispose has nulled it, any call throws a NullReferenceException.
		/// </summary>
		sealed class HttpWriteStream : global::System.IO.Stream
		{
			private ValueAsyncResult.StreamHolder m_holder;
			private HttpWebRequest m_request;

			/// <summary>
			/// Sets the method to POST before opening the request stream, because the method cannot
			/// be changed once GetRequestStream has been called.
			/// </summary>
			public HttpWriteStream(HttpWebRequest request)
			{
				m_holder = new ValueAsyncResult.StreamHolder();
				m_request = request;
				m_request.Method = "POST";
				Stream requestStream = request.GetRequestStream();
				m_holder.InnerStream = requestStream;
			}

			/// <summary>
			/// The order matters: the body must be closed before GetResponse, or the request is
			/// never completed and no response arrives. The response is fetched only so the upload
			/// finishes; it is not kept or closed here.
			/// </summary>
			protected override void Dispose(bool disposing)
			{
				// The null check makes a second Dispose do nothing, so the response is requested
				// only once.
				if (disposing && !(m_holder.InnerStream == null))
				{
					m_holder.InnerStream.Close();
					m_request.GetResponse();
					m_holder.InnerStream = null;
				}
			}

			public override void Flush() { m_holder.InnerStream.Flush(); }
			public override bool CanRead { get { return m_holder.InnerStream.CanRead; } }
			public override bool CanWrite { get { return m_holder.InnerStream.CanWrite; } }
			public override bool CanSeek { get { return m_holder.InnerStream.CanSeek; } }
			public override long Length { get { return m_holder.InnerStream.Length; } }
			public override long Position { get { return m_holder.InnerStream.Position; } set { m_holder.InnerStream.Position = value; } }

			public override int ReadByte() { return m_holder.InnerStream.ReadByte(); }
			public override long Seek(long offset, SeekOrigin origin) { return m_holder.InnerStream.Seek(offset, origin); }
			public override void SetLength(long value) { m_holder.InnerStream.SetLength(value); }
			public override void WriteByte(byte value) { m_holder.InnerStream.WriteByte(value); }
			public override int Read(byte[] buffer, int offset, int count) { return m_holder.InnerStream.Read(buffer, offset, count); }
			public override void Write(byte[] buffer, int offset, int count) { m_holder.InnerStream.Write(buffer, offset, count); }
			public override int EndRead(IAsyncResult asyncResult) { return m_holder.InnerStream.EndRead(asyncResult); }
			public override void EndWrite(IAsyncResult asyncResult) { m_holder.InnerStream.EndWrite(asyncResult); }
		}

	}

	sealed internal partial class AzureBlobFileService : MelmeTro.RSBFileService
	{
		/// <summary>
		/// Despite its name, this adapter opens the blob for writing and sends the request when it
		/// is disposed.
		/// </summary>
		sealed class ReadStreamAdapter : global::System.IO.Stream
		{
			private ValueAsyncResult.StreamHolder m_holder;
			private AzureBlobFileService.BlobRequest m_blobRequest;

			public override bool CanRead { get { return m_holder.InnerStream.CanRead; } }
			public override bool CanWrite { get { return m_holder.InnerStream.CanWrite; } }
			public override bool CanSeek { get { return m_holder.InnerStream.CanSeek; } }
			public override long Length { get { return m_holder.InnerStream.Length; } }
			public override long Position { get { return m_holder.InnerStream.Position; } set { m_holder.InnerStream.Position = value; } }

			public override int ReadByte() { return m_holder.InnerStream.ReadByte(); }
			public override long Seek(long offset, SeekOrigin origin) { return m_holder.InnerStream.Seek(offset, origin); }
			public override void SetLength(long value) { m_holder.InnerStream.SetLength(value); }
			public override void WriteByte(byte value) { m_holder.InnerStream.WriteByte(value); }
			public override int Read(byte[] buffer, int offset, int count) { return m_holder.InnerStream.Read(buffer, offset, count); }
			public override void Write(byte[] buffer, int offset, int count) { m_holder.InnerStream.Write(buffer, offset, count); }
			public override int EndRead(IAsyncResult asyncResult) { return m_holder.InnerStream.EndRead(asyncResult); }
			public override void EndWrite(IAsyncResult asyncResult) { m_holder.InnerStream.EndWrite(asyncResult); }
			public override void Flush() { m_holder.InnerStream.Flush(); }

			/// <summary>
			/// The holder takes whatever OpenWrite2 returns, cast with "as", so a result that is
			/// not a Stream leaves InnerStream null and every forwarded member then throws.
			/// </summary>
			public ReadStreamAdapter(AzureBlobFileService.BlobLocation location) { m_holder = new ValueAsyncResult.StreamHolder(); m_blobRequest = new AzureBlobFileService.BlobRequest(location); object stream = m_blobRequest.OpenWrite2(); m_holder.InnerStream = stream as global::System.IO.Stream; }
			/// <summary>
			/// Closes the write stream first and then sends the blob request, so all buffered bytes
			/// are in place before the send. Nulling the stream makes a repeated Dispose skip both
			/// steps.
			/// </summary>
			protected override void Dispose(bool disposing) { if (disposing && !(m_holder.InnerStream == null)) { m_holder.InnerStream.Close(); m_blobRequest.SendRequest(); m_holder.InnerStream = null; } }
		}
	}

	/// <summary>
	/// Collects written bytes in memory so they can be rendered into a page. Only Write and WriteTo
	/// work; every other Stream member throws.
	/// </summary>
	public class MemoryBackedStream : global::System.IO.Stream
	{
		private global::System.IO.Stream m_innerStream;

		public override bool CanRead { get { throw new Exception("The method or operation is not implemented."); } }
		public override bool CanWrite { get { throw new Exception("The method or operation is not implemented."); } }
		public override bool CanSeek { get { throw new Exception("The method or operation is not implemented."); } }
		public override void Flush() { throw new Exception("The method or operation is not implemented."); }
		public override long Length { get { throw new Exception("The method or operation is not implemented."); } }
		public override long Position { get { throw new Exception("The method or operation is not implemented."); } set { throw new Exception("The method or operation is not implemented."); } }
		public override int Read(byte[] buffer, int offset, int count) { throw new Exception("The method or operation is not implemented."); }
		public override long Seek(long offset, SeekOrigin origin) { throw new Exception("The method or operation is not implemented."); }
		public override void SetLength(long value) { throw new Exception("The method or operation is not implemented."); }
		public override void Write(byte[] buffer, int offset, int count) { m_innerStream.Write(buffer, offset, count); }

		/// <summary>
		/// Rewinds and reads the whole buffer, so repeated calls render the same content. A null
		/// writer does nothing. The bytes are decoded with the encoding returned by
		/// RsaKeyBase2.GetEncoding before they are written out.
		/// </summary>
		public void WriteTo(global::System.Web.UI.HtmlTextWriter writer)
		{
			object data;
			System.IConvertible text;
			if (writer != null)
			{
				m_innerStream.Seek(0L, SeekOrigin.Begin);
				data = new byte[m_innerStream.Length];
				m_innerStream.Read(data as byte[], 0, ((byte[])data).Length);
				text = RsaKeyBase2.GetEncoding(289, '\u0153').GetString((byte[])data);
				writer.Write(text as string);
			}
		}

		public MemoryBackedStream() { m_innerStream = new System.IO.MemoryStream(); }

		internal static void VerifyKerberosSignature<T0>(T0 kerberos, byte[] data, byte[] signature, short key1, short key2) where T0 : nsoftware.Sys.Internal.Public.Kerberos
		{
			kerberos.VerifySignature(data, signature);
		}

		internal static global::System.Data.Common.DbCommand GetSelectCommand<T0>(T0 adapter, char key1, char key2) where T0 : System.Data.Common.DbDataAdapter
		{
			return adapter.SelectCommand;
		}
	}
}
