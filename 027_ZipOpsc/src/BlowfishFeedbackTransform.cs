using System;
using System.Reflection;
using System.Security.Cryptography;

namespace ZipOpsc
{
	/// <summary>
	/// Blowfish transform whose block direction depends on the mode, chosen on every block.
	/// </summary>
	internal sealed class BlowfishFeedbackTransform : AssemblyLoader
	{
		private readonly Org.BouncyCastle.Crypto.Engines.BlowfishEngine engine = new Org.BouncyCastle.Crypto.Engines.BlowfishEngine();

		internal BlowfishFeedbackTransform(byte[] key, byte[] garble, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding) : base(garble, 8, 8, mode, padding)
		{
			// BouncyCastle's Blowfish engine holds the 18 subkeys and the four tables built from the
			// key. CFB and OFB only ever run the cipher forward on the feedback register, so even
			// decryption encrypts there.
			engine.Init(mode == System.Security.Cryptography.CipherMode.CFB || mode == System.Security.Cryptography.CipherMode.OFB, new Org.BouncyCastle.Crypto.Parameters.KeyParameter(key));
			this.Reusable = true;
			this.MultiBlock = true;
		}

		protected override void ProcessRounds()
		{
			engine.ProcessBlock(this.Block, 0, this.Block, 0);
		}

		/// <summary>
		/// A propertyName that is not a string becomes null in the lookup.
		/// </summary>
		internal static PropertyInfo FindPropertyByName<T0, T1>(T0 type, T1 propertyName, char selector, short check) where T0 : Type where T1 : class
		{
			return type.GetProperty(propertyName as string);
		}

		/// <summary>
		/// Both arguments are cast with as, so a non-string text fails on the call.
		/// </summary>
		internal static int FindLastIndexOf<T0, T1>(T1 text, T0 value, short check, int selector) where T0 : class where T1 : class
		{
			return (text as string).LastIndexOf(value as string);
		}
	}
}
