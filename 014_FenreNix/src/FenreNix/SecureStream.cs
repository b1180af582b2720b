/*
 * Acts as a ByteSink that writes through a ZipOutputStream, so zip output can be chained wherever
 * a sink is expected. Each method forwards to one call on session. Both constructors that set
 * session wrap the given sink in a BufferedTransport, optionally mirrored to an IBlockWriter, and
 * only the first also passes a CodecBase.
 */
using System;
using System.Runtime.InteropServices;
namespace FenreNix
{
	internal sealed class SecureStream : ByteSink, FenreNix.IStreamCodec
	{
		protected internal FenreNix.ZipOutputStream session;
		public SecureStream()
		{
		}

		public void SetPosition(long b)
		{
			session.SetArchiveOffset(b);
		}

		public SecureStream(FenreNix.ByteSink b, FenreNix.CodecBase d, string h, FenreNix.IBlockWriter j)
		{
			session = new FenreNix.ZipOutputStream(new FenreNix.BufferedTransport(b, j), d, h);
		}

		public SecureStream(FenreNix.ByteSink b, string d, FenreNix.IBlockWriter h)
		{
			session = new FenreNix.ZipOutputStream(new FenreNix.BufferedTransport(b, h), d);
		}

		public void SetWritable(bool b)
		{
			session.SetUseZip64(b);
		}

		public void SetCapacity(int b)
		{
			session.PassThroughByte(b);
		}

		public void SetReadable(bool b)
		{
			session.Output.SetBuffered(b);
		}

		public void SetTarget(FenreNix.ZipEntryOptions2 b)
		{
			session.PutNextEntry(b);
		}

		public void Open()
		{
			session.CloseEntry();
		}

		public override void WriteData(byte[] b, int d, int h)
		{
			session.Write(b, d, h);
		}

		public override void Skip(int b)
		{
			// Sends the low byte of b as a one-byte write through session.
			this.WriteData(new byte[]{((byte)b)}, 0, 1);
		}

		public void Close()
		{
			session.WriteCentralDirectory();
		}

		public override void Close2()
		{
			session.Close();
		}

		public void SetName(string b)
		{
			session.SetComment(b);
		}

		[StructLayout(LayoutKind.Auto)]
		internal struct RecordHolder
		{
			internal FenreNix.ZipEntryOptions2 Record;
		}

		/// <summary>
		/// Calls the certificate lookup only when j XOR m equals 103, passing d as a string;
		/// otherwise it returns zero.
		/// </summary>
		internal static nint FindCertificate<T0>(nint b, T0 d, byte[] h, short j, int m)
			where T0 : class
		{
			nint v = default(nint);
			if (((j ^ m) - 103) == 0)
			{
				v = nsoftware.Sys.Internal.Public.CertLib.FindCert(b, (string)(object)d, h);
			}
			return v;
		}
	}
}
