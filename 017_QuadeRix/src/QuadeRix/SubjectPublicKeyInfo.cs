/*
 * Decodes and encodes a SEQUENCE of an algorithm identifier and a bit string of key bits, then
 * parses those bits according to the algorithm's object identifier. The result is left in
 * KeyParser. It holds an RsaPublicKeyParser or a BitStringDecoder decoded from the bits, or, for
 * the third identifier, the bit string itself. The key is parsed only once both fields have
 * finished, and earlier calls return early as the other sequence parsers do.
 */
using QuadeRix;
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
namespace QuadeRix
{
	internal sealed class SubjectPublicKeyInfo : BerElement
	{
		/// <summary>
		/// Error code for key bits with unused bits or for an algorithm identifier that is not
		/// recognized.
		/// </summary>
		public const int KeyFormatErrorCode = 225;
		internal SignatureCodec Algorithm;
		internal BitString PublicKeyBits;
		internal BerElement KeyParser;
		// The algorithm, key bits and parsed key under the names some callers give them.
		internal SignatureCodec R { get { return Algorithm; } set { Algorithm = value; } }
		internal BitString fii { get { return PublicKeyBits; } set { PublicKeyBits = value; } }
		internal BerElement G { get { return KeyParser; } set { KeyParser = value; } }
		// The key bits without the leading unused-bits count, as CryptoAPI gives a key's bit string.
		internal byte[] PublicKey
		{
			get
			{
				byte[] bits = PublicKeyBits.content;
				// Drops the first byte, and Math.Max keeps an empty bit string from giving a
				// negative size. For 5 content bytes, 4 are copied starting at index 1.
				byte[] key = new byte[Math.Max(bits.Length - 1, 0)];
				Array.Copy(bits, bits.Length - key.Length, key, 0, key.Length);
				return key;
			}
		}
		public SubjectPublicKeyInfo()
		{
			Algorithm = new SignatureCodec();
			PublicKeyBits = new BitString();
			// Stays null until decoding finishes and recognizes the algorithm.
			this.KeyParser = null;
			tag = 48;
		}
		public override void WriteTo(BerCodec writer)
		{
			BerCodec encoder = new BerCodec();
			Algorithm.WriteTo(encoder);
			PublicKeyBits.WriteTo(encoder);
			encoder.SetDepth(tag);
			writer.WriteEncodedValue(encoder.BuildEncodedValue());
		}
		protected internal override int DecodeContent(byte[] buffer, int position)
		{
			position = Algorithm.Decode(buffer, position);
			bool done = Algorithm.finished;
			int result;
			if (!done)
			{
				result = position;
			}
			else
			{
				position = PublicKeyBits.Decode(buffer, position);
				done = PublicKeyBits.finished;
				if (!done)
				{
					result = position;
				}
				else
				{
					byte[] bits = PublicKeyBits.content;
					// The first content byte is the bit string's unused-bits count. Only zero is
					// accepted, so the key is a whole number of bytes.
					bool flag = bits[0] != 0;
					if (flag)
					{
						throw new ConnectionException(KeyFormatErrorCode, "Unrecognized public key format.");
					}
					byte[] keyBytes = new byte[bits.Length - 1];
					UtilityHelpers.CopyArray(bits, 1, keyBytes, 0, keyBytes.Length);
					// Key bytes are parsed from offset 0 of the copied array, separately from the
					// outer buffer.
					bool flag2 = TextHelper2.Matches<string, string>(Algorithm.PrefixCodec.Oid, "1.2.840.113549.1.1.1", 783, 824);
					if (flag2)
					{
						this.KeyParser = new RsaPublicKeyParser();
						this.KeyParser.Decode(keyBytes, 0);
					}
					else
					{
						bool flag3 = TextHelper2.Matches<string, string>(Algorithm.PrefixCodec.Oid, "1.2.840.10040.4.1", 250, 205);
						if (flag3)
						{
							this.KeyParser = new BitStringDecoder();
							this.KeyParser.Decode(keyBytes, 0);
						}
						else
						{
							bool flag4 = TextHelper2.Matches<string, string>(Algorithm.PrefixCodec.Oid, "1.2.840.10045.2.1", 817, 774);
							if (!flag4)
							{
								throw new ConnectionException(KeyFormatErrorCode, "Unrecognized public key format.");
							}
							// For this identifier, the raw bit string is kept as the key without
							// further parsing.
							this.KeyParser = PublicKeyBits;
						}
					}
					position = SkipEndOfContents(buffer, position);
					result = position;
				}
			}
			return result;
		}
		internal static Delegate RemoveDelegate<T0, T1>(T1 source, T0 value, char key, char check) where T0 : Delegate where T1 : Delegate
		{
			Delegate result = null;
			// Removes value from source only when key XOR check is 108; otherwise it returns null.
			bool valid = ((key ^ check) - 108) == 0;
			if (valid)
			{
				result = Delegate.Remove(source, value);
			}
			return result;
		}
	}
}
