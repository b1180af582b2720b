/*
 * Adds zlib framing to OutputStreamBase. OnFirstWrite writes the two-byte zlibHeader to sink,
 * every WriteBlock also feeds the checksum with the bytes passed in, and OnBeforeClose appends
 * that checksum to sink.
 */
namespace QuadeRix {
using MelmeTro.help.mft.pg_zip_writer_rst;
using MelmeTro;
using MelmeTro.help.mft;
using MelmeTro.DatabaseOps;
using System.Data.Common;
using System.Data.SqlClient;
using System.Management;

internal sealed class ZlibOutputStream : OutputStreamBase
{
		private static byte[] zlibHeader;
		private Adler32Checksum checksum = new Adler32Checksum();
		public ZlibOutputStream(StreamWrapper stream) : base(stream)
		{
		}
		public ZlibOutputStream(StreamWrapper stream, bool flag) : base(stream)
		{
			base.SetSinkFlag(flag);
		}
		public override void WriteBlock(byte[] buffer, int offset, int count)
		{
			base.WriteBlock(buffer, offset, count);
			checksum.Update(buffer, offset, count);
		}
		protected internal override void OnFirstWrite()
		{
			// Written to sink directly, so the header never enters the checksum.
			sink.Write(zlibHeader, 0, 2);
		}
		protected internal override void OnBeforeClose()
		{
			byte[] checksumBytes = checksum.GetChecksumBytes() as byte[];
			sink.Write(checksumBytes, 0, checksumBytes.Length);
		}
		static ZlibOutputStream()
		{
			byte[] header = new byte[2];
			header[0] = 120;
			header[1] = 156;
			zlibHeader = header;
		}
}
}
