/*
 * Produces a 384-bit digest on Hash512Algorithm's machinery with its own eight starting words.
 * HashFinal writes HashSizeValue/8 = 48 bytes, the first six of the eight 64-bit WordState words.
 */
using System;
using System.Net.Mail;
using System.Net.Sockets;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace SmtpOpsu
{
	internal sealed class Hash384Algorithm : Hash512Algorithm
	{
		public Hash384Algorithm()
		{
			base.HashSizeValue = 384;
			try
			{
				SetOfEncoder.InitializeHash<HashAlgorithm>(this, 314, 287);
			}
			catch (Exception)
			{
			}
		}

		public override object CloneHash()
		{
			HashAlgorithm hashAlgorithm = new Hash384Algorithm();
			// The copy is a Hash384Algorithm, so it keeps the 384-bit size.
			this.CopyStateTo((Hash384Algorithm)hashAlgorithm);
			return hashAlgorithm as Hash384Algorithm;
		}

		public override void Initialize()
		{
			// The base reset clears counters and flags; the starting words are then overwritten.
			base.Initialize();
			this.WordState[0] = 14680500436340154072uL;
			this.WordState[1] = 7105036623409894663uL;
			this.WordState[2] = 10473403895298186519uL;
			this.WordState[3] = 1526699215303891257uL;
			this.WordState[4] = 7436329637833083697uL;
			this.WordState[5] = 10282925794625328401uL;
			this.WordState[6] = 15784041429090275239uL;
			this.WordState[7] = 5167115440072839076uL;
		}
	}
}
