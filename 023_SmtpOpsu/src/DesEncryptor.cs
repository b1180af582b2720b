/*
 * Encrypting counterpart of DesDecryptor: it expands the key into 32 subkey words once and sends
 * every block, in every mode, through DesKeyScheduler.H.
 */
using System.Security.Cryptography;
using System.IO;
using System.Net;

using MelmeTro;

namespace SmtpOpsu
{
	internal sealed class DesEncryptor : EncryptTransformBase
	{
		private uint[] Subkeys;

		internal DesEncryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding)
		{
			this.Subkeys = new uint[32];
			DesKeyScheduler.C(key, 0, this.Subkeys);
			this.Reusable = true;
			this.MultipleBlocks = true;
		}
		protected override void ProcessBlock()
		{
			DesKeyScheduler.H(this.InputBuffer, this.Subkeys);
		}
		internal static IPAddress[] GetAddressList<T0>(T0 hostEntry, int token, short seed) where T0 : IPHostEntry
		{
			return hostEntry.AddressList;
		}
		internal static DirectoryInfo EnsureDirectory<T0>(T0 path, int token, short seed) where T0 : class
		{
			// CreateDirectory returns the existing directory's info when the path already exists,
			// so repeated calls do not fail.
			return Directory.CreateDirectory((string)(object)path);
		}
		internal sealed class KeyBuffer
		{
			internal byte[] Key;
			internal KeyBuffer()
			{
			}
		}
	}
}
