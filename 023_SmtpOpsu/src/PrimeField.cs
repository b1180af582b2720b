/*
 * Describes a prime field by its positive modulus p. EcCurve reads that modulus to bound curve
 * coefficients. Equality and hashing depend on p alone.
 */
namespace SmtpOpsu
{
    using System;
    using System.IO;

    internal sealed class PrimeField : BigNumberData
    {
        private BigNum prime;

        /// <summary>
        /// Only the sign of p is checked: null throws NullReferenceException, and zero or a
        /// negative value throws ArgumentException. Primality is not tested.
        /// </summary>
        public PrimeField(BigNum p)
        {
            if (p == null)
            {
                throw new NullReferenceException("P is null");
            }
            if (p.Signum() != 1)
            {
                throw new ArgumentException("P is not positive");
            }
            prime = p;
        }

        public int BitLength()
        {
            return prime.BitLength();
        }

        public BigNum Prime()
        {
            return prime;
        }

        /// <summary>
        /// Applies the same null, reference and type checks as the other value classes, then
        /// compares the two primes.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (EcPrivateKey.IsSameReference<object, object>(null, obj, '·', 159))
            {
                return false;
            }
            if (EcPrivateKey.IsSameReference<object, object>(this, obj, '̓', 875))
            {
                return true;
            }
            if (StringInternPool.GetTypeOf<object>(obj, 371, 334) != SignerInfos.ResolveType<object>(this, 'ȩ', 545))
            {
                return false;
            }
            return prime.Equals(((PrimeField)obj).prime);
        }

        /// <summary>
        /// Depends only on prime, matching Equals, so equal fields hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return BlockCipherAlgorithm.MixHash<object>(prime, 591, 'ɨ');
        }

        /// <summary>
        /// Forwards to Stream.Seek and returns the new position; key1 and key2 do not affect the
        /// result.
        /// </summary>
        internal static long SeekStream<T0>(T0 stream, long offset, SeekOrigin origin, short key1, char key2) where T0 : Stream
        {
            return stream.Seek(offset, origin);
        }
    }
}
