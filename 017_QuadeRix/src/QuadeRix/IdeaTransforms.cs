using System.Security.Cryptography;

namespace QuadeRix
{
	/// <summary>
	/// IDEA decryption (IdeaCipherBase's decryptor): the inverted key schedule, except in CFB and OFB,
	/// which decrypt by encrypting the register and so keep the forward one.
	/// </summary>
	internal sealed class IdeaDecryptTransform : DecryptionModeTransform
	{
		private readonly ushort[] schedule = new ushort[52];

		internal IdeaDecryptTransform(byte[] key, byte[] iv, CipherMode cipherMode, PaddingMode padding) : base(iv, 8, 8, cipherMode, padding)
		{
			if (this.mode == CipherMode.CFB || this.mode == CipherMode.OFB)
			{
				IdeaCipher.ExpandKey(key, schedule);
			}
			else
			{
				IdeaCipher.InvertKeySchedule(key, schedule);
			}
			reusable = true;
			multiBlock = true;
		}

		protected override void DecryptBlock()
		{
			IdeaCipher.ProcessBlock(workBlock, schedule);
		}
	}

	/// <summary>IDEA encryption (IdeaCipherBase's encryptor) over the forward key schedule.</summary>
	internal sealed class XmppItemStore : EncryptionModeTransform
	{
		private readonly ushort[] schedule = new ushort[52];

		internal XmppItemStore(byte[] key, byte[] iv, CipherMode cipherMode, PaddingMode padding) : base(iv, 8, 8, cipherMode, padding)
		{
			IdeaCipher.ExpandKey(key, schedule);
			reusable = true;
			multiBlock = true;
		}

		protected override void EncryptBlock()
		{
			IdeaCipher.ProcessBlock(workBlock, schedule);
		}
		internal static void RemoveItem<T0, T1>(T0 table, T1 key, char key1, char key2) where T0 : System.Collections.Hashtable { table.Remove(key); }
		internal static void u<T0, T1>(T0 table, T1 key, char key1, char key2) where T0 : System.Collections.Hashtable { table.Remove(key); }
	}
}
