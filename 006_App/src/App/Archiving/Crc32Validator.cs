/*
 * Compares an entry's CRC-32 with crcCalculator's value, from the trailer bytes or on Finish, and
 * throws ProviderException 127 on a mismatch.
 */
namespace App.Archiving
{
    internal sealed partial class Crc32Validator : ChecksumEntryBase
    {
        static Crc32Validator()
        {
            // The trailer holds 4 CRC bytes followed by 4 size bytes.
            TrailerSize = 8;
        }

        protected internal override void VerifyCrc32()
        {
            byte[] crc32 = this.ReadTrailer(TrailerSize);
            // The mask reads the value as unsigned, so -1 becomes 4294967295 before the
            // comparison.
            long crc = this.ReadInt32(crc32, 0, 4) & 4294967295L;
            int size = this.ReadInt32(crc32, 4, 4);
            bool matches = crc == crcCalculator.GetCrc32();
            if (!matches)
            {
                throw new ProviderException(127, "The CRC-32 checksum is incorrect.");
            }
        }

        public override void Finish()
        {
            if (base.IsDisposed)
            {
                return;
            }

            // An expectedCrc of 0 skips the check.
            if (expectedCrc != 0 && crcCalculator != null)
            {
                if ((uint)expectedCrc != crcCalculator.GetCrc32())
                {
                    throw new ProviderException(127, "The CRC checksum is incorrect.");
                }
            }

            if (finishInner)
            {
                innerEntry.Finish();
            }

            // Set only after the checks pass, so a failed check leaves Finish callable again.
            base.IsDisposed = true;
        }
    }
}
