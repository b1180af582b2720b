/*
 * Encrypting transform over 8-byte blocks with the same three-table setup as FeedbackKeyTransform.
 * C, X and m are loaded from key offsets 0, 8 and 16, and m shares C's array when the key is not
 * 24 bytes. EncryptKeyBlock calls FeedbackModeOps.v without looking at the mode. Two static
 * helpers forward to a pointer comparison and SSLSockFilter.SaveExtra.
 */
namespace shared30v
{
	internal sealed partial class TripleKeyTransform : EncryptorBase
	{
		internal TripleKeyTransform(byte[] key, byte[] iv, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding) : base(iv, 8, 8, mode, padding)
		{
			this.C = new uint[32];
			this.X = new uint[32];
			this.m = new uint[32];
			KeyScheduleLoader.B(key, 0, this.C);
			KeyScheduleLoader.B(key, 8, this.X);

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

		static TripleKeyTransform()
		{
			RuntimeInitializer.O();
		}

		protected override void EncryptKeyBlock()
		{
			FeedbackModeOps.v(this.al, this.C, this.X, this.m);
		}

		internal static bool PointersEqual(System.IntPtr pointer, nint other, int check, int mask)
		{
			return pointer == other;
		}

		internal static void SaveExtraData(byte[] data, nsoftware.Sys.Internal.Public.SecBuffer[] buffers, ref int extra, int check, int mask)
		{
			nsoftware.Sys.Internal.Public.SSLSockFilter.SaveExtra(data, buffers, ref extra);
		}
	}
}
