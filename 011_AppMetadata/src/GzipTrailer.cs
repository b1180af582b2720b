/*
 * Checks a stream's trailing checksum against a running value and completes the stream at most
 * once, raising error 127 on a mismatch.
 */
namespace App.Metadata
{
	internal sealed class GzipTrailer : StreamFooterBase
	{
		private static readonly int TrailerSize = 8;

		protected internal override void VerifyTrailer()
		{
			byte[] trailer = this.cu(TrailerSize);
			// Masking with 4294967295 keeps only the low 32 bits, so a sign-extended result such
			// as -1 compares as 4294967295.
			long crc = this.I(trailer, 0, 4) & 4294967295L;
			if (crc != duo.GetChecksum())
			{
				throw new ArchiveException(127, "The CRC-32 checksum is incorrect.");
			}
		}

		public override void Complete()
		{
			if (base.q)
			{
				return;
			}

			// A zero u skips this check; otherwise u is read as unsigned, so u = -1 must match a
			// checksum of 4294967295.
			if (this.u != 0 && duo != null && (long)(uint)this.u != duo.GetChecksum())
			{
				throw new ArchiveException(127, "The CRC checksum is incorrect.");
			}

			if (duq)
			{
				dur.Complete();
			}

			// Setting the flag last means a throw above leaves it unset and a later call checks
			// again.
			base.q = true;
		}
	}
}
