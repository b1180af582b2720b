/*
 * Exposes a window of a source stream: the constructor seeks to offset, then reads return at most
 * length bytes, taking one source byte per ReadByte, and a length of -1 means no limit. A failed
 * seek is stored and thrown on the first read rather than from the constructor. Close closes the
 * source only when closeSource was true.
 */
using System.IO;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
namespace AS2Connector34y
{
	internal sealed class LengthLimitedStream : EdiStream
	{
		[StructLayout(LayoutKind.Auto)]
		internal struct TransformState
		{
			internal ICryptoTransform Transform;

			internal int Position;

			internal int Count;

			internal string Label;
		}

		private ArrayListEnumerator.ErrorState state;

		internal LengthLimitedStream(EdiStream source, long offset, long length, bool closeSource)
		{
			this.state = new ArrayListEnumerator.ErrorState();
			this.state.error = null;
			this.state.failed = true;
			this.state.source = source;
			try
			{
				// A Seek result other than offset is also treated as failure, recorded as a plain
				// IOException.
				if (source.Seek(offset) != offset)
				{
					this.state.error = new IOException();
				}
			}
			catch (IOException ex)
			{
				this.state.error = ex;
			}
			this.state.position = length;
			// failed ends up holding the closeSource flag, which Close reads.
			this.state.failed = closeSource;
		}

		public override int ReadBytes(byte[] buffer, int offset, int count)
		{
			checked
			{
				// Clamps count to the room left after offset; the loop stops early at -1 and
				// returns the number of bytes stored, so the end of data gives 0 rather than -1.
				if (offset + count > buffer.Length)
				{
					count = unchecked(buffer.Length - offset);
				}
				int i;
				for (i = 0; i < count; i++)
				{
					int num = this.ReadByte();
					if (num == -1)
					{
						break;
					}
					buffer[offset++] = (byte)num;
				}
				return i;
			}
		}

		public override int ReadByte()
		{
			checked
			{
				int result;
				if (this.state.error != null)
				{
					throw this.state.error;
				}
				if (this.state.position == -1L)
				{
					result = this.state.source.ReadByte();
				}
				else
				{
					// position counts the bytes still allowed; at 0 every read returns -1 without
					// touching the source.
					if (this.state.position > 0L)
					{
						this.state.position -= 1L;
						result = this.state.source.ReadByte();
					}
					else
					{
						result = -1;
					}
				}
				return result;
			}
		}

		public override void Close()
		{
			if (this.state.failed)
			{
				this.state.source.Close();
			}
		}
	}
}
