using System.Net.Sockets;
using System.Security.Cryptography;

namespace FenreNix
{
	/// <summary>
	/// 16-byte block transform that uses RijndaelCore with the encryption schedule.
	/// </summary>
	internal sealed class CipherEncryptor : EncryptionModeBase
	{
		private uint[] keySchedule;
		private int rounds;

		internal CipherEncryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding)
			: base(iv, 16, 16, mode, padding)
		{
			keySchedule = new uint[64];
			// The second schedule array is thrown away; ExpandKey returns the number of rounds.
			rounds = RijndaelCore.ExpandKey(key, keySchedule, new uint[64]);
			canTransformMultipleBlocks = true;
			canReuseTransform = true;
		}

		protected override void EncryptBlock()
		{
			RijndaelCore.EncryptBlock(workBlock, keySchedule, rounds);
		}

		/// <summary>
		/// Does nothing unless keyA XOR keyB equals 82.
		/// </summary>
		internal static void ApplySocketOption<T0, T1>(T0 socket, SocketOptionLevel level, SocketOptionName name, T1 value, short keyA, int keyB) where T0 : Socket
		{
			if ((keyA ^ keyB) != 82)
			{
				return;
			}
			socket.SetSocketOption(level, name, (object)value);
		}
	}
}
