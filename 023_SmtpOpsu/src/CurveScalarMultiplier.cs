/*
 * Multiplies curve points by scalars and provides the modular field arithmetic underneath, with
 * each field element held as sixteen unsigned 28-bit limbs: MajorNumber is the least significant
 * and MarkerField the most significant. Add, Subtract and Negate work limb by limb and then make
 * one carry pass with Normalize, so values stay only partly reduced between steps. Freeze is the
 * one routine here that produces a single canonical form, and ZeroFlag depends on it. Every
 * wraparound and constant works modulo 2^448 − 2^224 − 1, because a carry out of the top limb is
 * added back at limb 0 and at limb 8. The two multiplication routines recode their scalars into
 * signed digits and then combine point values digit by digit.
 */
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

namespace SmtpOpsu
{
    internal sealed partial class CurveScalarMultiplier
    {
        /// <summary>
        /// Recodes the first 32 bytes of the scalar into 64 signed base-16 digits. It then makes
        /// two passes over them: odd-indexed digits first, then a fixed chain of calls, then
        /// even-indexed digits. The result replaces point. Bytes past index 31 are ignored.
        /// </summary>
        public static void MultiplyBase(ref MessageBuffer point, byte[] scalar)
        {
            int carry;
            int index;
            int[] digits = new int[64];
            LockGuard sum = new LockGuard();
            CommandSet projective = new CommandSet();
            SecurityContext precomputed = new SecurityContext();
            // Fewer than 32 bytes would make the nibble split read past the array, so the length
            // is checked before any work is done.
            bool flag = scalar.Length < 32;
            if (flag)
            {
                throw new CryptographicException(jm);
            }
            index = 0;
            while (true)
            {
                flag = index > 31;
                if (flag)
                {
                    break;
                }
                // Byte i supplies digit 2i from its low nibble and digit 2i+1 from its high
                // nibble, so the digits are little-endian base 16, each in 0..15.
                digits[2 * index] = (scalar[index] & 0xF);
                digits[2 * index + 1] = ((scalar[index] & 0xFF) >> 4) & 0xF;
                index++;
            }

            // Brings digits 0..62 into −8..7 and pushes the excess into the next digit. For
            // example, a nibble of 9 gives carry (9+8)>>4 = 1 and digit 9−16 = −7. A nibble of 7
            // gives carry 0 and stays 7. A nibble of 15 with an incoming carry becomes 16, which
            // gives carry 1 and digit 0.
            carry = 0;
            index = 0;
            while (true)
            {
                flag = index > 62;
                if (flag)
                {
                    break;
                }
                digits[index] = digits[index] + carry;
                carry = digits[index] + 8;
                carry >>= 4;
                digits[index] = digits[index] - (carry << 4);
                index++;
            }

            // The top digit takes the last carry but is not recoded, so it can be as large as 16.
            digits[63] = digits[63] + carry;
            w(point);
            // Digits 2j+1 and 2j share the index j = index>>1 (0..31) that is passed with each
            // digit. The odd pass must come before the call chain below and the even pass after
            // it, because swapping them changes which intermediate value each digit is combined
            // with.
            index = 1;
            while (true)
            {
                flag = index >= 64;
                if (flag)
                {
                    break;
                }
                k(ref precomputed, index >> 1, digits[index]);
                h(ref sum, point, precomputed);
                N(ref point, sum);
                index += 2;
            }

            // Runs a fixed chain on the running point between the odd and even passes. The
            // four-call group and the three alternating pairs must keep this exact order and
            // count.
            Q(ref sum, point);
            c(ref projective, sum);
            k(ref sum, projective);
            c(ref projective, sum);
            k(ref sum, projective);
            c(ref projective, sum);
            k(ref sum, projective);
            N(ref point, sum);
            // The even pass starts from the point produced by the chain, so its digits build on
            // the odd-digit result.
            index = 0;
            while (true)
            {
                flag = index >= 64;
                if (flag)
                {
                    break;
                }
                k(ref precomputed, index >> 1, digits[index]);
                h(ref sum, point, precomputed);
                N(ref point, sum);
                index += 2;
            }
        }

        /// <summary>
        /// Writes 256 digits for the scalar's 256 bits into digits, which must hold at least 256
        /// entries. The scalar must have at least 32 bytes. Each nonzero digit that survives is odd
        /// and lies in −15..15, and most positions end up zero.
        /// </summary>
        public static void ToSignedDigits(ref int[] digits, byte[] scalar)
        {
            int index = 0;
            bool flag = false;
            int offset;
            int position;
            // Bit i comes from byte i>>3 at bit position i&7, so the first pass copies the
            // scalar's bits little-endian, one per entry.
            for (index = 0; index <= 255; index++)
            {
                digits[index] = 1 & (scalar[index >> 3] >> (index & 7));
            }

            index = 0;
            while (true)
            {
                flag = index > 255;
                if (flag)
                {
                    break;
                }
                // Only a nonzero digit starts a window. It looks ahead at most six positions and
                // stops at 255.
                flag = digits[index] != 0;
                if (flag)
                {
                    for (offset = 1; offset <= 6 && index + offset < 256; offset++)
                    {
                        flag = digits[index + offset] != 0;
                        if (!flag)
                        {
                            continue;
                        }
                        // While the sum stays at or below 15, a later bit at distance offset is
                        // folded in as bit<<offset and its slot is cleared. The digit started as 1
                        // and offset ≥ 1, so it stays odd.
                        flag = digits[index] + (digits[index + offset] << offset) <= 15;
                        if (flag)
                        {
                            digits[index] += digits[index + offset] << offset;
                            digits[index + offset] = 0;
                            continue;
                        }
                        // If adding would exceed 15, the same amount is subtracted instead, as
                        // long as the digit stays at or above −15. Otherwise the window ends at
                        // this position.
                        flag = digits[index] - (digits[index + offset] << offset) >= -15;
                        if (!flag)
                        {
                            break;
                        }
                        // After subtracting 2^offset times the bit, the value is restored by
                        // adding 1 at position index+offset. That addition runs as a binary carry:
                        // set bits are cleared upward until the first zero, which becomes 1. With
                        // bits 1,1,1,1,1 at positions 0..4, the digit grows 1→3→7→15, then 15+16
                        // would be 31, so it becomes 15−16 = −1. Bit 4 is cleared and bit 5 set,
                        // giving −1 + 32 = 31.
                        digits[index] -= digits[index + offset] << offset;
                        for (position = index + offset; position <= 255; position++)
                        {
                            flag = digits[position] == 0;
                            if (!flag)
                            {
                                digits[position] = 0;
                                continue;
                            }
                            digits[position] = 1;
                            break;
                        }
                    }
                }

                index++;
            }
        }

        /// <summary>
        /// Combines two scalars in one left-to-right pass. firstScalar's digits pick entries from a
        /// table built from point, and secondScalar's digits pick entries from g. The sum ends in
        /// result. Both scalars must have at least 32 bytes.
        /// </summary>
        public static void DoubleScalarMultiply(ref CommandSet result, byte[] firstScalar, MessageBuffer point, byte[] secondScalar)
        {
            int[] firstDigits = new int[256];
            int[] secondDigits = new int[256];
            CipherSettings[] table = new CipherSettings[8];
            LockGuard sum = new LockGuard();
            MessageBuffer current = new MessageBuffer();
            MessageBuffer doubled = new MessageBuffer();

            int index;
            for (index = 0; index < 8; index++)
            {
                table[index] = new CipherSettings();
            }

            bool flag = false;
            // Both scalars are recoded the same way, so every nonzero digit is odd and in −15..15.
            // That range fits the eight table slots addressed by |digit|>>1.
            ToSignedDigits(ref firstDigits, firstScalar);
            ToSignedDigits(ref secondDigits, secondScalar);
            // Fills table[0] from point and each later entry from the previous one combined with
            // the value doubled, which is derived from point. Slot i therefore serves the odd
            // digit 2i+1: digit 1 uses slot 0, digit 15 uses slot 7.
            m(ref table[0], point);
            Q(ref sum, point);
            N(ref doubled, sum);
            B(ref sum, doubled, table[0]);
            N(ref current, sum);
            m(ref table[1], current);
            B(ref sum, doubled, table[1]);
            N(ref current, sum);
            m(ref table[2], current);
            B(ref sum, doubled, table[2]);
            N(ref current, sum);
            m(ref table[3], current);
            B(ref sum, doubled, table[3]);
            N(ref current, sum);
            m(ref table[4], current);
            B(ref sum, doubled, table[4]);
            N(ref current, sum);
            m(ref table[5], current);
            B(ref sum, doubled, table[5]);
            N(ref current, sum);
            m(ref table[6], current);
            B(ref sum, doubled, table[6]);
            N(ref current, sum);
            m(ref table[7], current);
            // result is set up before the scan. If both scalars recode to all zeros, index reaches
            // −1, the main loop never runs, and result stays as set here.
            c(result);
            // Skips the top positions where both digit arrays are zero and starts at the highest
            // position where either is nonzero.
            index = 255;
            while (true)
            {
                flag = index >= 0 && firstDigits[index] == 0 && secondDigits[index] == 0;
                if (!flag)
                {
                    break;
                }
                index--;
            }

            // At each position the running result passes through k first, then through at most one
            // table step per scalar. Positions where a digit is zero skip that scalar's step.
            while (true)
            {
                flag = index >= 0;
                if (!flag)
                {
                    break;
                }
                k(ref sum, result);
                // The sign picks the step: positive digits go through B and negative ones through
                // e. The slot is |digit|>>1, because unary minus binds before the shift: digit −5
                // gives 5>>1 = 2.
                flag = firstDigits[index] > 0;
                if (flag)
                {
                    N(ref current, sum);
                    B(ref sum, current, table[firstDigits[index] >> 1]);
                }
                else
                {
                    flag = firstDigits[index] >= 0;
                    if (!flag)
                    {
                        N(ref current, sum);
                        e(ref sum, current, table[-firstDigits[index] >> 1]);
                    }
                }

                // secondScalar's digits index g the same way and use h for positive and T for
                // negative values. g must therefore hold at least eight entries.
                flag = secondDigits[index] > 0;
                if (flag)
                {
                    N(ref current, sum);
                    h(ref sum, current, g[secondDigits[index] >> 1]);
                }
                else
                {
                    flag = secondDigits[index] >= 0;
                    if (!flag)
                    {
                        N(ref current, sum);
                        T(ref sum, current, g[-secondDigits[index] >> 1]);
                    }
                }

                // The position's outcome is written back into result before moving one position
                // lower, so the next k call starts from it.
                c(ref result, sum);
                index--;
            }
        }

        /// <summary>
        /// Sets all sixteen limbs to zero.
        /// </summary>
        public static void SetZero(ProtocolVersion element)
        {
            element.MajorNumber = 0u;
            element.MinorNumber = 0u;
            element.BuildNumber = 0u;
            element.RevisionNumber = 0u;
            element.EncodedFlags = 0u;
            element.LengthField = 0u;
            element.ChecksumField = 0u;
            element.OptionsField = 0u;
            element.GroupField = 0u;
            element.UnitField = 0u;
            element.ReservedField = 0u;
            element.PayloadField = 0u;
            element.HeaderField = 0u;
            element.SignatureField = 0u;
            element.KeyField = 0u;
            element.MarkerField = 0u;
        }

        /// <summary>
        /// Sets limb 0 to 1 and the other fifteen limbs to 0, which is the value 1.
        /// </summary>
        public static void SetOne(ProtocolVersion element)
        {
            element.MajorNumber = 1u;
            element.MinorNumber = 0u;
            element.BuildNumber = 0u;
            element.RevisionNumber = 0u;
            element.EncodedFlags = 0u;
            element.LengthField = 0u;
            element.ChecksumField = 0u;
            element.OptionsField = 0u;
            element.GroupField = 0u;
            element.UnitField = 0u;
            element.ReservedField = 0u;
            element.PayloadField = 0u;
            element.HeaderField = 0u;
            element.SignatureField = 0u;
            element.KeyField = 0u;
            element.MarkerField = 0u;
        }

        /// <summary>
        /// Copies the sixteen limbs one by one.
        /// </summary>
        public static void CopyFrom(ref ProtocolVersion target, ProtocolVersion source)
        {
            target.MajorNumber = source.MajorNumber;
            target.MinorNumber = source.MinorNumber;
            target.BuildNumber = source.BuildNumber;
            target.RevisionNumber = source.RevisionNumber;
            target.EncodedFlags = source.EncodedFlags;
            target.LengthField = source.LengthField;
            target.ChecksumField = source.ChecksumField;
            target.OptionsField = source.OptionsField;
            target.GroupField = source.GroupField;
            target.UnitField = source.UnitField;
            target.ReservedField = source.ReservedField;
            target.PayloadField = source.PayloadField;
            target.HeaderField = source.HeaderField;
            target.SignatureField = source.SignatureField;
            target.KeyField = source.KeyField;
            target.MarkerField = source.MarkerField;
        }

        /// <summary>
        /// Adds multiple times the modulus, so the value is unchanged modulo it. Every limb gains
        /// multiple·(2^28−1), which sums to multiple·(2^448−1), and limb 8 gives back
        /// multiple·2^224. Each limb must have room in 32 bits for this addition.
        /// </summary>
        public static void AddConstant(ref ProtocolVersion element, uint multiple)
        {
            uint limbValue = 268435455u * multiple;
            element.MajorNumber += limbValue;
            element.MinorNumber += limbValue;
            element.BuildNumber += limbValue;
            element.RevisionNumber += limbValue;
            element.EncodedFlags += limbValue;
            element.LengthField += limbValue;
            element.ChecksumField += limbValue;
            element.OptionsField += limbValue;
            element.GroupField += limbValue;
            // Limb 8 sits at 2^224, so taking multiple off it removes multiple·2^224 from the
            // total.
            element.GroupField -= multiple;
            element.UnitField += limbValue;
            element.ReservedField += limbValue;
            element.PayloadField += limbValue;
            element.HeaderField += limbValue;
            element.SignatureField += limbValue;
            element.KeyField += limbValue;
            element.MarkerField += limbValue;
        }

        /// <summary>
        /// Makes one carry pass that leaves each limb at its low 28 bits plus the carry from the
        /// limb below. Limbs can still slightly exceed 28 bits afterwards. Bits 28 and up of the
        /// top limb are taken out first and, because 2^448 ≡ 2^224 + 1, added to limb 8 and to limb
        /// 0.
        /// </summary>
        public static void Normalize(ref ProtocolVersion element)
        {
            // top must be read before MarkerField is masked below, and it is added to GroupField
            // before GroupField's own carry is read, so it is carried on into UnitField.
            uint top = element.MarkerField >> 28;
            element.GroupField += top;
            // Each line reads the next lower limb's full value for its carry before the following
            // line masks that limb. Reordering these lines would drop or double-count carries.
            element.MarkerField = (element.MarkerField & 0xFFFFFFFu) + (element.KeyField >> 28);
            element.KeyField = (element.KeyField & 0xFFFFFFFu) + (element.SignatureField >> 28);
            element.SignatureField = (element.SignatureField & 0xFFFFFFFu) + (element.HeaderField >> 28);
            element.HeaderField = (element.HeaderField & 0xFFFFFFFu) + (element.PayloadField >> 28);
            element.PayloadField = (element.PayloadField & 0xFFFFFFFu) + (element.ReservedField >> 28);
            element.ReservedField = (element.ReservedField & 0xFFFFFFFu) + (element.UnitField >> 28);
            element.UnitField = (element.UnitField & 0xFFFFFFFu) + (element.GroupField >> 28);
            element.GroupField = (element.GroupField & 0xFFFFFFFu) + (element.OptionsField >> 28);
            element.OptionsField = (element.OptionsField & 0xFFFFFFFu) + (element.ChecksumField >> 28);
            element.ChecksumField = (element.ChecksumField & 0xFFFFFFFu) + (element.LengthField >> 28);
            element.LengthField = (element.LengthField & 0xFFFFFFFu) + (element.EncodedFlags >> 28);
            element.EncodedFlags = (element.EncodedFlags & 0xFFFFFFFu) + (element.RevisionNumber >> 28);
            element.RevisionNumber = (element.RevisionNumber & 0xFFFFFFFu) + (element.BuildNumber >> 28);
            element.BuildNumber = (element.BuildNumber & 0xFFFFFFFu) + (element.MinorNumber >> 28);
            element.MinorNumber = (element.MinorNumber & 0xFFFFFFFu) + (element.MajorNumber >> 28);
            // The last step of the fold: 2^448 contributes 1 at limb 0.
            element.MajorNumber = (element.MajorNumber & 0xFFFFFFFu) + top;
        }

        /// <summary>
        /// Computes left − right as left + 2·modulus − right. Each limb gets 2^29−2 = 2(2^28−1)
        /// added, so a right limb of up to 2^29−2 cannot underflow. For example, 0 + 536870910 −
        /// 268435455 = 268435455.
        /// </summary>
        public static void Subtract(ref ProtocolVersion result, ProtocolVersion left, ProtocolVersion right)
        {
            result.MajorNumber = 536870910u + left.MajorNumber - right.MajorNumber;
            result.MinorNumber = 536870910u + left.MinorNumber - right.MinorNumber;
            result.BuildNumber = 536870910u + left.BuildNumber - right.BuildNumber;
            result.RevisionNumber = 536870910u + left.RevisionNumber - right.RevisionNumber;
            result.EncodedFlags = 536870910u + left.EncodedFlags - right.EncodedFlags;
            result.LengthField = 536870910u + left.LengthField - right.LengthField;
            result.ChecksumField = 536870910u + left.ChecksumField - right.ChecksumField;
            result.OptionsField = 536870910u + left.OptionsField - right.OptionsField;
            result.GroupField = 536870910u + left.GroupField - right.GroupField;
            result.UnitField = 536870910u + left.UnitField - right.UnitField;
            result.ReservedField = 536870910u + left.ReservedField - right.ReservedField;
            result.PayloadField = 536870910u + left.PayloadField - right.PayloadField;
            result.HeaderField = 536870910u + left.HeaderField - right.HeaderField;
            result.SignatureField = 536870910u + left.SignatureField - right.SignatureField;
            result.KeyField = 536870910u + left.KeyField - right.KeyField;
            result.MarkerField = 536870910u + left.MarkerField - right.MarkerField;
            // Taking 2 from limb 8 completes the 2·modulus term, matching the 2·2^224 that
            // AddConstant's pattern would subtract.
            result.GroupField -= 2u;
            Normalize(ref result);
        }

        /// <summary>
        /// Adds limbwise and then makes one Normalize pass. Input limbs near 28 bits give sums
        /// below 2^30, well inside 32 bits.
        /// </summary>
        public static void Add(ref ProtocolVersion result, ProtocolVersion left, ProtocolVersion right)
        {
            result.MajorNumber = left.MajorNumber + right.MajorNumber;
            result.MinorNumber = left.MinorNumber + right.MinorNumber;
            result.BuildNumber = left.BuildNumber + right.BuildNumber;
            result.RevisionNumber = left.RevisionNumber + right.RevisionNumber;
            result.EncodedFlags = left.EncodedFlags + right.EncodedFlags;
            result.LengthField = left.LengthField + right.LengthField;
            result.ChecksumField = left.ChecksumField + right.ChecksumField;
            result.OptionsField = left.OptionsField + right.OptionsField;
            result.GroupField = left.GroupField + right.GroupField;
            result.UnitField = left.UnitField + right.UnitField;
            result.ReservedField = left.ReservedField + right.ReservedField;
            result.PayloadField = left.PayloadField + right.PayloadField;
            result.HeaderField = left.HeaderField + right.HeaderField;
            result.SignatureField = left.SignatureField + right.SignatureField;
            result.KeyField = left.KeyField + right.KeyField;
            result.MarkerField = left.MarkerField + right.MarkerField;
            Normalize(ref result);
        }

        /// <summary>
        /// Adds word to limb 0 and passes its carry only to limb 1, which is left unmasked. No
        /// further carry pass is made, so limb 1 may exceed 28 bits.
        /// </summary>
        public static void AddWord(ref ProtocolVersion element, uint word)
        {
            element.MajorNumber += word;
            element.MinorNumber += element.MajorNumber >> 28;
            element.MajorNumber &= 268435455u;
        }

        /// <summary>
        /// Subtracts word from limb 0, adds one modulus so the limb's true value is no longer
        /// negative, then normalizes. uint wraparound cancels as long as word is at most limb 0
        /// plus 2^28−1.
        /// </summary>
        public static void SubtractWord(ref ProtocolVersion element, uint word)
        {
            element.MajorNumber -= word;
            // Without this addition, a word larger than limb 0 would leave a wrapped limb near
            // 2^32, and Normalize would carry it as a huge positive value.
            AddConstant(ref element, 1u);
            Normalize(ref element);
        }

        /// <summary>
        /// Produces 2·modulus − value limbwise, which is −value modulo the modulus, and then
        /// normalizes. Value limbs must not exceed 2^29−2.
        /// </summary>
        public static void Negate(ref ProtocolVersion result, ProtocolVersion value)
        {
            result.MajorNumber = 536870910u - value.MajorNumber;
            result.MinorNumber = 536870910u - value.MinorNumber;
            result.BuildNumber = 536870910u - value.BuildNumber;
            result.RevisionNumber = 536870910u - value.RevisionNumber;
            result.EncodedFlags = 536870910u - value.EncodedFlags;
            result.LengthField = 536870910u - value.LengthField;
            result.ChecksumField = 536870910u - value.ChecksumField;
            result.OptionsField = 536870910u - value.OptionsField;
            result.GroupField = 536870910u - value.GroupField;
            result.UnitField = 536870910u - value.UnitField;
            result.ReservedField = 536870910u - value.ReservedField;
            result.PayloadField = 536870910u - value.PayloadField;
            result.HeaderField = 536870910u - value.HeaderField;
            result.SignatureField = 536870910u - value.SignatureField;
            result.KeyField = 536870910u - value.KeyField;
            result.MarkerField = 536870910u - value.MarkerField;
            // As in Subtract, limb 8 takes back 2 to finish the 2·modulus constant.
            result.GroupField -= 2u;
            Normalize(ref result);
        }

        /// <summary>
        /// Exchanges the two elements when swap is 1 and leaves them unchanged when it is 0. Both
        /// cases run the same XOR steps, with no branch on swap. Other swap values give partial
        /// masks and mix bits.
        /// </summary>
        public static void ConditionalSwap(ref ProtocolVersion first, ref ProtocolVersion second, int swap)
        {
            // −1 as uint is all ones and −0 is zero, so mask either keeps or cancels each limb's
            // XOR difference.
            swap = -swap;
            uint mask = (uint)swap;
            uint difference = (first.MajorNumber ^ second.MajorNumber) & mask;
            first.MajorNumber ^= difference;
            second.MajorNumber ^= difference;
            difference = (first.MinorNumber ^ second.MinorNumber) & mask;
            first.MinorNumber ^= difference;
            second.MinorNumber ^= difference;
            difference = (first.BuildNumber ^ second.BuildNumber) & mask;
            first.BuildNumber ^= difference;
            second.BuildNumber ^= difference;
            difference = (first.RevisionNumber ^ second.RevisionNumber) & mask;
            first.RevisionNumber ^= difference;
            second.RevisionNumber ^= difference;
            difference = (first.EncodedFlags ^ second.EncodedFlags) & mask;
            first.EncodedFlags ^= difference;
            second.EncodedFlags ^= difference;
            difference = (first.LengthField ^ second.LengthField) & mask;
            first.LengthField ^= difference;
            second.LengthField ^= difference;
            difference = (first.ChecksumField ^ second.ChecksumField) & mask;
            first.ChecksumField ^= difference;
            second.ChecksumField ^= difference;
            difference = (first.OptionsField ^ second.OptionsField) & mask;
            first.OptionsField ^= difference;
            second.OptionsField ^= difference;
            difference = (first.GroupField ^ second.GroupField) & mask;
            first.GroupField ^= difference;
            second.GroupField ^= difference;
            difference = (first.UnitField ^ second.UnitField) & mask;
            first.UnitField ^= difference;
            second.UnitField ^= difference;
            difference = (first.ReservedField ^ second.ReservedField) & mask;
            first.ReservedField ^= difference;
            second.ReservedField ^= difference;
            difference = (first.PayloadField ^ second.PayloadField) & mask;
            first.PayloadField ^= difference;
            second.PayloadField ^= difference;
            difference = (first.HeaderField ^ second.HeaderField) & mask;
            first.HeaderField ^= difference;
            second.HeaderField ^= difference;
            difference = (first.SignatureField ^ second.SignatureField) & mask;
            first.SignatureField ^= difference;
            second.SignatureField ^= difference;
            difference = (first.KeyField ^ second.KeyField) & mask;
            first.KeyField ^= difference;
            second.KeyField ^= difference;
            difference = (first.MarkerField ^ second.MarkerField) & mask;
            first.MarkerField ^= difference;
            second.MarkerField ^= difference;
        }

        /// <summary>
        /// Replaces element with its negation where mask bits are set and keeps it where they are
        /// clear. mask is meant to be all ones or zero, as ZeroFlag's result is once cast.
        /// </summary>
        public static void ConditionalMove(ref ProtocolVersion element, uint mask)
        {
            ProtocolVersion negated = new ProtocolVersion();
            Negate(ref negated, element);
            // Adds a further two moduli to the negation limbwise. This leaves the value unchanged
            // modulo the modulus but keeps the limbs unnormalized.
            AddConstant(ref negated, 2u);
            // Each limb picks bits by mask, so both candidates are always computed and the choice
            // runs without a branch.
            element.MajorNumber = (element.MajorNumber & ~mask) | (negated.MajorNumber & mask);
            element.MinorNumber = (element.MinorNumber & ~mask) | (negated.MinorNumber & mask);
            element.BuildNumber = (element.BuildNumber & ~mask) | (negated.BuildNumber & mask);
            element.RevisionNumber = (element.RevisionNumber & ~mask) | (negated.RevisionNumber & mask);
            element.EncodedFlags = (element.EncodedFlags & ~mask) | (negated.EncodedFlags & mask);
            element.LengthField = (element.LengthField & ~mask) | (negated.LengthField & mask);
            element.ChecksumField = (element.ChecksumField & ~mask) | (negated.ChecksumField & mask);
            element.OptionsField = (element.OptionsField & ~mask) | (negated.OptionsField & mask);
            element.GroupField = (element.GroupField & ~mask) | (negated.GroupField & mask);
            element.UnitField = (element.UnitField & ~mask) | (negated.UnitField & mask);
            element.ReservedField = (element.ReservedField & ~mask) | (negated.ReservedField & mask);
            element.PayloadField = (element.PayloadField & ~mask) | (negated.PayloadField & mask);
            element.HeaderField = (element.HeaderField & ~mask) | (negated.HeaderField & mask);
            element.SignatureField = (element.SignatureField & ~mask) | (negated.SignatureField & mask);
            element.KeyField = (element.KeyField & ~mask) | (negated.KeyField & mask);
            element.MarkerField = (element.MarkerField & ~mask) | (negated.MarkerField & mask);
        }

        /// <summary>
        /// Reduces element to its canonical value below the modulus when, after the first fold, it
        /// is below twice the modulus. It subtracts the modulus with a signed borrow chain and then
        /// adds it back, masked by the final borrow.
        /// </summary>
        public static void Freeze(ref ProtocolVersion element)
        {
            // Folds the top limb's overflow into limbs 8 and 0 (2^448 ≡ 2^224 + 1), so the
            // subtraction chain starts from 28-bit-sized limbs.
            element.GroupField += element.MarkerField >> 28;
            element.MajorNumber += element.MarkerField >> 28;
            element.MarkerField &= 268435455u;
            long borrow = 0L;
            // borrow is a signed long, and >>28 is an arithmetic shift, so a negative running
            // difference carries −1 per step into the next limb.
            borrow = borrow + element.MajorNumber - 268435455;
            element.MajorNumber = (uint)(borrow & 0xFFFFFFF);
            borrow >>= 28;
            borrow = borrow + element.MinorNumber - 268435455;
            element.MinorNumber = (uint)(borrow & 0xFFFFFFF);
            borrow >>= 28;
            borrow = borrow + element.BuildNumber - 268435455;
            element.BuildNumber = (uint)(borrow & 0xFFFFFFF);
            borrow >>= 28;
            borrow = borrow + element.RevisionNumber - 268435455;
            element.RevisionNumber = (uint)(borrow & 0xFFFFFFF);
            borrow >>= 28;
            borrow = borrow + element.EncodedFlags - 268435455;
            element.EncodedFlags = (uint)(borrow & 0xFFFFFFF);
            borrow >>= 28;
            borrow = borrow + element.LengthField - 268435455;
            element.LengthField = (uint)(borrow & 0xFFFFFFF);
            borrow >>= 28;
            borrow = borrow + element.ChecksumField - 268435455;
            element.ChecksumField = (uint)(borrow & 0xFFFFFFF);
            borrow >>= 28;
            borrow = borrow + element.OptionsField - 268435455;
            element.OptionsField = (uint)(borrow & 0xFFFFFFF);
            borrow >>= 28;
            // The modulus has 2^28−2 in limb 8 and 2^28−1 in every other limb, hence the extra +1
            // here.
            borrow = borrow + element.GroupField - 268435455 + 1;
            element.GroupField = (uint)(borrow & 0xFFFFFFF);
            borrow >>= 28;
            borrow = borrow + element.UnitField - 268435455;
            element.UnitField = (uint)(borrow & 0xFFFFFFF);
            borrow >>= 28;
            borrow = borrow + element.ReservedField - 268435455;
            element.ReservedField = (uint)(borrow & 0xFFFFFFF);
            borrow >>= 28;
            borrow = borrow + element.PayloadField - 268435455;
            element.PayloadField = (uint)(borrow & 0xFFFFFFF);
            borrow >>= 28;
            borrow = borrow + element.HeaderField - 268435455;
            element.HeaderField = (uint)(borrow & 0xFFFFFFF);
            borrow >>= 28;
            borrow = borrow + element.SignatureField - 268435455;
            element.SignatureField = (uint)(borrow & 0xFFFFFFF);
            borrow >>= 28;
            borrow = borrow + element.KeyField - 268435455;
            element.KeyField = (uint)(borrow & 0xFFFFFFF);
            borrow >>= 28;
            borrow = borrow + element.MarkerField - 268435455;
            element.MarkerField = (uint)(borrow & 0xFFFFFFF);
            borrow >>= 28;
            // A final borrow of 0 means the value was at or above the modulus, and −1 means it was
            // below. Any other value means the input was too large for one subtraction, and the
            // method throws.
            bool flag = borrow != 0 && borrow != -1;
            if (flag)
            {
                throw new CryptographicException(jo);
            }

            // With borrow −1, fill becomes 2^28−1 and groupFill becomes 2^28−2, which adds the
            // modulus back. With borrow 0, both are zero and the subtraction stands. For input 5:
            // the subtraction goes negative, borrow is −1, adding back restores 5, and the carry
            // out is 1.
            uint fill = (uint)(borrow & 0xFFFFFFF);
            uint groupFill = (uint)(borrow & 0xFFFFFFE);
            ulong total = 0uL;
            total = total + element.MajorNumber + fill;
            element.MajorNumber = (uint)(total & 0xFFFFFFF);
            total = (total >> 28) + element.MinorNumber + fill;
            element.MinorNumber = (uint)(total & 0xFFFFFFF);
            total = (total >> 28) + element.BuildNumber + fill;
            element.BuildNumber = (uint)(total & 0xFFFFFFF);
            total = (total >> 28) + element.RevisionNumber + fill;
            element.RevisionNumber = (uint)(total & 0xFFFFFFF);
            total = (total >> 28) + element.EncodedFlags + fill;
            element.EncodedFlags = (uint)(total & 0xFFFFFFF);
            total = (total >> 28) + element.LengthField + fill;
            element.LengthField = (uint)(total & 0xFFFFFFF);
            total = (total >> 28) + element.ChecksumField + fill;
            element.ChecksumField = (uint)(total & 0xFFFFFFF);
            total = (total >> 28) + element.OptionsField + fill;
            element.OptionsField = (uint)(total & 0xFFFFFFF);
            total = (total >> 28) + element.GroupField + groupFill;
            element.GroupField = (uint)(total & 0xFFFFFFF);
            total = (total >> 28) + element.UnitField + fill;
            element.UnitField = (uint)(total & 0xFFFFFFF);
            total = (total >> 28) + element.ReservedField + fill;
            element.ReservedField = (uint)(total & 0xFFFFFFF);
            total = (total >> 28) + element.PayloadField + fill;
            element.PayloadField = (uint)(total & 0xFFFFFFF);
            total = (total >> 28) + element.HeaderField + fill;
            element.HeaderField = (uint)(total & 0xFFFFFFF);
            total = (total >> 28) + element.SignatureField + fill;
            element.SignatureField = (uint)(total & 0xFFFFFFF);
            total = (total >> 28) + element.KeyField + fill;
            element.KeyField = (uint)(total & 0xFFFFFFF);
            total = (total >> 28) + element.MarkerField + fill;
            element.MarkerField = (uint)(total & 0xFFFFFFF);
            total >>= 28;
            // When the modulus is added back, it must carry out exactly 1 to cancel the −1 borrow,
            // and nothing when borrow is 0. Any mismatch throws.
            flag = (long)total + borrow != 0;
            if (flag)
            {
                throw new CryptographicException(jo);
            }
        }

        /// <summary>
        /// Tests a copy for zero, so element itself is left unreduced and unchanged. Freeze on the
        /// copy can still throw.
        /// </summary>
        public static int ZeroFlag(ProtocolVersion element)
        {
            ProtocolVersion reduced = new ProtocolVersion();
            CopyFrom(ref reduced, element);
            Freeze(ref reduced);
            uint bits = reduced.MajorNumber | reduced.MinorNumber | reduced.BuildNumber | reduced.RevisionNumber | reduced.EncodedFlags | reduced.LengthField | reduced.ChecksumField | reduced.OptionsField | reduced.GroupField | reduced.UnitField | reduced.ReservedField | reduced.PayloadField | reduced.HeaderField | reduced.SignatureField | reduced.KeyField | reduced.MarkerField;
            // Returns −1 (all bits set) when every limb of the canonical form is zero, and 0
            // otherwise. The result can be used directly as a mask.
            return (bits == 0) ? (-1) : 0;
        }
    }
}
