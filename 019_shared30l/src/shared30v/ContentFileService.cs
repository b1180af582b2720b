/*
 * Declares ContentStream, a Stream nested in ContentFileService. It builds a ContentSession from a
 * ContentSource and keeps the object that session's Gu returns in cjx. Every read, write, seek,
 * length and capability member hands cjx and its own arguments to a helper, together with two
 * fixed integers, so the wrapper keeps no position or buffer of its own. cjw is used again only in
 * Dispose, for its Ge call.
 */
namespace shared30v
{
	internal sealed partial class ContentFileService : MelmeTro.RSBFileService
	{
		private sealed partial class ContentStream : System.IO.Stream
		{
			public ContentStream(ContentSource source)
			{
				cjw = new ContentSession(source);
				// cjx is set before the constructor returns, and only Dispose clears it.
				cjx = cjw.Gu();
			}

			protected override void Dispose(bool disposing)
			{
				// The null check makes a second Dispose, or a call with disposing false, do
				// nothing. cjx goes to the stop helper first, then the session's Ge runs, and cjx
				// is cleared last.
				if (disposing && cjx != null)
				{
					MelmeTro.TimerOps.Stop.o(cjx, 935, 927);
					cjw.Ge();
					cjx = null;
				}
			}

			/// <summary>
			/// Like the other members, this passes cjx through unchanged, so after Dispose the
			/// helper receives null.
			/// </summary>
			public override int EndRead(System.IAsyncResult asyncResult)
			{
				return MelmeTro.BeldeVio.ListAssemblyFeeds.r(cjx, asyncResult, 394, 442);
			}

			public override void EndWrite(System.IAsyncResult asyncResult)
			{
				AsyncHelper.J(cjx, asyncResult, 616, 552);
			}

			public override void Flush()
			{
				StreamHelper.o(cjx, 325, 339);
			}

			public override int Read(byte[] buffer, int offset, int count)
			{
				return ReadHelper.a(cjx, buffer, offset, count, 379, 313);
			}

			public override int ReadByte()
			{
				return NetworkHelper.o(cjx, 987, 985);
			}

			public override long Seek(long offset, System.IO.SeekOrigin origin)
			{
				return SeekHelper.h(cjx, offset, origin, 102, 18);
			}

			public override void SetLength(long value)
			{
				LengthSetHelper.o(cjx, value, 619, 576);
			}

			public override void Write(byte[] buffer, int offset, int count)
			{
				WriteHelper.g(cjx, buffer, offset, count, 789, 861);
			}

			public override void WriteByte(byte value)
			{
				WriteByteHelper.u(cjx, value, 152, 215);
			}

			public override bool CanRead
			{
				get
				{
					return CanReadHelper.w(cjx, 960, 997);
				}
			}

			public override bool CanSeek
			{
				get
				{
					return CanSeekHelper.h(cjx, 265, 308);
				}
			}

			public override bool CanWrite
			{
				get
				{
					return CanWriteHelper.o(cjx, 661, 650);
				}
			}

			public override long Length
			{
				get
				{
					return LengthHelper.A(cjx, 716, 713);
				}
			}

			public override long Position
			{
				get
				{
					return PositionHelper.w(cjx, 977, 988);
				}
				set
				{
					MelmeTro.BeldeVio.ListFeeds.h(cjx, value, 485, 502);
				}
			}
		}
	}
}
