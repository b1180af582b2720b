/*
 * Limits reading of an inner ChainedStream to a window. The constructor seeks the inner stream to
 * a start offset. ReadByte then passes through at most a given number of bytes, or every byte when
 * that count is -1. A failed or short seek is stored and thrown by the first read rather than by
 * the constructor.
 */
using System.IO;
using System.Security.Cryptography;

namespace SFTPConnector10U
{
	internal sealed class RangeStream : ChainedStream
	{
		private bool flushInner;

		private TripleDesEncryptor.ErrorState state;

		internal RangeStream(ChainedStream ev, long num, long num2, bool flag)
		{
			state = new TripleDesEncryptor.ErrorState();
			state.Failure = null;
			flushInner = true;
			state.Error = ev;
			try
			{
				bool flag2 = ev.Seek(num) != num;
				if (flag2)
				{
					state.Failure = new IOException();
				}
			}
			catch (IOException ex)
			{
				state.Failure = ex;
			}
			state.Offset = num2;
			// When false, Flush does not reach the inner stream.
			flushInner = flag;
		}

		public override int ReadBlock(byte[] array, int num, int i)
		{
			checked
			{
				bool flag = num + i > array.Length;
				if (flag)
				{
					// Clamps the count to the space left in array.
					i = array.Length - num;
				}
				int num2 = 0;
				while (num2 < i)
				{
					int num3 = ReadByte();
					bool flag2 = num3 == -1;
					if (flag2)
					{
						break;
					}
					array[num++] = (byte)num3;
					num2++;
				}
				return num2;
			}
		}

		public override int ReadByte()
		{
			checked
			{
				int result;
				bool flag = state.Failure != null;
				if (flag)
				{
					throw state.Failure;
				}
				// An Offset of -1 means no limit.
				bool flag2 = state.Offset == -1L;
				if (flag2)
				{
					result = state.Error.ReadByte();
				}
				else
				{
					flag2 = state.Offset > 0L;
					if (flag2)
					{
						state.Offset--;
						result = state.Error.ReadByte();
					}
					else
					{
						result = -1;
					}
				}
				return result;
			}
		}

		public override void Flush()
		{
			bool flag = flushInner;
			if (flag)
			{
				state.Error.Flush();
			}
		}

		internal static void FillRandomBytes<T>(T generator, byte[] array, short num, short num2) where T : RandomNumberGenerator
		{
			// The two short arguments are unused; the whole array is filled with nonzero random
			// bytes.
			generator.GetNonZeroBytes(array);
		}

		internal static void MoveDirectory<T, Q>(T source, Q destination, short num, char c) where T : class where Q : class
		{
			Directory.Move((string)(object)source, (string)(object)destination);
		}
	}
}
