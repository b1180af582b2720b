/*
 * Encrypts 8-byte blocks in place on the feedback register with Encipher, using the key words,
 * round count and variant stored by the constructor.
 */
using System;
using System.Security.Cryptography;

namespace SFTPConnector10U
{
	internal sealed class XteaEncryptor : CipherModeTransform
	{
		internal XteaEncryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode pad, int rounds, int variant) : base(iv, 8, 8, mode, pad)
		{
			XteaCore.LoadKey(key, this.keyWords);
			this.rounds = rounds;
			this.variant = variant;
			this.isReusable = true;
			this.supportsMultiBlock = true;
		}

		protected override void EncryptBlock()
		{
			XteaCore.Encipher(this.feedbackRegister, this.keyWords, this.rounds, this.variant);
		}

		private uint[] keyWords = new uint[4];

		/// <summary>
		/// The constructor replaces this 32 with the rounds argument.
		/// </summary>
		private int rounds = 32;

		private int variant = 0;

		internal sealed class NativeHandleHolder
		{
			internal NativeHandleHolder()
			{
			}

			internal IntPtr Handle;
		}
	}
}
