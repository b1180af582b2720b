using System;
using System.Security.Cryptography;

namespace EltaFen
{
	/// <summary>
	/// Packet buffer that uses its own integer converter.
	/// </summary>
    internal sealed class CryptoPacketBuffer : EltaFen.PacketBuffer
    {
        /// <summary>
        /// Default constructor.  This will invoke the factory method.
        /// </summary>
        internal CryptoPacketBuffer()
        {
        }

        /// <summary>
        /// Specialized constructor that explicitly sets the internal buffer to
        /// the specified bits using the specified offset and length.
        /// </summary>
        /// <param name="buffer">The source byte array.</param>
        /// <param name="offset">The position to begin copying from.</param>
        /// <param name="count">The length to copy.</param>
        internal CryptoPacketBuffer(byte[] buffer, int offset, int count) : this()
        {
            // The base default constructor has already run, so Codec is the LongCodec before any
            // data is assigned.
            this.Assign(buffer, offset, count);
        }

        /// <summary>
        /// Specialized constructor that explicitly sets the internal buffer to
        /// the specified bytes.
        /// </summary>
        /// <param name="buffer">The internal backing byte array to hold the information.</param>
        internal CryptoPacketBuffer(byte[] buffer) : this(buffer, 0, buffer.Length)
        {
        }

        /// <summary>
        /// Specialized constructor that sets the internal buffer to a new array
        /// of the given length.
        /// </summary>
        /// <param name="capacity">Integer value for length of interior buffer.</param>
        internal CryptoPacketBuffer(int capacity) : this(new byte[capacity])
        {
        }

        /// <summary>
        /// The factory method that creates the integer converter.
        /// </summary>
        /// <returns>The converter object reference.</returns>
        protected internal override EltaFen.Int64Converter CreateCodec()
        {
            // Replaces the base converter, so every integer in this subclass, including the 4-byte
            // length prefixes, uses this converter's byte order.
            EltaFen.Int64Converter codec = new EltaFen.LongCodec();
            return codec;
        }

        /// <summary>
        /// Creates an encryptor from the given algorithm with the specified key and initialization vector.
        /// </summary>
        /// <param name="algorithm">The symmetric algorithm.</param>
        /// <param name="key">The secret key.</param>
        /// <param name="iv">The initialization vector.</param>
        /// <param name="check">Call key check.</param>
        /// <param name="callKey">Call key.</param>
        /// <returns>The encryptor, or null when the keys do not match.</returns>
        internal static ICryptoTransform CreateEncryptor<T0>(T0 algorithm, byte[] key, byte[] iv, char check, int callKey)
        where T0 : SymmetricAlgorithm
        {
            // Returns null unless check XOR callKey equals 78. For example, 64 ^ 14 = 78 passes.
            if ((check ^ callKey) != 78)
            {
                return null;
            }
            // The key and IV go straight to the algorithm, which sets their allowed sizes.
            return algorithm.CreateEncryptor(key, iv);
        }

        /// <summary>
        /// Tells whether a string ends with another string under the given comparison.
        /// </summary>
        /// <param name="text">The string to test.</param>
        /// <param name="suffix">The ending to look for.</param>
        /// <param name="comparison">The comparison to use.</param>
        /// <param name="check">Call key check.</param>
        /// <param name="callKey">Call key.</param>
        /// <returns>The result of the test, or true when the keys do not match.</returns>
        internal static bool CheckEndsWith<T0, T1>(T1 text, T0 suffix, System.StringComparison comparison, short check, int callKey)
        where T0 : class
        where T1 : class
        {
            // When the XOR check fails, this returns true rather than false, so callers cannot
            // tell a mismatch from a real match. For example, 96 ^ 10 = 106 passes.
            if ((callKey ^ check) != 106)
            {
                return true;
            }
            // Both type parameters are cast back to string, and comparison sets whether case and
            // culture count.
            return ((string)(object)text).EndsWith((string)(object)suffix, comparison);
        }
    }
}
