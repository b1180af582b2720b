/*
 * Wraps a Stream as a byte-level reader and writer whose methods pass the shared BaseStream to
 * helper routines. The parameterless, string and byte-array constructors start from a new empty
 * MemoryStream, and the latter two then write their input through the virtual write methods.
 * Implicit conversions let a ByteStream and a Stream stand in for each other.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace shared30l
{
	class ByteStream
	{
		protected internal Stream BaseStream;

		internal ByteStream(Stream stream)
		{
			BaseStream = stream;
		}

		internal ByteStream() : this(new MemoryStream())
		{
		}

		/// <summary>
		/// WriteString is virtual, so a subclass override runs here before that subclass's own
		/// constructor body.
		/// </summary>
		internal ByteStream(string text) : this(new MemoryStream())
		{
			WriteString(text);
		}

		internal ByteStream(byte[] data) : this(new MemoryStream())
		{
			WriteBytes(data);
		}

		/// <summary>
		/// Both conversions map null to null instead of throwing.
		/// </summary>
		public static implicit operator Stream(ByteStream stream)
		{
			return stream != null ? stream.BaseStream : null;
		}

		public static implicit operator ByteStream(Stream stream)
		{
			return stream == null ? null : new ByteStream(stream);
		}

		public virtual bool AtEnd()
		{
			return PrefixedEntry.CanStreamReadOrSeek(BaseStream, 788, 816);
		}

		public virtual int Available()
		{
			// The mask 268435455 keeps only the low 28 bits, so the int result is never negative;
			// a difference of -1 yields 268435455.
			return (int)((DsaKeySpec.l(BaseStream, 0, 100) - EventBridge.GetPosition(BaseStream, 369, 371)) & 268435455L);
		}

		public virtual long SeekRelative(long offset)
		{
			return XPathNode.SeekStream(BaseStream, offset, SeekOrigin.Current, 977, 954);
		}

		public virtual int ReadByte()
		{
			return ConnectorBlock.ReadStreamByte(BaseStream, 869, 861);
		}

		public virtual int Read(byte[] buffer)
		{
			return ReadRange(buffer, 0, buffer.Length);
		}

		public virtual int ReadRange(byte[] buffer, int offset, int count)
		{
			int bytesRead = StreamHelpers.ReadStream(BaseStream, buffer, offset, count, 886, 887);
			// A zero-byte read is reported as -1, so callers test for -1 rather than 0 to detect
			// the end of data.
			return bytesRead == 0 ? -1 : bytesRead;
		}

		public virtual void WriteString(string text)
		{
			WriteBytes(AttributeNameMatcher.rN(text));
		}

		public virtual void WriteInt(int value)
		{
			// The cast keeps only the low 8 bits; for example, 300 writes the byte 44. WriteLong
			// and WriteChar cast the same way.
			LockReleaser.m(BaseStream, (byte)value, 403, 404);
		}

		public virtual void WriteLong(long value)
		{
			LockReleaser.m(BaseStream, (byte)value, 824, 831);
		}

		public virtual void WriteChar(char value)
		{
			LockReleaser.m(BaseStream, (byte)value, 555, 556);
		}

		public virtual void WriteBytesRange(byte[] buffer, int offset, int count)
		{
			DsaAlgorithm.WriteToStream(BaseStream, buffer, offset, count, 763, 673);
		}

		public virtual void WriteBytes(byte[] buffer)
		{
			WriteBytesRange(buffer, 0, buffer.Length);
		}

		public virtual byte[] ToArray()
		{
			// Only a MemoryStream yields bytes; any other stream type returns null.
			return BaseStream is MemoryStream ? MelmeTro.BeldeVio.Profile.ToByteArray((MemoryStream)BaseStream, 400, 461) : null;
		}

		public virtual void Close()
		{
			// Close does nothing when no stream is attached.
			if (BaseStream != null)
			{
				SocketForwarder.FlushOrClose(BaseStream, 930, 957);
			}
		}

		public virtual void Flush()
		{
			SocketForwarder.FlushOrClose(BaseStream, 300, 268);
		}

		internal static byte[] ExportCertificate(X509Certificate certificate, X509ContentType contentType, int seed1, int seed2)
		{
			return certificate.Export(contentType);
		}

		internal static void SetHost(UriBuilder builder, string host, int seed1, int seed2)
		{
			builder.Host = host;
		}
	}
}
