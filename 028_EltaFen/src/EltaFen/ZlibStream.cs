/*
 * Frames output in the zlib format. WriteHeader emits two fixed header bytes, every WriteBytes
 * call also feeds the Header checksum, and WriteTrailer emits the checksum bytes last.
 */
using System.Web;
using System.Text;
using MelmeTro;
using System.Web.Security;
using System.Timers;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Management;
using EltaFen;
namespace EltaFen {
	internal sealed class ZlibStream : EncodingOutputStream 
	{
		public ZlibStream( StreamAdapter2  f ) : base(f)
		{
			Header = new Adler32Checksum();
		}

		public ZlibStream( StreamAdapter2  f, bool  l ) : base(f)
		{
			Header = new Adler32Checksum();
			FlushSegment(l);
		}

		public override void WriteBytes( byte []  f, int  l, int  m )
		{
			base.WriteBytes( f, l, m );
			Header.Update(f,l,m);
		}

		protected internal override void WriteHeader()
		{
			sink.e( (byte [] ) headerBytes, 0, 2 );
		}

		protected internal override void WriteTrailer()
		{
			byte [] f = (byte [] ) Header.GetBytes();
			sink.e( f, 0, f.Length );
		}
		private static byte [] headerBytes;
		static ZlibStream() {
					// 0x78 selects deflate with a 32 KB window and 0x9c the default level.
					// Together 0x789C is 30876, which is 31 × 996, as the zlib header check
					// requires.
					headerBytes = new byte[]{0x78, 0x9c};
		}

	} 
}
