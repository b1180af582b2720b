/*
 * Decrypting transform that expands the key into 32 subkey words once in its constructor and then
 * runs each buffered block through DesKeyScheduler with them.
 */
using System.Security.Cryptography;
using System.IO;

using MelmeTro;

namespace SmtpOpsu
{
	internal sealed class DesDecryptor : DecryptTransformBase
	{
		private uint[] Subkeys;

		internal DesDecryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding)
		{
			this.Subkeys = new uint[32];
			DesKeyScheduler.C(key, 0, this.Subkeys);
			this.Reusable = true;
			this.MultipleBlocks = true;
		}
		protected override void ProcessBlock()
		{
			// CFB and OFB use the same routine as DesEncryptor, because those modes apply the
			// cipher forward in both directions; other modes use c.
			if (this.Mode == CipherMode.CFB || this.Mode == CipherMode.OFB)
			{
				DesKeyScheduler.H(this.InputBuffer, this.Subkeys);
			}
			else
			{
				DesKeyScheduler.c(this.InputBuffer, this.Subkeys);
			}
		}
		internal static long ParseLongValue<T0>(T0 value, char token, int seed) where T0 : class
		{
			return DortaRo.GetAsLong((string)(object)value);
		}
		internal static void TruncateStream<T0>(T0 stream, long length, int token, int seed) where T0 : Stream
		{
			// The position is moved first, so after truncation the stream sits at its new end.
			stream.Position = length;
			stream.SetLength(length);
		}
	}
}
