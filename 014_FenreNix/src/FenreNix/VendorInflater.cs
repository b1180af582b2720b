using System.IO;
using SharpCompress.Compressors.PPMd;

namespace FenreNix
{
	/// <summary>
	/// Decodes a ZIP entry of method 98, PPMd variant I: the input is taken as it comes; once the
	/// entry's compressed bytes are all in, their two-byte header (order - 1 in bits 0-3, memory in MB - 1 in bits 4-11) gives the
	/// model, SharpCompress's PPMd coder decodes the rest, and the result is handed out through the
	/// window as the other inflaters do.
	/// </summary>
	internal sealed class VendorInflater : Inflater
	{
		private long compressedSize;
		private MemoryStream collected = new MemoryStream();
		private byte[] decoded;
		private int decodedIndex;

		public VendorInflater(long compressedSize) {
			this.compressedSize = compressedSize;
		}

		protected internal override bool DecodeBlock() {
			if (State == 7) {
				return false;
			}
			if (decoded == null) {
				byte[] input = GetRemainingBytes();
				collected.Write(input, 0, input.Length);
				if (collected.Length < compressedSize) {
					return false;
				}
				input = collected.ToArray();
				int parameter = input[0] | (input[1] << 8);
				PpmdProperties properties = new PpmdProperties(((parameter >> 4 & 255) + 1) << 20, (parameter & 15) + 1);
				MemoryStream result = new MemoryStream();
				using (PpmdStream coder = new PpmdStream(properties, new MemoryStream(input, 2, input.Length - 2), false)) {
					coder.CopyTo(result);
				}
				decoded = result.ToArray();
			}
			int free = Window.FreeSpace();
			while (free-- > 0 && decodedIndex < decoded.Length) {
				Window.WriteLiteral(decoded[decodedIndex++]);
			}
			if (decodedIndex == decoded.Length) {
				State = 7;
			}
			return true;
		}
	}
}
