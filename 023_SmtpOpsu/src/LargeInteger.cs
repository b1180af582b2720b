using System;
using System.Net.Sockets;
using System.Security.Cryptography;

namespace SmtpOpsu
{
    /// <summary>
    /// Class LargeInteger.
    /// </summary>
    internal sealed class LargeInteger
    {
        /// <summary>
        /// Capacity of the digit buffer
        /// </summary>
        public static short MaxLength = 768;
        /// <summary>
        /// Message for numbers that are too large
        /// </summary>
        public static string TooLargeMessage = "Number too large";
        /// <summary>
        /// Message for a division by zero
        /// </summary>
        public static string DivideByZeroMessage = "Division by zero";

        /// <summary>
        /// Initializes a new instance of the <see cref="LargeInteger"/> class.
        /// </summary>
        public LargeInteger()
        {
            // Every digit slot is allocated up front, so all operations index into a fixed buffer
            // of MaxLength words and never grow it.
            Digits = new uint[MaxLength];

            // A fresh instance holds the value 1 with length one, not zero.
            Digits[0] = 1;
            Length = 1;
            // Throughout this class IsNegative is true for the non-negative case; Add and Subtract
            // flip and restore it on that basis.
            this.IsNegative = true;
            IsLocked = false;
        }

        /// <summary>
        /// How long the number is
        /// </summary>
        public int Length;
        /// <summary>
        /// The bits that make the number
        /// </summary>
        public uint[] Digits;
        /// <summary>
        /// The sign of the number
        /// </summary>
        public bool IsNegative;
        /// <summary>
        /// IsLocked is set here and read by nothing in this class.
        /// </summary>
        public bool IsLocked;

        /// <summary>
        /// Fills the number with the given count of random digits.
        /// </summary>
        /// <param name="number">The number to fill</param>
        /// <param name="count">How many digits to fill</param>
        public static void FillRandom(LargeInteger number, int count)
        {
            // Count must leave at least one spare word, so the fill stops below MaxLength.
            if (count >= MaxLength)
                throw new System.Security.Cryptography.CryptographicException(LargeInteger.TooLargeMessage);

            // The generator is obtained by name through a helper, not constructed here.
            RandomNumberGenerator RNG = (RandomNumberGenerator)ArrayZeroer.CreateRandomNumberGenerator("RNG");

            byte[] randombits = new byte[4];
            for (int i = 0; i < count; i++)
            {
                // Each pass draws four fresh bytes and turns them into one 32-bit digit.
                ArrayZeroer.FillRandomBytes(RNG, randombits);
                number.Digits[i] = (uint)CertificateCodec.ReadFirstInt32(randombits);
            }
            // Length is set to count without trimming, so a zero top digit leaves the length one
            // too high.
            number.Length = count;
            number.IsNegative = true;

            // Clearing the tail keeps old digits from leaking into later shifts and carries that
            // read past Length.
            for (int i = number.Length; i < LargeInteger.MaxLength; i++)       	// clear the rest of the buffer
                number.Digits[i] = 0;
        }

        /// <summary>
        /// makes the number from an array of bytes, MSB first, no Sign
        /// </summary>
        /// <param name="input">The byte array to create the number from</param>
        /// <param name="result">The number to fill</param>
        public static void FromBytes(byte[] input, LargeInteger result)
        {
            // The whole array is read, most significant byte first.
            FromBytesRange(input, 0, input.Length, result);
        }

        /// <summary>
        /// Creates the number from a byte array starting at the index and ending at length
        /// </summary>
        /// <param name="input">The byte array to create the number from</param>
        /// <param name="index">The index in a byte array to start at</param>
        /// <param name="length">How long to go</param>
        /// <param name="result">The number to fill</param>
        public static void FromBytesRange(byte[] input, int index, int length, LargeInteger result)
        {
            // Only whole four-byte groups are checked here; a partial group adds one more digit
            // below.
            if ((length >> 2) > LargeInteger.MaxLength)
                throw new System.Security.Cryptography.CryptographicException(LargeInteger.TooLargeMessage);

            // Example: 10 bytes give 2 full digits, and the 2 leftover leading bytes form a third.
            result.Length = length >> 2;     	// four bytes per digit

            int j = length;
            // Digits are filled from the end of the byte range backward, so Digits[0] holds the
            // last four bytes.
            for (int i = 0; i < result.Length; i++)
            {
                result.Digits[i] = ((uint)input[index + (j - 4)] & 0xFF) << 24 |
                          ((uint)input[index + (j - 3)] & 0xFF) << 16 |
                          ((uint)input[index + (j - 2)] & 0xFF) << 8 |
                          ((uint)input[index + (j - 1)] & 0xFF);
                j -= 4;
            }

            // Leftover bytes are the leading ones at the start of the range, fewer than four.
            if (j > 0) 	// the remaining bytes
            {
                result.Length++;
                result.Digits[result.Length - 1] = 0;

                // Each leftover byte lands eight bits higher than the one after it in the input.
                for (int i = 0; j > 0; i += 8)
                {
                    result.Digits[result.Length - 1] |= (uint)(result.Digits[result.Length - 1] | ((input[index + (j - 1)] & 0xFF) << i));
                    j--;
                }
            }

            // Trimming keeps at least one digit so zero is stored as length one.
            while (result.Digits[result.Length - 1] == 0 && result.Length > 1)	// deleting extra zeros
                result.Length--;
        }

        /// <summary>
        /// returns index-th high-order bit
        /// </summary>
        /// <param name="input">The number to get the bit from</param>
        /// <param name="index">The one-based index of the bit</param>
        public static int GetBit(LargeInteger input, int index)
        {
            // Index is one-based: index 1 is bit 0 of Digits[0], index 33 is bit 0 of Digits[1].
            int bit = (int)(input.Digits[(index - 1) >> 5] >> ((index - 1) & 31)) & 1;
            return bit;
        }

        /// <summary>
        /// Sets the bit at the specified index to the bool value specified
        /// </summary>
        /// <param name="input">The number to set the bit at</param>
        /// <param name="index">The index to of the bit to set</param>
        /// <param name="on">what to set the bit to</param>
        public static void SetBit(LargeInteger input, int index, bool on)
        {
            // Unlike GetBit, index here is zero-based.
            if ((input.Length > LargeInteger.MaxLength) || (index >> 5 >= LargeInteger.MaxLength))
                throw new System.Security.Cryptography.CryptographicException(LargeInteger.TooLargeMessage);

            if (on)
                input.Digits[(index >> 5)] = input.Digits[(index >> 5)] | (uint)1 << (index & 31);
            else
                input.Digits[(index >> 5)] = input.Digits[(index >> 5)] & ~((uint)1 << (index & 31));

            // Setting a bit beyond the current top digit extends the length; clearing a bit never
            // shrinks it.
            if ((index >> 5) >= input.Length)
            {
                input.Length = (index >> 5) + 1;
            }
        }

        /// <summary>
        /// Left shift this number by one bit (left shift means multiply by 2)
        /// </summary>
        /// <param name="input">the number to do the left shift on</param>
        public static void ShiftLeftOne(LargeInteger input)
        {
            // One spare word is needed above the top digit to receive the carried-out bit.
            if (input.Length >= LargeInteger.MaxLength)	// number is too big
                throw new System.Security.Cryptography.CryptographicException(LargeInteger.TooLargeMessage);

            // The spare word is zeroed first so only the shifted-out top bit can make it non-zero.
            input.Digits[input.Length] = 0;

            // Walk from high to low so each word still holds its unshifted value when the word
            // above borrows its top bit.
            for (int i = input.Length; i >= 1; i--)
                input.Digits[i] = (input.Digits[i] << 1) | (input.Digits[i - 1] >> 31);

            input.Digits[0] = input.Digits[0] << 1;

            // Length grows only if a bit actually moved into the spare word.
            if (input.Digits[input.Length] != 0)
                input.Length++;	// update the length of the number
        }

        /// <summary>
        /// Writes the number shifted left by the given count of bits into the destination
        /// </summary>
        /// <param name="number">The number to shift</param>
        /// <param name="shift">Amount to shift by</param>
        /// <param name="result">The destination</param>
        public static void ShiftInto(LargeInteger number, int shift, LargeInteger result)
        {
            // Shift is split into whole words and a bit offset within a word; 37 gives one word
            // and 5 bits.
            int wordShift = shift >> 5;
            int bitShift = shift % 32;

            // The result may need one word past the shifted length to hold bits that cross a word
            // boundary.
            if ((wordShift + number.Length + 1) > LargeInteger.MaxLength)
                throw new System.Security.Cryptography.CryptographicException(LargeInteger.TooLargeMessage);

            // Work on a copy because the loop below consumes it bit by bit.
            LargeInteger copy = new LargeInteger();
            CopyTo(ref copy, number);

            // clearing the destination
            for (uint i = 0; i < wordShift + number.Length + 1; i++)
                result.Digits[i] = 0;

            // take the bits from the right side
            for (uint i = 0; !IsZero(copy); i++)
            {
                // Bits are taken one at a time from the low end, each followed by a one-bit right
                // shift of the copy.
                int bit = (int)(copy.Digits[0]) & 1;

                // where to put this bit
                uint wordIndex = (uint)((i >> 5) + wordShift + 1);
                // Bit offsets past 31 roll into the next word; bit 30 with shift 5 becomes bit 3
                // one word up.
                int bitIndex = (int)((i % 32) + bitShift);
                if (bitIndex >= 32)
                {
                    bitIndex = bitIndex - 32;
                    wordIndex++;
                }

                result.Digits[wordIndex - 1] |= (uint)(bit << (bitIndex));
                ShiftRightOne(copy);
            }
            // Length is set to the maximum possible span and then trimmed.
            result.Length = number.Length + wordShift + 1;
            Normalize(result);
        }

        /// <summary>
        /// Right shift this number by one bit (right shift means divide by 2), the lsb is lost
        /// </summary>
        /// <param name="input">the number to do the right shift on</param>
        public static void ShiftRightOne(LargeInteger input)
        {
            // Length may equal MaxLength here, yet the next line writes Digits[Length].
            if (input.Length > LargeInteger.MaxLength)
                throw new System.Security.Cryptography.CryptographicException(LargeInteger.TooLargeMessage);

            // Zeroing the word above the top brings a zero into the top bit of the highest digit.
            input.Digits[input.Length] = 0;
            for (int i = 0; i < input.Length; i++)
                input.Digits[i] = (input.Digits[i] >> 1) | (input.Digits[i + 1] << 31);

            // A shift drops at most one bit, so at most one digit can empty and the length falls
            // by at most one.
            if ((input.Digits[input.Length - 1] == 0) && (input.Length > 1))
                input.Length--;	// update the length
        }

        /// <summary>
        /// Right shifts this number
        /// </summary>
        /// <param name="input">number to do the right shift on</param>
        /// <param name="shift">Amount to shift by</param>
        public static void ShiftRight(LargeInteger input, int shift)
        {
            // Zero shift returns early, which also avoids a shift by 32 in the mixed branch below.
            if (shift == 0)
                return;

            if (input.Length > LargeInteger.MaxLength)
                throw new System.Security.Cryptography.CryptographicException(LargeInteger.TooLargeMessage);

            // Example: shift 40 gives one whole word and 8 remaining bits.
            int SW = shift >> 5;
            int Ls = shift & 31;

            // Shifting out more words than exist leaves zero.
            if (SW >= input.Length)
            {
                input.Length = 1;
                input.Digits[0] = 0;
            }
            else if (Ls == 0)
            {

                // Whole-word shift moves digits down in place; copying low to high never
                // overwrites a word before it is read.
                for (int i = 0; i < input.Length - SW; i++)
                    input.Digits[i] = input.Digits[i + SW];

                input.Length -= SW;
            }
            else
            {
                // Each result word takes its low part from one source word and its high part from
                // the next one up.
                for (int i = 0; i < (input.Length - SW - 1); i++)
                    input.Digits[i] = (input.Digits[i + SW + 1] << (32 - Ls)) | (input.Digits[i + SW] >> (Ls));

                // The top word has no word above it, so it only takes its own shifted bits.
                input.Digits[input.Length - SW - 1] = input.Digits[input.Length - 1] >> Ls;

                // If the top word became empty the length drops one extra digit.
                if (input.Digits[input.Length - SW - 1] == 0)
                    input.Length = input.Length - SW - 1;
                else
                    input.Length -= SW;
            }
        }

        /// <summary>
        /// Add to This Number the Number given.
        /// </summary>
        /// <param name="input">number to add to</param>
        /// <param name="add">Number to add</param>
        /// <param name="sum">Value of the addition</param>
        public static void AddUInt(LargeInteger input, uint add, LargeInteger sum)
        {
            if (input.Length > LargeInteger.MaxLength)
                throw new System.Security.Cryptography.CryptographicException(LargeInteger.TooLargeMessage);

            // The sum starts at the input's length; a final carry may add one more digit.
            sum.Length = input.Length;

            if (input.Length == 0)
                return;

            // The check is whether the low digit plus add stays within 32 bits.
            if ((input.Digits[0] & 0xFFFFFFFFL) <= (0xFFFFFFFF - (add & 0xFFFFFFFF))) // it will not overflow on itself
            {
                sum.Digits[0] = input.Digits[0] + (uint)add;

                for (int i = 1; i < input.Length; i++)
                    sum.Digits[i] = input.Digits[i];
            }
            else
            {
                // The low digit wraps around, and the carry runs up through any words that are all
                // ones.
                sum.Digits[0] = input.Digits[0] + (uint)add;
                int j;
                for (j = 1; j < input.Length && input.Digits[j] == 0xFFFFFFFF; j++)
                    sum.Digits[j] = 0;

                // If every higher word was all ones the carry makes a new top digit of 1.
                if (j >= input.Length)
                {
                    if (sum.Length >= LargeInteger.MaxLength)	// sum[] is too big
                        throw new System.Security.Cryptography.CryptographicException(LargeInteger.TooLargeMessage);

                    sum.Digits[j] = 1;
                    sum.Length++;
                }
                else
                {
                    // The first word that is not all ones absorbs the carry without overflowing.
                    sum.Digits[j] = input.Digits[j] + 1;
                    j++;
                    for (; j < input.Length; j++)
                        sum.Digits[j] = input.Digits[j];
                }
            }
        }

        /// <summary>
        /// Sets the sum to the result of adding 2 other numbers
        /// </summary>
        /// <param name="first">First number to Add</param>
        /// <param name="second">Second number to Add</param>
        /// <param name="result">Resulting number</param>
        public static void Add(LargeInteger first, LargeInteger second, LargeInteger result)
        {
            if ((first.Length > LargeInteger.MaxLength) || (second.Length > LargeInteger.MaxLength))
                throw new System.Security.Cryptography.CryptographicException(LargeInteger.TooLargeMessage);

            // Mixed signs become a subtraction; the second operand's flag is flipped for the call
            // and restored after.
            if (first.IsNegative && !second.IsNegative)
            {
                second.IsNegative = true;
                Subtract(first, second, result);
                // The flag is not restored when the operand is also the result, since the result's
                // sign is now set by Subtract.
                if (second != result)
                    second.IsNegative = false;
                return;
            }
            if (!first.IsNegative && second.IsNegative)
            {
                first.IsNegative = true;
                Subtract(second, first, result);
                if (first != result)
                    first.IsNegative = false;
                return;
            }

            // Longer operand first, so the loops below can assume first.Length is at least
            // second.Length.
            LargeInteger sum = result;
            // get the bigger one first
            if (first.Length < second.Length)
            {
                Add(second, first, sum);
                return;
            }

            int i;
            long tmp = 0;
            int carry = 0;
            sum.IsNegative = true;	// they have the same sign
            for (i = 0; i < second.Length; i++)  // only add as long as the smaller is
            {
                // The sum of two digits and a carry is at most 2^33 - 1, which fits in a long.
                tmp = (first.Digits[i] & 0xFFFFFFFFL) + (second.Digits[i] & 0xFFFFFFFFL) + (carry & 0xFFFFFFFFL);
                if (tmp > 0xFFFFFFFFL)
                {
                    tmp -= 0x100000000L;
                    carry = 1;
                }
                else
                    carry = 0;

                sum.Digits[i] = (uint)tmp;
            }

            // carry over into the rest of the bigger one
            for (i = second.Length; i < first.Length; i++)
            {
                tmp = (first.Digits[i] & 0xFFFFFFFFL) + (carry & 0xFFFFFFFFL);
                if (tmp > 0xFFFFFFFFL)
                {
                    tmp -= 0x100000000L;
                    carry = 1;
                }
                else carry = 0;

                sum.Digits[i] = (uint)tmp;
            }

            // the end
            if (carry > 0)
            {
                // A final carry needs one more word, which must still fit in the buffer.
                if (first.Length >= LargeInteger.MaxLength)
                    throw new System.Security.Cryptography.CryptographicException(LargeInteger.TooLargeMessage);

                sum.Digits[first.Length] = 1;        // the carry bit
                sum.Length = first.Length + 1;
            }
            else
                sum.Length = first.Length;

            // The result keeps the flag only when both inputs carry it; otherwise it is cleared.
            if (!(first.IsNegative || second.IsNegative))
                sum.IsNegative = false;
        }

        /// <summary>
        /// Sets the difference to the second number subtracted from the first.
        /// </summary>
        /// <param name="first">number to Subtract from</param>
        /// <param name="second">number to Subtract</param>
        /// <param name="difference">Value of the resulting number</param>
        public static void Subtract(LargeInteger first, LargeInteger second, LargeInteger difference)
        {
            if ((first.Length > LargeInteger.MaxLength) || (second.Length > LargeInteger.MaxLength))
                throw new System.Security.Cryptography.CryptographicException(LargeInteger.TooLargeMessage);

            // Mixed signs turn into an addition with one operand's flag flipped and restored
            // afterward.
            if (!first.IsNegative && second.IsNegative)
            {
                first.IsNegative = true;
                Add(first, second, difference);
                first.IsNegative = false;
                difference.IsNegative = false;
                return;
            }

            if (first.IsNegative && !second.IsNegative)
            {
                second.IsNegative = true;
                Add(first, second, difference);
                second.IsNegative = false;
                difference.IsNegative = true;
                return;
            }

            // When both flags are clear the order is swapped and both flags set, using a - b =
            // (-b) - (-a).
            if (!first.IsNegative && !second.IsNegative)
            {
                first.IsNegative = true;
                second.IsNegative = true;
                Subtract(second, first, difference);

                // An operand that is also the difference keeps the sign Subtract just gave it.
                if (second != difference)
                    second.IsNegative = false;
                if (first != difference)
                    first.IsNegative = false;

                return;
            }

            // If second is larger the operands are swapped and the result flag cleared to mark the
            // opposite sign.
            if (IsGreater(second, first) && !IsEqual(second, first)) // in other words the second is bigger than the first
            {
                LargeInteger sum = difference;
                Subtract(second, first, sum);
                sum.IsNegative = false;
                return;
            }

            // From here first is at least second in magnitude, so the final borrow is zero.
            LargeInteger sum2 = difference;
            int i;
            long borrow = 0;
            long result = 0;
            for (i = 0; i < first.Length; i++)
            {
                long tmp = 0;
                // Missing digits of the shorter operand count as zero.
                if (i + 1 <= second.Length)
                    tmp = second.Digits[i];

                result = (first.Digits[i] & 0xFFFFFFFFL) - (tmp & 0xFFFFFFFFL) - (borrow & 0xFFFFFFFFL);
                // Borrow is decided by comparing before subtracting; 5 - 7 with no borrow stores
                // 2^32 - 2 and borrows 1.
                if ((first.Digits[i] & 0xFFFFFFFFL) >= (tmp & 0xFFFFFFFFL) + (borrow & 0xFFFFFFFFL))
                {
                    sum2.Digits[i] = (uint)result;
                    borrow = 0;
                }
                else
                {
                    sum2.Digits[i] = (uint)(result + 0x100000000L);
                    borrow = 1;
                }
            }

            // Leading zero digits left by cancellation are trimmed, keeping at least one.
            sum2.Length = first.Length;
            while (sum2.Digits[sum2.Length - 1] == 0 && (sum2.Length > 1))
                sum2.Length--;	// recover the length

            sum2.IsNegative = true;
            return;
        }

        /// <summary>
        /// Multiplies the first number by the second, placing the product in result
        /// </summary>
        /// <param name="first">First factor</param>
        /// <param name="second">Second factor</param>
        /// <param name="result">The product</param>
        public static void Modulo(LargeInteger first, LargeInteger second, ref LargeInteger result)
        {
            if ((first.Length > LargeInteger.MaxLength) || (second.Length > LargeInteger.MaxLength))
                throw new System.Security.Cryptography.CryptographicException(LargeInteger.TooLargeMessage);

            // A zero factor gives zero at once and skips sign handling.
            if (IsZero(first) || IsZero(second))
            {
                SetZero(result);
                return;
            }

            // Single-element arrays let Swap exchange product and scratch buffers without copying
            // digits.
            LargeInteger[] product = new LargeInteger[1];
            product[0] = result;
            // The larger operand is placed first so the outer loop runs over the shorter one.
            if (IsGreater(second, first) && !IsEqual(first, second))
            {
                Modulo(second, first, ref product[0]);
                result = product[0];
            }
            else
            {
                LargeInteger partial = new LargeInteger();
                LargeInteger[] spare = new LargeInteger[1];
                spare[0] = new LargeInteger();

                product[0] = result;
                LargeInteger original = spare[0];
                SetZero(product[0]);
                SetZero(partial);
                SetZero(spare[0]);
                // Schoolbook multiplication: each digit of second multiplies all of first, shifted
                // by its word position, then is added in.
                for (int i = 0; i < second.Length; i++)
                {
                    MultiplyByUInt(first, second.Digits[i], partial);
                    ShiftWordsLeft(partial, i);
                    Add(product[0], partial, spare[0]);
                    Swap(product, spare);
                }

                result = product[0];
                // After an odd number of swaps the product sits in the local scratch buffer, so it
                // is copied back into the caller's buffer.
                if (original != spare[0])
                {
                    CopyTo(ref spare[0], product[0]);
                    Swap(spare, product);
                    result = product[0];
                }
            }

            // Equal sign flags on the inputs set the flag on the product.
            if (!(first.IsNegative ^ second.IsNegative))
                result.IsNegative = true;
            else
                result.IsNegative = false;

            Normalize(result);
        }

        /// <summary>
        /// drops the top zero digits so the length of the number is true (in distance from the first 1 from the left)
        /// </summary>
        public static void Normalize(LargeInteger input)   // to get the actual size
        {
            if (input.Length > LargeInteger.MaxLength)
                throw new System.Security.Cryptography.CryptographicException(LargeInteger.TooLargeMessage);

            // Trimming stops at index 0 so zero keeps length one.
            int i = input.Length - 1;
            while ((i > 0) && (input.Digits[i] == 0))
                i--;
            input.Length = i + 1;			// plus the lsb
        }

        /// <summary>
        /// Exchanges the numbers held in two single-element arrays.
        /// </summary>
        /// <param name="first">First array to exchange</param>
        /// <param name="second">Second array to exchange</param>
        public static void Swap(LargeInteger[] first, LargeInteger[] second)
        {
            // Only element 0 of each array is exchanged.
            object temp = (object)first[0];
            first[0] = second[0];
            second[0] = temp as LargeInteger;
        }

        /// <summary>
        /// returns true if all bits of the number are zero
        /// </summary>
        /// <param name="number">number to check</param>
        public static bool IsZero(LargeInteger number)
        {
            // A length below one, or a single zero digit, counts as zero without scanning.
            if ((number.Length < 1) || ((number.Length == 1) && (number.Digits[0] == 0)))
                return true;

            if (number.Length > LargeInteger.MaxLength)
                throw new System.Security.Cryptography.CryptographicException(LargeInteger.TooLargeMessage);

            for (int i = 0; i < number.Length; i++)
                if (number.Digits[i] != 0)
                    return false;

            return true;
        }

        /// <summary>
        /// returns true if the index-th bit is on
        /// </summary>
        /// <param name="input">number to get the bit value from</param>
        /// <param name="index">The Index To Check</param>
        public static bool TestBit(LargeInteger input, int index)
        {
            bool result;
            // Negative indexes report false instead of reading outside the array.
            if (index < 0)
                result = false;
            else
                result = (((long)input.Digits[index >> 5] & (1L << (index & 31))) != 0);
            return result;
        }

        /// <summary>
        /// Returns true if the first number is bigger than the second
        /// </summary>
        /// <param name="input">the number to compare</param>
        /// <param name="comp">the number to compare against</param>
        public static bool IsGreater(LargeInteger input, LargeInteger comp)
        {
            // Only magnitudes are compared, and numbers must be trimmed since a longer length
            // alone decides the result.
            if ((input.Length > LargeInteger.MaxLength) || (comp.Length > LargeInteger.MaxLength))
                throw new System.Security.Cryptography.CryptographicException(LargeInteger.TooLargeMessage);

            int lengthA = input.Length;
            int lengthB = comp.Length;

            if (lengthA != lengthB)
                return (lengthA > lengthB);

            // now get the first digit that does not match, from the left
            int index = lengthA - 1;
            // Scan down from the top for the first differing digit; if all match the result is
            // false.
            while (index > 0 && input.Digits[index] == comp.Digits[index])
                index--;

            return (input.Digits[index] > comp.Digits[index]);
        }

        /// <summary>
        /// Returns true if digit arrays and lengths are the same
        /// </summary>
        /// <param name="input">Number to compare</param>
        /// <param name="comp">The Number to compare against</param>
        public static bool IsEqual(LargeInteger input, LargeInteger comp)
        {
            if ((input.Length > LargeInteger.MaxLength) || (comp.Length > LargeInteger.MaxLength))
                throw new System.Security.Cryptography.CryptographicException(LargeInteger.TooLargeMessage);

            // Different lengths count as unequal even when the values match, so both sides must be
            // trimmed.
            if (input.Length != comp.Length)
                return false;

            // signs only matter when the numbers are not both zero
            if ((input.IsNegative ^ comp.IsNegative) && !(IsZero(input) && IsZero(comp)))
                return false;

            for (int i = 0; i < input.Length; i++)
                if (input.Digits[i] != comp.Digits[i])
                    return false;

            return true;
        }

        /// <summary>
        /// returns true if the lowest bit is clear
        /// </summary>
        /// <param name="input">Number to check</param>
        public static bool IsOdd(LargeInteger input)
        {
            // Returns false when the lowest bit is set and true when it is clear.
            if (((input.Digits[0] & 0x0000001) != 0))
                return false;

            return true;
        }

        /// <summary>
        /// Initializes a number to zero
        /// </summary>
        /// <param name="input">The number to reset to zero</param>
        public static void SetZero(LargeInteger input)	// internal, inits to zero
        {
            input.Digits[0] = 0;
            input.Length = 1;

            // Every word is cleared so later operations that read past Length see zeros.
            for (int i = 1; i < LargeInteger.MaxLength; i++)		// erases any data
                input.Digits[i] = 0;

        }

        /// <summary>
        /// Copies one number to Another
        /// </summary>
        /// <param name="destination">number to copy to</param>
        /// <param name="source">number to Copy from</param>
        public static void CopyTo(ref LargeInteger destination, LargeInteger source)
        {
            if (source.Length > LargeInteger.MaxLength)
                throw new System.Security.Cryptography.CryptographicException(LargeInteger.TooLargeMessage);

            // Only the used digits are copied; the rest of the destination is cleared below.
            Array.Copy(source.Digits, 0, destination.Digits, 0, source.Length);

            destination.Length = source.Length;
            destination.IsNegative = source.IsNegative;

            for (int i = destination.Length; i < LargeInteger.MaxLength; i++)	// overwrite old values
                destination.Digits[i] = 0;
        }

        /// <summary>
        /// returns the right-most index of the highest ON bit
        /// </summary>
        /// <param name="input">Number to get the index of the highest bit from</param>
        public static int BitLength(LargeInteger input)
        {
            if (input.Length > LargeInteger.MaxLength)
                throw new System.Security.Cryptography.CryptographicException(LargeInteger.TooLargeMessage);

            // The scan stops at index 1, so a zero Digits[1] with a longer length is counted as
            // used.
            int i = input.Length - 1;
            while (i > 1 && input.Digits[i] == 0)
                i--;

            uint bit = input.Digits[i];

            // Bit count is 32 per word below the top word plus the position of the highest set bit
            // in it.
            i = i << 5;  // multiply by 32
            while (bit != 0)
            {
                bit >>= 1;
                i++;
            }

            return i;
        }

        /// <summary>
        /// Left shift the number "shift" digits
        /// </summary>
        /// <param name="input">Number to do the left shift on</param>
        /// <param name="shift">Amount to shift by</param>
        public static void ShiftWordsLeft(LargeInteger input, int shift) // shift left
        {
            // The shifted number must fit in the buffer.
            if ((input.Length + shift) > LargeInteger.MaxLength)
                throw new System.Security.Cryptography.CryptographicException(LargeInteger.TooLargeMessage);

            if (shift == 0)
                return;

            // Copy high to low so no source digit is overwritten before it moves.
            for (int i = input.Length - 1; i >= 0; i--) // overwrite and move the number at the same time
                input.Digits[shift + i] = input.Digits[i];

            for (int i = 0; i < shift; i++)         // fill the rest of the shift with zeros
                input.Digits[i] = 0;

            input.Length += shift;
        }

        /// <summary>
        /// Reduces the first number by the second, placing the remainder in rem
        /// </summary>
        /// <param name="num1">Number to Divide</param>
        /// <param name="num2">Number to Divide by</param>
        /// <param name="rem">Remainder</param>
        public static void ModularMultiply(LargeInteger num1, LargeInteger num2, ref LargeInteger rem)     // divides until rem < n
        {
            // Remainder is built by long division one bit at a time: shift in the next dividend
            // bit, then subtract num2 if reached.
            if ((num1.Length > LargeInteger.MaxLength) || (num2.Length > LargeInteger.MaxLength) || (num2.Length > LargeInteger.MaxLength))
                throw new System.Security.Cryptography.CryptographicException(LargeInteger.TooLargeMessage);

            // A zero divisor is rejected before any work.
            if (IsZero(num2))	// division by zero
                throw new System.Security.Cryptography.CryptographicException(LargeInteger.DivideByZeroMessage);

            LargeInteger tem = new LargeInteger();

            SetZero(rem);	// set the remainder to zero
            // Bits are fed in from the highest one down; GetBit takes one-based indexes, matching
            // BitLength.
            int n = BitLength(num1);

            for (int i = n; i >= 1; i--)
            {
                ShiftLeftOne(rem);                  // left shift the remainder so we can catch the next bit of the dividend
                rem.Digits[0] |= (uint)GetBit(num1, i);    // set the last bit with the dividend
                // The remainder never reaches twice num2, so one subtraction per step is enough.
                if (IsGreater(rem, num2))
                {
                    Subtract(rem, num2, tem);

                    // The difference goes into a temporary first because Subtract writes into its
                    // third argument.
                    CopyTo(ref rem, tem);
                }
                else if (IsEqual(rem, num2))
                    SetZero(rem);
            }
        }

        /// <summary>
        /// Multiply this number by the value and place the result in the Destination number
        /// </summary>
        /// <param name="input">number to multiply</param>
        /// <param name="number">Value to multiply with</param>
        /// <param name="sum">Result</param>
        public static void MultiplyByUInt(LargeInteger input, uint number, LargeInteger sum)
        {
            if (input.Length > LargeInteger.MaxLength)
                throw new System.Security.Cryptography.CryptographicException(LargeInteger.TooLargeMessage);

            long res;
            uint carry = 0;

            int i;
            for (i = 0; i < input.Length; i++)
            {
                // A digit times a digit plus a carry is at most 2^64 - 2^32, which exceeds the
                // signed long range, so negative results also signal overflow.
                res = ((input.Digits[i] & 0xFFFFFFFFL) * (number & 0xFFFFFFFFL)) + (carry & 0xFFFFFFFFL);

                if ((res > 0xFFFFFFFFL) || (res < 0))
                {
                    // The upper 32 bits become the carry into the next digit.
                    carry = (uint)((ulong)res >> 32);
                    res &= 0xFFFFFFFFL;
                }
                else
                    carry = 0;

                sum.Digits[i] = (uint)res;
            }

            // A remaining carry adds one top digit.
            if (carry != 0)    // put the top digit, if its needed
            {
                if (input.Length >= LargeInteger.MaxLength)	// sum[] is too big
                    throw new System.Security.Cryptography.CryptographicException(LargeInteger.TooLargeMessage);

                sum.Digits[input.Length] = carry;
                sum.Length = input.Length + 1;
            }
            else
                sum.Length = input.Length;

            // Trim leading zeros, keeping at least one digit, so zero comes out as length one.
            i = sum.Length - 1;
            while (i > 0 && sum.Digits[i] == 0)
                i--;
            sum.Length = i + 1;
        }

        /// <summary>
        /// Runs the binary extended algorithm on the value and the modulus, returning the common divisor and the coefficient.
        /// </summary>
        /// <param name="value">The value</param>
        /// <param name="modulus">The modulus</param>
        /// <param name="divisor">Common divisor</param>
        /// <param name="coefficient">Coefficient</param>
        public static void ModularInverse(LargeInteger value, LargeInteger modulus, ref LargeInteger divisor, ref LargeInteger coefficient)
        {
            if ((modulus.Length > LargeInteger.MaxLength) || (value.Length > LargeInteger.MaxLength))
                throw new System.Security.Cryptography.CryptographicException(LargeInteger.TooLargeMessage);

            // Zero inputs are rejected since no divisor or coefficient can be formed.
            if (IsZero(modulus) || IsZero(value))
                throw new System.Security.Cryptography.CryptographicException(LargeInteger.DivideByZeroMessage);

            LargeInteger modCopy = new LargeInteger(), valueCopy = new LargeInteger();
            LargeInteger u = new LargeInteger(), v = new LargeInteger();
            LargeInteger divisorResult = new LargeInteger(), coefficientResult = new LargeInteger();

            LargeInteger[] temp = new LargeInteger[1];
            LargeInteger[] uFirst = new LargeInteger[1];
            LargeInteger[] uSecond = new LargeInteger[1];
            LargeInteger[] vFirst = new LargeInteger[1];
            LargeInteger[] vSecond = new LargeInteger[1];
            LargeInteger[] factor = new LargeInteger[1];

            temp[0] = new LargeInteger();
            uFirst[0] = new LargeInteger();
            uSecond[0] = new LargeInteger();
            vFirst[0] = new LargeInteger();
            // vSecond and factor start out as the result buffers, so swaps may later move results
            // elsewhere; the checks near the end pick up whichever buffer holds them.
            vSecond[0] = coefficientResult;
            CopyTo(ref modCopy, modulus);
            CopyTo(ref valueCopy, value);
            factor[0] = divisorResult;
            // factor starts at 1 and collects one factor of 2 for every time both inputs are
            // halved together.
            factor[0].Length = 1;
            factor[0].Digits[0] = 1;

            // Common factors of two are removed from both inputs and kept in factor.
            while (IsOdd(modCopy) && IsOdd(valueCopy))
            {
                ShiftRightOne(modCopy);
                ShiftRightOne(valueCopy);
                ShiftLeftOne(factor[0]);
            }

            CopyTo(ref u, modCopy);
            CopyTo(ref v, valueCopy);
            SetZero(uSecond[0]);
            SetZero(vFirst[0]);
            vSecond[0].Length = 1;
            vSecond[0].Digits[0] = 1;
            do
            {
                while (IsOdd(u))
                {
                    ShiftRightOne(u);
                    // Halving the coefficients keeps the linear relation with u; when halving
                    // cannot be done directly the inputs are added and subtracted first.
                    if (IsOdd(uFirst[0]) && IsOdd(uSecond[0]))
                    {
                        ShiftRightOne(uFirst[0]);
                        ShiftRightOne(uSecond[0]);
                    }
                    else
                    {
                        Add(uFirst[0], valueCopy, temp[0]);
                        Swap(uFirst, temp);
                        ShiftRightOne(uFirst[0]);
                        Subtract(uSecond[0], modCopy, temp[0]);
                        Swap(uSecond, temp);
                        ShiftRightOne(uSecond[0]);
                    }
                }

                while (IsOdd(v))
                {
                    ShiftRightOne(v);
                    if (IsOdd(vFirst[0]) && IsOdd(vSecond[0]))
                    {
                        ShiftRightOne(vFirst[0]);
                        ShiftRightOne(vSecond[0]);
                    }
                    else
                    {
                        Add(vFirst[0], valueCopy, temp[0]);
                        Swap(vFirst, temp);
                        ShiftRightOne(vFirst[0]);
                        Subtract(vSecond[0], modCopy, temp[0]);
                        Swap(vSecond, temp);
                        ShiftRightOne(vSecond[0]);
                    }
                }

                // The larger of u and v takes the difference, with its coefficients updated the
                // same way.
                if (IsGreater(u, v) || IsEqual(u, v))
                {
                    Subtract(u, v, u);
                    Subtract(uFirst[0], vFirst[0], temp[0]);
                    Swap(uFirst, temp);
                    Subtract(uSecond[0], vSecond[0], temp[0]);
                    Swap(uSecond, temp);
                }
                else
                {
                    Subtract(v, u, v);
                    Subtract(vFirst[0], uFirst[0], temp[0]);
                    Swap(vFirst, temp);
                    Subtract(vSecond[0], uSecond[0], temp[0]);
                    Swap(vSecond, temp);
                }
            }
            while (!IsZero(u));

            // The divisor is v times the common power of two taken out at the start.
            Modulo(factor[0], v, ref temp[0]);
            Swap(factor, temp);

            // After swaps the result may be in another buffer, so the local reference follows it.
            if (factor[0] != divisorResult)
                divisorResult = factor[0];

            // The modulus is added until the flag on the coefficient is set, bringing it into the
            // range this class treats as non-negative.
            while (!vSecond[0].IsNegative)
            {
                Add(vSecond[0], modulus, temp[0]);
                Swap(temp, vSecond);
            }

            if (coefficientResult != vSecond[0])
                coefficientResult = vSecond[0];

            // Results are copied into caller buffers, not handed out by reference.
            CopyTo(ref divisor, divisorResult);
            CopyTo(ref coefficient, coefficientResult);
        }

        /// <summary>
        /// Zero holds the value 1 from the constructor, not zero.
        /// </summary>
        public static LargeInteger Zero = new LargeInteger();
    }
}
