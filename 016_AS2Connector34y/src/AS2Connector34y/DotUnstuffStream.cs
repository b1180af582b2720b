/*
 * Wraps an EdiStream and returns its bytes with a second dot added wherever a line starts with
 * '.'. A line starts at the beginning of the stream or after '\n'. ReadBytes keeps unread inner
 * bytes in mBuffer, with mSpan.h as their start and mSpan.a as their count. HasValue carries the
 * at-line-start flag from one call to the next.
 */
using System;

namespace AS2Connector34y
{
	internal sealed class DotUnstuffStream : EdiStream
	{
		private byte[] mBuffer;
		internal EdiStream Inner;
		private XmlNamespaceDeclaration.Span mSpan;

		internal DotUnstuffStream(EdiStream inner)
		{
			mBuffer = new byte[0];
			mSpan.h = 0;
			mSpan.a = 0;
			HasValue = true;
			this.Inner = inner;
		}

		public override int ReadByte()
		{
			byte[] single = new byte[1];
			return ReadBytes(single, 0, 1) == -1 ? -1 : single[0] & 255;
		}

		// Copies data from the inner stream, doubling a dot at the start of each line
		public override int ReadBytes(byte[] buffer, int offset, int count)
		{
			// Refills only when the caller wants more than is pending; the new buffer has room for
			// count bytes, and leftover bytes move to its front first.
			if (count > mSpan.a)
			{
				byte[] old = mBuffer;
				mBuffer = new byte[count];
				TimeUtilities.CopyArray(old, mSpan.h, mBuffer, 0, mSpan.a);
				int read = this.Inner.ReadBytes(mBuffer, mSpan.a, count - mSpan.a);
				// Returns -1 only when the inner stream is at its end and nothing is pending.
				if (read == -1)
				{
					if (mSpan.a == 0)
						return -1;
				}
				else
				{
					mSpan.a = mSpan.a + read;
				}
				mSpan.h = 0;
			}

			int written = 0;
			int end = mSpan.h + mSpan.a;
			while (written < count && mSpan.h < end)
			{
				if (mBuffer[mSpan.h] == '.' && HasValue)
				{
					buffer[offset + written++] = (byte)'.';
					HasValue = false;
					// h does not advance, so the same dot is copied again on the next pass.
					continue;
				}
				HasValue = mBuffer[mSpan.h] == '\n';
				buffer[offset + written++] = mBuffer[mSpan.h++];
			}
			// A doubled dot uses output space without using input, so bytes can stay pending for
			// the next call.
			mSpan.a = end - mSpan.h;
			return written;
		}

		public override void Close()
		{
			this.Inner.Close();
		}

		internal sealed class ReadState
		{
			internal int Index;
			internal string Name;
			internal int Value;

			internal ReadState()
			{
			}
		}
	}
}
