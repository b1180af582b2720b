/*
 * Decrypting transform over 8-byte blocks that keeps three 32-entry uint tables, C, X and m,
 * filled by KeyScheduleLoader.B from the key at offsets 0, 8 and 16. TransformKeyBlocks passes the
 * base's al buffer and all three tables to FeedbackModeOps.d for CFB and OFB, and to
 * FeedbackModeOps.v for any other mode.
 */
namespace shared30v
{
	internal sealed partial class FeedbackKeyTransform : DecryptorBase
	{
		internal FeedbackKeyTransform(byte[] key, byte[] iv, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding) : base(iv, 8, 8, mode, padding)
		{
			this.C = new uint[32];
			this.X = new uint[32];
			this.m = new uint[32];
			KeyScheduleLoader.B(key, 0, this.C);
			KeyScheduleLoader.B(key, 8, this.X);

			// A 24-byte key gives m its own table, loaded from offset 16. Any other length makes m
			// the same array as C, so FeedbackModeOps receives C twice.
			if (key.Length == 24)
			{
				this.m = new uint[32];
				KeyScheduleLoader.B(key, 16, this.m);
			}
			else
			{
				this.m = this.C;
			}

			this.ah = true;
			this.ai = true;
		}

		static FeedbackKeyTransform()
		{
			RuntimeInitializer.O();
		}

		protected override void TransformKeyBlocks()
		{
			if (this.an != System.Security.Cryptography.CipherMode.CFB && this.an != System.Security.Cryptography.CipherMode.OFB)
			{
				FeedbackModeOps.v(this.al, this.C, this.X, this.m);
			}
			else
			{
				FeedbackModeOps.d(this.al, this.C, this.X, this.m);
			}
		}

		internal static System.Text.Encoding GetDefaultEncoding(int check, int mask)
		{
			return System.Text.Encoding.Default;
		}

		internal static object GetSocketOptionValue(System.Net.Sockets.Socket socket, System.Net.Sockets.SocketOptionLevel level, System.Net.Sockets.SocketOptionName name, int check, int mask)
		{
			return socket.GetSocketOption(level, name);
		}
	}
}
