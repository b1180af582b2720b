/*
 * Exposes at most a given number of bytes of a source stream, starting after one seek by offset.
 * If that seek throws or returns a position other than offset, the error is stored and every later
 * read throws it. ReadByte counts down remaining, where -1 means no limit, and ReadRange is built
 * on it one byte at a time. The static helpers and HeaderInfo stand apart from the stream.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace SmtpOpsu
{
	internal sealed class LimitedStream : StreamWrapper2
	{
		private long remaining;

		private IOException error = null;

		private bool flushSource = true;

		internal LimitedStream(StreamWrapper2 source, long offset, long length, bool flushSource)
		{
			Source = source;
			try
			{
				if (source.Seek(offset) != offset)
				{
					error = new IOException();
				}
			}
			catch (IOException ex)
			{
				this.error = ex;
			}
			remaining = length;
			this.flushSource = flushSource;
		}

		public override int ReadRange(byte[] buffer, int offset, int count)
		{
			// count is clamped to the space after offset. At the limit or at the end of the source
			// the result is 0, not -1.
			if (offset + count > buffer.Length)
			{
				count = buffer.Length - offset;
			}
			int num = 0;
			while (num < count)
			{
				int value = ReadByte();
				if (value == -1)
				{
					break;
				}
				buffer[offset++] = (byte)value;
				num++;
			}
			return num;
		}

		public override int ReadByte()
		{
			int result;
			if (error != null)
			{
				throw error;
			}
			if (remaining == -1)
			{
				result = Source.ReadByte();
			}
			else if (remaining > 0)
			{
				remaining--;
				result = Source.ReadByte();
			}
			else
			{
				result = -1;
			}
			return result;
		}

		public override void Flush()
		{
			if (flushSource)
			{
				Source.Flush();
			}
		}

		internal static int GetStringLength<T0>(T0 text, short guard1, short guard2) where T0 : class
		{
			return ((string)(object)text).Length;
		}

		internal static double RoundValue(double value, int digits, MidpointRounding mode, short guard1, int guard2)
		{
			return Math.Round(value, digits, mode);
		}

		internal static ICryptoTransform CreateTransform<T0>(T0 algorithm, int guard1, short guard2) where T0 : SymmetricAlgorithm
		{
			// A selector of 0 yields a decryptor, 1 an encryptor, and any other value null.
			int selector = (guard1 ^ guard2) - 38;
			if (selector == 0)
			{
				return algorithm.CreateDecryptor();
			}
			if (selector == 1)
			{
				return algorithm.CreateEncryptor();
			}
			return null;
		}

		internal sealed class HeaderInfo
		{
			internal int Count;

			internal string Key;

			internal StreamWrapper2 Source;

			internal bool IsValid;

			internal int Offset;

			internal string Title;

			internal string Value;

			internal ExtendedArrayList Owner;

			internal HeaderInfo()
			{
			}
		}
	}
}
