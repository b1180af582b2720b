/*
 * Yields a 224-bit digest by reusing Hash256Algorithm's buffering, compression and padding with
 * its own starting words. HashFinal emits HashSizeValue/8 = 28 bytes, so only the first seven of
 * the eight State words appear.
 */
using System;
using System.Net.Mail;
using System.Net.Sockets;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace SmtpOpsu
{
	internal sealed class Hash224Algorithm : Hash256Algorithm
	{
		internal static bool CheckSocketBlocking(System.Net.Sockets.Socket a, int c, int d) { return a.NoDelay; }

		internal sealed class SmtpMessageInfo
		{
			internal SmtpException Handler;

			internal int Attempts;

			internal ErrorHandler Owner;

			internal string Host;

			internal string Sender;

			internal string Recipient;

			internal SmtpMessageInfo()
			{
			}
		}

		public Hash224Algorithm()
		{
			base.HashSizeValue = 224;
			try
			{
				SetOfEncoder.InitializeHash<HashAlgorithm>(this, 901, 928);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Cloning through a fresh Hash224Algorithm keeps the 224-bit size in the copy.
		/// </summary>
		public override object CloneHash()
		{
			HashAlgorithm hashAlgorithm = new Hash224Algorithm();
			base.CopyStateTo((Hash224Algorithm)hashAlgorithm);
			return hashAlgorithm as Hash224Algorithm;
		}

		public override void Initialize()
		{
			base.Initialize();
			// The base reset clears the counters and flags; the eight State words are then
			// replaced with this variant's own.
			this.State[0] = 3238371032u;
			this.State[1] = 914150663u;
			this.State[2] = 812702999u;
			this.State[3] = 4144912697u;
			this.State[4] = 4290775857u;
			this.State[5] = 1750603025u;
			this.State[6] = 1694076839u;
			this.State[7] = 3204075428u;
		}
	}
}
