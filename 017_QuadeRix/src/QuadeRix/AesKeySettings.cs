/*
 * Maps an AES strength level to key and IV lengths in bytes, kept for later reads, and holds a
 * small state-driven helper that may pulse all waiters on a monitor.
 */
using System.IO;
using System.Threading;
using MelmeTro.src;

namespace QuadeRix
{
	internal sealed class AesKeySettings
	{
		private int ivLength;

		private MacData.MacState keySize;

		public int GetKeyLength()
		{
			return keySize.Count;
		}

		public int GetIvLength()
		{
			return ivLength;
		}

		public AesKeySettings(int strength)
		{
			keySize = new MacData.MacState();
			keySize.Count = 0;
			ivLength = 0;
			if (strength == 3)
			{
				keySize.Count = 32;
			}
			else if (strength == 2)
			{
				keySize.Count = 24;
			}
			else
			{
				if (strength != 1)
				{
					throw new IOException("Unknown level of AES encryption strength.");
				}
				keySize.Count = 16;
			}
			// Levels 1, 2 and 3 give 16, 24 and 32 byte keys, and any other level throws; the IV
			// is half the key, so level 3 gives 16.
			ivLength = keySize.Count / 2;
		}

		internal static void PulseWaiters<T0>(T0 target, short first, short second)
		{
			byte[] defaults = DefaultBagAttributes.Defaults;
			byte[] resources = switchPort_rst.ResourceBytes;
			int attempt = 0;
			int state = 0;
			while (true)
			{
				switch (state)
				{
				case 1:
				case 3:
					Monitor.PulseAll(target);
					return;
				case 2:
					state = (((second ^ first) - 92) ^ attempt) == 0 ? 3 : defaults[357] - defaults[101];
					break;
				case 4:
				case 5:
				case 8:
					return;
				case 6:
					state = resources[14];
					break;
				default:
					attempt = 0;
					state = 2;
					break;
				}
			}
		}
	}
}
