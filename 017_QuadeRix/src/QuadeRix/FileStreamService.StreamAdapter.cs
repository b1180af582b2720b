using System;
using System.IO;

namespace QuadeRix
{
	sealed internal partial class FileStreamService : MelmeTro.RSBFileService
	{
		/// <summary>
		/// Wraps a file channel stream obtained from S3Request and forwards every Stream member to it.
		/// </summary>
		sealed class FileStreamAdapter : global::System.IO.Stream
		{
			private ValueAsyncResult.StreamHolder m_holder;
			private S3Request m_request;

			/// <summary>
			/// The stream from GetWriteStream is cast directly, so a result that is not a Stream throws
			/// InvalidCastException here, during construction.
			/// </summary>
			public FileStreamAdapter(S3Connection info) { m_holder = new ValueAsyncResult.StreamHolder(); m_request = new S3Request(info); System.MarshalByRefObject stream = m_request.GetWriteStream(); m_holder.InnerStream = (global::System.IO.Stream)(object)stream; }
			/// <summary>
			/// Closes the channel stream before calling Execute on the request, and nulls it so a second
			/// Dispose does nothing. Members used after disposal hit a null InnerStream.
			/// </summary>
			protected override void Dispose(bool disposing) { if (disposing && !(m_holder.InnerStream == null)) { m_holder.InnerStream.Close(); m_request.Execute(); m_holder.InnerStream = null; } }
			public override int EndRead(IAsyncResult asyncResult) { return m_holder.InnerStream.EndRead(asyncResult); }
			public override void EndWrite(IAsyncResult asyncResult) { m_holder.InnerStream.EndWrite(asyncResult); }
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
		}


	}

}
