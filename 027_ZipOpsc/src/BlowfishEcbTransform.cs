using System.IO;
using System.Security.Cryptography;

namespace ZipOpsc
{
	/// <summary>
	/// Blowfish transform whose block step always runs the same table routine, whatever the mode,
	/// as the plain encrypting direction.
	/// </summary>
	internal sealed class BlowfishEcbTransform : BlockCipherEncryptorBase
	{
		private ZipEntryData.aw boxes;

		internal BlowfishEcbTransform(byte[] key, byte[] garble, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding) : base(garble, 8, 8, mode, padding)
		{
			// Blowfish needs 18 subkeys and four 256-entry tables; all five must exist before bO.x
			// fills them from the key.
			this.U = new uint[18UL];
			uint[] array = new uint[256UL];
			this.boxes.h = array;
			this.E = new uint[256UL];
			this.n = new uint[256UL];
			this.q = new uint[256UL];
			bO.x(key, this.U, this.boxes.h, this.E, this.n, this.q);
			this.N = true;
			this.ca = true;
		}

		protected override void ProcessBlock()
		{
			bO.F(this.cd, this.U, this.boxes.h, this.E, this.n, this.q);
		}

		/// <summary>
		/// Selector and check are not read; only the stream's CanSeek decides the result.
		/// </summary>
		internal static bool IsStreamSeekable<T0>(T0 stream, short selector, short check) where T0 : Stream
		{
			return stream.CanSeek;
		}
	}
}
