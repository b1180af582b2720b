/*
 * Fills two key tables and a count from the key once, then for each block passes the feedback
 * register and those tables to Cast128Algorithm, choosing N or K by cipher mode.
 */
using MelmeTro;
using System.Net.Sockets;
using System.Security.Cryptography;

namespace SFTPConnector10U
{
	internal sealed class CipherModeTransform2 : CipherTransformBase
	{
		internal CipherModeTransform2(byte[] k, byte[] iv, CipherMode m, PaddingMode p) : base(iv, 8, 8, m, p)
		{
			this.SubstitutionWords = new uint[16];
			this.FeedbackBuffer = new byte[16];
			this.Position = 16;
			// The value returned by h overwrites the 16 set on the previous line.
			this.Position = Cast128Algorithm.h(k, this.SubstitutionWords, this.FeedbackBuffer);
			this.isReusable = true;
			this.supportsMultiBlock = true;
		}

		protected override void ProcessBlock()
		{
			// CFB and OFB go to K; every other mode goes to N.
			bool flag = this.cipherMode != CipherMode.CFB && this.cipherMode != CipherMode.OFB;
			if (flag)
			{
				Cast128Algorithm.N(this.feedbackRegister, this.SubstitutionWords, this.FeedbackBuffer, this.Position);
			}
			else
			{
				Cast128Algorithm.K(this.feedbackRegister, this.SubstitutionWords, this.FeedbackBuffer, this.Position);
			}
		}
	}
}
