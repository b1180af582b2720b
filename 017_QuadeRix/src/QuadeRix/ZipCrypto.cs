/*
 * Keeps the three-part key state of the cipher. SetPassword resets it to fixed starting values and
 * folds in each password byte through UpdateKeys. GetKeyStreamByte then derives one byte from the
 * third key.
 */
namespace QuadeRix
{
	/// <summary> PKWARE traditional encryption class, also known as ZipCrypto.
	/// </summary>
	internal sealed class ZipCrypto
	{
		// ZipCrypto encryption has 96 bits of state.
		private ProxyHelper.Triple keys;

		/// <summary>
		/// Leaves all three keys zero until SetPassword runs.
		/// </summary>
		public ZipCrypto()
		{
			keys.First = 0;
			keys.Second = 0;
			keys.Third = 0;
		}

		public ZipCrypto(byte[] keyBytes)
		{
			keys.First = 0;
			keys.Second = 0;
			keys.Third = 0;
			SetPassword(keyBytes);
		}

		public void SetPassword(byte[] keyBytes)
		{
			keys.First = 0x12345678;
			keys.Second = 0x23456789;
			keys.Third = 0x34567890;
			UpdateAllKeys(keyBytes);
		}

		public byte GetKeyStreamByte()
		{
			uint temp = (keys.Third & 65535) | 2;
			return (byte) ((temp * (temp ^ 1)) >> 8);
		}

		public void UpdateKeys(byte b)
		{
			keys.First = Crc32Calculator.H(keys.First, b);
			keys.Second = keys.Second + (keys.First & 255);
			// Second is built from the new First, and Third from the new Second, so these steps
			// must stay in this order.
			keys.Second = keys.Second * 0x8088405 + 1;
			keys.Third = Crc32Calculator.H(keys.Third, (byte) (keys.Second >> 24));
		}

		public void UpdateAllKeys(byte[] src)
		{
			for (int ndx = 0; ndx < src.Length; ndx++)
			{
				UpdateKeys(src[ndx]);
			}
		}
	}
}
