using System;
using System.Globalization;
using System.Numerics;
using System.Text;

namespace SmtpOpsu
{
    /// <summary>
    /// Immutable signed integer of any size for the key, signature and key exchange code. Bytes go
    /// in and out big-endian: the constructor takes a sign and an unsigned magnitude, ToByteArray
    /// gives the shortest two's complement form.
    /// </summary>
    internal sealed class BigNum : IComparable
    {
        private readonly BigInteger value;

        public static readonly BigNum Zero = new BigNum(BigInteger.Zero);
        public static readonly BigNum One = new BigNum(BigInteger.One);

        private BigNum(BigInteger value)
        {
            this.value = value;
        }

        public BigNum(int signum, byte[] magnitude)
        {
            byte[] littleEndian = new byte[magnitude.Length + 1];
            for (int i = 0; i < magnitude.Length; i++)
                littleEndian[i] = magnitude[magnitude.Length - 1 - i];
            value = new BigInteger(littleEndian);
            if (signum < 0)
                value = -value;
        }

        /// <summary>The magnitude of a PrimalityTester with the sign given.</summary>
        public BigNum(PrimalityTester magnitude, int signum)
        {
            value = signum < 0 ? -magnitude.Value : magnitude.Value;
        }

        public BigNum(string text)
        {
            value = BigInteger.Parse(text, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A random number from 0 to 2^numBits - 1.
        /// </summary>
        public BigNum(int numBits, Random random)
        {
            value = RandomBits(numBits, random);
        }

        /// <summary>
        /// A random probable prime of exactly bitLength bits.
        /// </summary>
        public BigNum(int bitLength, int certainty, Random random)
        {
            BigInteger top = BigInteger.One << (bitLength - 1);
            do
            {
                value = RandomBits(bitLength - 1, random) | top | BigInteger.One;
            }
            while (!IsProbablePrime(value, certainty, random));
        }

        public static BigNum ValueOf(long number)
        {
            return new BigNum(new BigInteger(number));
        }

        public int BitLength()
        {
            BigInteger magnitude = value.Sign < 0 ? -value - 1 : value;
            int bits = 0;
            while (magnitude > 0)
            {
                magnitude >>= 1;
                bits++;
            }
            return bits;
        }

        public int Signum()
        {
            return value.Sign;
        }

        public int IntValue()
        {
            return (int)(uint)(value & uint.MaxValue);
        }

        public int CompareTo(BigNum other)
        {
            return value.CompareTo(other.value);
        }

        public int CompareTo(object other)
        {
            return CompareTo((BigNum)other);
        }

        public BigNum Add(BigNum other)
        {
            return new BigNum(value + other.value);
        }

        public BigNum Subtract(BigNum other)
        {
            return new BigNum(value - other.value);
        }

        public BigNum Multiply(BigNum other)
        {
            return new BigNum(value * other.value);
        }

        public BigNum Divide(BigNum divisor)
        {
            return new BigNum(BigInteger.Divide(value, divisor.value));
        }

        /// <summary>
        /// The remainder takes the sign of this number; Mod is always 0 or more.
        /// </summary>
        public BigNum Remainder(BigNum divisor)
        {
            return new BigNum(BigInteger.Remainder(value, divisor.value));
        }

        public BigNum Mod(BigNum modulus)
        {
            if (modulus.value.Sign <= 0)
                throw new ArithmeticException("BigNum: modulus not positive");
            BigInteger result = BigInteger.Remainder(value, modulus.value);
            return new BigNum(result.Sign < 0 ? result + modulus.value : result);
        }

        public BigNum Pow(int exponent)
        {
            return new BigNum(BigInteger.Pow(value, exponent));
        }

        public BigNum ModPow(BigNum exponent, BigNum modulus)
        {
            BigNum basis = exponent.value.Sign < 0 ? ModInverse(modulus) : Mod(modulus);
            return new BigNum(BigInteger.ModPow(basis.value, BigInteger.Abs(exponent.value), modulus.value));
        }

        public BigNum ModInverse(BigNum modulus)
        {
            BigInteger m = modulus.value;
            if (m.Sign <= 0)
                throw new ArithmeticException("BigNum: modulus not positive");
            BigInteger a = Mod(modulus).value, b = m, x0 = BigInteger.One, x1 = BigInteger.Zero;
            while (b != 0)
            {
                BigInteger q = BigInteger.DivRem(a, b, out BigInteger r);
                a = b;
                b = r;
                BigInteger x = x0 - q * x1;
                x0 = x1;
                x1 = x;
            }
            if (a != 1)
                throw new ArithmeticException("BigNum not invertible.");
            return new BigNum(x0.Sign < 0 ? x0 + m : x0);
        }

        public bool IsProbablePrime(int certainty, Random random)
        {
            return IsProbablePrime(value, certainty, random);
        }

        public byte[] ToByteArray()
        {
            byte[] bytes = value.ToByteArray();
            Array.Reverse(bytes);
            return bytes;
        }

        public string ToString(int radix)
        {
            if (radix == 10)
                return value.ToString(CultureInfo.InvariantCulture);
            BigInteger rest = BigInteger.Abs(value);
            StringBuilder digits = new StringBuilder();
            do
            {
                digits.Insert(0, "0123456789abcdefghijklmnopqrstuvwxyz"[(int)(rest % radix)]);
                rest /= radix;
            }
            while (rest > 0);
            return (value.Sign < 0 ? "-" : "") + digits;
        }

        public override string ToString()
        {
            return ToString(10);
        }

        public override bool Equals(object other)
        {
            return other is BigNum && ((BigNum)other).value == value;
        }

        public override int GetHashCode()
        {
            return value.GetHashCode();
        }

        private static BigInteger RandomBits(int numBits, Random random)
        {
            byte[] bytes = new byte[numBits / 8 + 2];
            random.NextBytes(bytes);
            bytes[bytes.Length - 1] = 0;
            return new BigInteger(bytes) & ((BigInteger.One << numBits) - 1);
        }

        /// <summary>
        /// Miller-Rabin with random bases; the chance of a composite passing is below
        /// 2^-certainty.
        /// </summary>
        private static bool IsProbablePrime(BigInteger candidate, int certainty, Random random)
        {
            candidate = BigInteger.Abs(candidate);
            if (certainty <= 0 || candidate == 2 || candidate == 3)
                return candidate > 1 || certainty <= 0;
            if (candidate < 2 || candidate.IsEven)
                return false;
            BigInteger d = candidate - 1;
            int s = 0;
            while (d.IsEven)
            {
                d >>= 1;
                s++;
            }
            int bits = new BigNum(candidate).BitLength();
            for (int round = 0; round < (certainty + 1) / 2; round++)
            {
                BigInteger a;
                do
                {
                    a = RandomBits(bits, random);
                }
                while (a < 2 || a >= candidate - 1);
                BigInteger x = BigInteger.ModPow(a, d, candidate);
                if (x == 1 || x == candidate - 1)
                    continue;
                bool composite = true;
                for (int i = 1; i < s && composite; i++)
                {
                    x = BigInteger.ModPow(x, 2, candidate);
                    if (x == candidate - 1)
                        composite = false;
                }
                if (composite)
                    return false;
            }
            return true;
        }
    }
}
