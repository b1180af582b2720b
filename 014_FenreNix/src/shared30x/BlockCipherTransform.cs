/*
 * Sets up a cipher transform with 8-byte blocks from two or three 32-word key arrays, and picks a
 * block routine by cipher mode. Three static helpers act on their input only when the XOR of two
 * arguments equals a fixed value.
 */
using System;







using System.Security.Cryptography;

using System.Security.Cryptography.X509Certificates;



using System.Web;
using System.Web.Caching;
using System.Web.SessionState;


using System.Security.Principal;

using System.Reflection;




namespace shared30x

{
	internal sealed class BlockCipherTransform : ChainedBlockTransform

	{

		private Block8Transform.Block8State keyState;

		private uint[] firstKey;

		private uint[] secondKey;



		/// <summary>
		/// Key bytes at offsets 0 and 8 fill the first two arrays. Only a 24-byte key fills a third
		/// from offset 16; any other length reuses the first array, so a 16-byte key runs first,
		/// second, first.
		/// </summary>
		internal BlockCipherTransform(byte[] input, byte[] data, CipherMode cipherMode, PaddingMode paddingMode) : base(data, 8, 8, cipherMode, paddingMode)

		{

			this.keyState = new Block8Transform.Block8State();

			this.firstKey = new uint[32];

			this.secondKey = new uint[32];

			this.keyState.C = new uint[32];

			KeyExpander.P(input, 0, this.firstKey);

			KeyExpander.P(input, 8, this.secondKey);

			if (input.Length == 24)

			{

				KeyExpander.P(input, 16, this.keyState.C);

			}

			else

			{

				this.keyState.C = this.firstKey;

			}

			this.bj = (this.bl = true);

		}



		protected override void TransformBlock2()

		{

			// CFB and OFB go to CipherModes.p, and every other mode goes to CipherModes.G. Both
			// receive the same three key arrays.
			if (this.br != CipherMode.CFB && this.br != CipherMode.OFB)

			{

				CipherModes.G(this.i, this.firstKey, this.secondKey, this.keyState.C);

				return;

			}

			CipherModes.p(this.i, this.firstKey, this.secondKey, this.keyState.C);

		}



		internal static char MixCharacter(char text, short a, int start)

		{

			char result;

			// For example, a=78 and start=0 give an uppercased char; any other XOR result returns
			// the char unchanged.
			if (((a ^ start) - 78) == 0)

			{

				result = char.ToUpper(text);

			}

			else

			{

				result = text;

			}

			return result;

		}



		internal static RSAParameters ExportRsaParameters<T>(T cryptoServiceProvider, bool off, char sequence, short len) where T : RSA

		{

			// A XOR result of exactly 64 skips the export and returns an empty default
			// RSAParameters.
			bool flag = ((sequence ^ len) - 64) != 0;

			RSAParameters result;

			if (flag)

			{

				result = cryptoServiceProvider.ExportParameters(off);

			}

			else

			{

				result = default(RSAParameters);

			}

			return result;

		}



		internal static string GetMemberName<T>(T member, int len, char divisor) where T : MemberInfo

		{

			// The member's Name comes back only when len XOR divisor is 103; otherwise the result
			// is null.
			bool flag = ((len ^ divisor) - 103) == 0;

			string result;

			if (flag)

			{

				result = member.Name;

			}

			else

			{

				result = null;

			}

			return result;

		}

	}

}
