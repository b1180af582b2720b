/*
 * Declares HttpPostStream, a Stream nested in HttpPostFileService that wraps an HttpWebRequest.
 * The constructor keeps the request in cjl and passes it with the string "POST" to
 * NetworkHelper.h. Only then does it store in cjm what RequestFactory.A returns, and this order of
 * the two calls is kept. Every other Stream member except Flush hands cjm and its own arguments to
 * a helper, together with two fixed integers, so the wrapper keeps no position or buffer of its
 * own.
 */
namespace shared30v
{
	internal sealed partial class HttpPostFileService : MelmeTro.RSBFileService
	{
		private sealed partial class HttpPostStream : System.IO.Stream
		{
			public HttpPostStream(System.Net.HttpWebRequest request)
			{
				cjl = request;
				NetworkHelper.h(cjl, "POST", 921, 1005);
				// cjm is assigned only here and cleared only in Dispose. No member checks it for
				// null, so members used after Dispose see a null cjm.
				cjm = RequestFactory.A(request, 778, 837);
			}

			protected override void Dispose(bool disposing)
			{
				// Runs once, because cjm is set to null last, so a second Dispose or a call with
				// disposing false skips both helper calls. cjm goes to StreamHelper.o before cjl
				// goes to RequestDisposer.q.
				if (disposing && cjm != null)
				{
					StreamHelper.o(cjm, 172, 187);
					RequestDisposer.q(cjl, 564, 551);
					cjm = null;
				}
			}

			public override int EndRead(System.IAsyncResult asyncResult)
			{
				return MelmeTro.BeldeVio.ListAssemblyFeeds.r(cjm, asyncResult, 283, 299);
			}

			public override void EndWrite(System.IAsyncResult asyncResult)
			{
				AsyncHelper.J(cjm, asyncResult, 764, 700);
			}

			/// <summary>
			/// Flush forwards to the inner stream's Flush and leaves it open. Nothing is
			/// buffered in this wrapper.
			/// </summary>
			public override void Flush()
			{
				cjm.Flush();
			}

			public override int Read(byte[] buffer, int offset, int count)
			{
				return ReadHelper.a(cjm, buffer, offset, count, 527, 589);
			}

			public override int ReadByte()
			{
				return NetworkHelper.o(cjm, 63, 61);
			}

			public override long Seek(long offset, System.IO.SeekOrigin origin)
			{
				return SeekHelper.h(cjm, offset, origin, 606, 554);
			}

			public override void SetLength(long value)
			{
				LengthSetHelper.o(cjm, value, 445, 406);
			}

			public override void Write(byte[] buffer, int offset, int count)
			{
				WriteHelper.g(cjm, buffer, offset, count, 83, 27);
			}

			public override void WriteByte(byte value)
			{
				WriteByteHelper.u(cjm, value, 31, 80);
			}

			public override bool CanRead
			{
				get
				{
					return CanReadHelper.w(cjm, 946, 919);
				}
			}

			public override bool CanSeek
			{
				get
				{
					return CanSeekHelper.h(cjm, 685, 656);
				}
			}

			public override bool CanWrite
			{
				get
				{
					return CanWriteHelper.o(cjm, 543, 512);
				}
			}

			public override long Length
			{
				get
				{
					return LengthHelper.A(cjm, 801, 804);
				}
			}

			public override long Position
			{
				get
				{
					return PositionHelper.w(cjm, 444, 433);
				}
				set
				{
					MelmeTro.BeldeVio.ListFeeds.h(cjm, value, 135, 148);
				}
			}
		}
	}
}
