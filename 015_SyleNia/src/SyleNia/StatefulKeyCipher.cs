/*
 * A three-key block transform whose direction depends on the chaining mode. The constructor builds
 * key schedules from the 8-byte parts of the key exactly as HashComputer does, with the third
 * schedule held in a Logger.CipherStateBuffer. The static helpers run a resource lookup, an int
 * parse or a runtime action only when their key arguments match.
 */
using System;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Resources;

namespace SyleNia
{
	internal sealed class StatefulKeyCipher : ChainedCipherBase
	{
		internal StatefulKeyCipher(byte[] byteKey, byte[] iv, CipherMode mode, PaddingMode padding)
			: base(iv, 8, 8, mode, padding)
		{
			this.keyState = new Logger.CipherStateBuffer();
			this.firstKey = new uint[32];
			this.secondKey = new uint[32];
			this.keyState.a = new uint[32];
			BlockMixer.P(byteKey, 0, this.firstKey);
			BlockMixer.P(byteKey, 8, this.secondKey);
			// With any key length other than 24, keyState.a shares the first schedule's array,
			// giving the K1, K2, K1 pattern for a 16-byte key.
			bool flag = byteKey.Length == 24;
			if (flag)
			{
				this.keyState.a = new uint[32];
				BlockMixer.P(byteKey, 16, this.keyState.a);
			}
			else
			{
				this.keyState.a = this.firstKey;
			}
			this.E = true;
			this.I = true;
		}

		static StatefulKeyCipher()
		{
			AsnResolverElement.RegisterResolver();
		}

		internal static int ParseInt<T0>(T0 value, int callKey, char callCheck) where T0 : class
		{
			int result = 5;
			if ((callKey ^ callCheck) - 85 == 0)
			{
				// The value is cast to string, so a T0 that is not a string throws
				// InvalidCastException. A non-numeric string throws FormatException from
				// int.Parse.
				result = int.Parse((string)(object)value);
			}
			return result;
		}

		protected override void RunCipherByMode()
		{
			// CFB and OFB build their keystream by running the block cipher forward in both
			// directions, so they call EncryptBlock. Every other mode calls DecryptBlock.
			bool flag = this.cg != CipherMode.CFB && this.cg != CipherMode.OFB;
			if (flag)
			{
				CipherHelper.DecryptBlock(this.ce, this.firstKey, this.secondKey, this.keyState.a);
			}
			else
			{
				CipherHelper.EncryptBlock(this.ce, this.firstKey, this.secondKey, this.keyState.a);
			}
		}

		internal static void SetupRuntime(char first, char second)
		{
			// An XOR of 126 forces a collection, for example first 'A' (65) with second '?' (63).
			// An XOR of 127 enables visual styles, and any other value does nothing.
			// EnableVisualStyles only affects controls created after it, so it has to run before
			// any forms are built.
			int selector = (first ^ second) - 126;
			if (selector == 0)
			{
				GC.Collect();
			}
			else if (selector == 1)
			{
				Application.EnableVisualStyles();
			}
		}

		internal static object GetResourceObject<T0, T1>(T0 resources, T1 name, char callCheck, int callKey) where T0 : ResourceManager where T1 : class
		{
			object result = null;
			if ((callCheck ^ callKey) - 35 == 0)
			{
				// The name is cast to string, so T1 must be a string at run time. A failed guard
				// returns null, just as a missing resource does.
				result = resources.GetObject((string)(object)name);
			}
			return result;
		}

		private Logger.CipherStateBuffer keyState;

		private uint[] firstKey;

		private uint[] secondKey;
	}
}
