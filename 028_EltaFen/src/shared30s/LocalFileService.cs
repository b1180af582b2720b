using System;

namespace shared30s
{
	internal sealed partial class LocalFileService : MelmeTro.RSBFileService
	{
		private sealed partial class WrappedFileStream : System.IO.Stream
		{
			public WrappedFileStream(LocalFileService.Sw source)
			{
				this.k = new SF(source);
				this.o = this.k.o();
			}

			protected override void Dispose(bool disposing)
			{
				if (disposing && this.o != null)
				{
					VQ.O<System.IO.Stream>(this.o, '%', 48);
					this.k.P();
					this.o = null;
				}
			}

			public override int EndRead(System.IAsyncResult asyncResult)
			{
				return nY.g<System.IO.Stream,System.IAsyncResult>(this.o, asyncResult, 63, 102);
			}

			public override void EndWrite(System.IAsyncResult asyncResult)
			{
				MelmeTro.FeedOps.Filter.e<System.IAsyncResult,System.IO.Stream>(this.o, asyncResult, 'ɭ', 'ȕ');
			}

			public override void Flush()
			{
				Ag.T<System.IO.Stream>(this.o, 225, 183);
			}

			public override int Read(byte[] buffer, int offset, int count)
			{
				return jg.x<System.IO.Stream>(this.o, buffer, offset, count, 'ɝ', 529);
			}

			public override int ReadByte()
			{
				return KK.A<System.IO.Stream>(this.o, 'ɫ', 572);
			}

			public override long Seek(long offset, System.IO.SeekOrigin origin)
			{
				return Mu.N<System.IO.Stream>(this.o, offset, origin, 956, 913);
			}

			public override void SetLength(long value)
			{
				BO.F<System.IO.Stream>(this.o, value, 469, 403);
			}

			public override void Write(byte[] buffer, int offset, int count)
			{
				hY.u<System.IO.Stream>(this.o, buffer, offset, count, 504, 'Ǝ');
			}

			public override void WriteByte(byte value)
			{
				sh.f<System.IO.Stream>(this.o, value, '͠', 791);
			}

			public override bool CanRead
			{
				get
				{
					return OQ.b<System.IO.Stream>(this.o, 315, 359);
				}
			}

			public override bool CanSeek
			{
				get
				{
					return OA.B<System.IO.Stream>(this.o, 986, 'ι');
				}
			}

			public override bool CanWrite
			{
				get
				{
					return MelmeTro.FileOps.Write.h<System.IO.Stream>(this.o, 'ɞ', 609);
				}
			}

			public override long Length
			{
				get
				{
					return lh.v<System.IO.Stream>(this.o, '϶', 966);
				}
			}

			public override long Position
			{
				get
				{
					return sc.o<System.IO.Stream>(this.o, '̦', 867);
				}
				set
				{
					tK.a<System.IO.Stream>(this.o, value, 109, 98);
				}
			}
		}
	}
}
