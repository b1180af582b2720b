/*
 * Signs and verifies hashes with a DSA-style key whose domain values and key pair are either
 * imported through DSAParameters or generated on first export. The file also declares abstract key
 * bases and small helpers that only forward to framework calls. DsaSignatureAlgorithm keeps its
 * state in keyData, privateKey and the inherited fields B, r, s and y. ImportParameters or
 * GenerateParameters fill that state, and CreateSignature and VerifySignature read it.
 * CreateSignature generates nothing itself, so a caller must import parameters or call
 * ExportParameters before signing. Signatures leave in raw or DER-like form as keyData.Attempts
 * selects, and verification accepts either layout.
 */
using System;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Net.Mime;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using MelmeTro;
using MelmeTro.As2connectorOps;

namespace AS2Connector34y
{
	/// <summary>
	/// Keys and domain values stay null until ImportParameters or GenerateParameters sets them; y,
	/// a Sha1Hash, hashes data for SignData, SignSegment and VerifyData, and keyData.Attempts picks
	/// the output layout of CreateSignature.
	/// </summary>
	internal sealed class DsaSignatureAlgorithm : SignatureAlgorithmBase
	{
		public DsaSignatureAlgorithm() : this(false)
		{
		}

		/// <summary>
		/// Allowed key sizes run from 512 to 4096 bits in steps of 64, with 1024 as the default;
		/// Attempts starts at 0 so signatures come out raw, and restrictKeySizes ends in p, which
		/// ImportParameters consults.
		/// </summary>
		public DsaSignatureAlgorithm(bool restrictKeySizes)
		{
			this.keyData = new EdiUnloadFile.HostResolution();
			this.generationCounter = 0;
			this.y = new Sha1Hash();
			this.B = null;
			this.r = null;
			KeySizes[] array = new KeySizes[1];
			array[0] = new KeySizes(512, 4096, 64);
			this.LegalKeySizesValue = array;
			this.KeySizeValue = 1024;
			this.keyData.Primary = null;
			this.keyData.Secondary = null;
			this.privateKey = null;
			this.s = null;
			this.p = false;
			this.keyData.Attempts = 0;
			this.p = restrictKeySizes;
		}

		public override byte[] CreateSignature(byte[] rgbHash)
		{
			bool flag = rgbHash == null;
			if (flag)
			{
				throw new ArgumentNullException("rgbHash");
			}
			flag = this.keyData.Primary == null;
			if (flag)
			{
				throw new CryptographicException("DSA parameters not set.");
			}
			flag = this.privateKey == null;
			if (flag)
			{
				throw new CryptographicException("Cannot sign without a private key.");
			}
			// The width of each signature half comes from r.J() divided by 8; a value of 160 gives
			// 20 bytes, so a raw signature is 40 bytes and the DER-like one 46.
			int bytes = this.r.J() / 8;
			for (;;)
			{
				byte[] array = BitMath.c(bytes);
				BigNumber nonce = new BigNumber(1, array);
				// A nonce not strictly between the constant it and the order is drawn again.
				if (nonce.Us(BigNumber.it) <= 0 || nonce.Us(this.r) >= 0)
				{
					continue;
				}
				// Hash bytes longer than that width are cut to their leading bytes; shorter hashes
				// are used as they are, and on retries the already trimmed array is left alone.
				if (rgbHash.Length > this.r.J() / 8) Array.Resize(ref rgbHash, this.r.J() / 8);
				BigNumber hash = new BigNumber(1, rgbHash);
				BigNumber sigR = this.keyData.Primary.i(nonce, this.B).K(this.r);
				BigNumber inverse = nonce.x(this.r);
				BigNumber sum = hash.W(this.privateKey.L(sigR));
				BigNumber sigS = inverse.L(sum).K(this.r);
				byte[] rBytes = BitMath.l(sigR);
				byte[] sBytes = BitMath.l(sigS);
				// When either value encodes to a length other than the width, the pair is dropped
				// and a new nonce is drawn, so both halves always have exactly that many bytes and
				// VerifySignature can split a raw signature in half.
				flag = rBytes.Length != bytes || sBytes.Length != bytes;
				if (!flag)
				{
					byte[] signature = null;
					// Attempts 0 puts the two values back to back; Attempts 1 wraps them in a 0x30
					// tag with a length byte and gives each a 0x02 tag and one-byte length; any
					// other value breaks the loop into the "Unknown signature format" exception.
					flag = this.keyData.Attempts == 0;
					if (flag)
					{
						signature = new byte[rBytes.Length + sBytes.Length];
						GetTaskCommand.I<Array, Array>(rBytes, 0, signature, 0, rBytes.Length, 'Ǽ', 'ǅ');
						GetTaskCommand.I<Array, Array>(sBytes, 0, signature, rBytes.Length, sBytes.Length, '͇', ';');
					}
					else
					{
						flag = this.keyData.Attempts == 1;
						if (!flag)
						{
							break;
						}
						signature = new byte[rBytes.Length + sBytes.Length + 6];
						int num2 = 0;
						signature[num2++] = 48;
						// Lengths are single bytes masked to 255; with 20-byte halves the outer
						// length is 20 + 20 + 4 = 44, covering both tags, both length bytes and
						// both values.
						signature[num2++] = (byte)((rBytes.Length + sBytes.Length + 4) & 255);
						signature[num2++] = 2;
						signature[num2++] = (byte)(rBytes.Length & 255);
						GetTaskCommand.I<Array, Array>(rBytes, 0, signature, num2, rBytes.Length, 'ʀ', 'ʹ');
						num2 += rBytes.Length;
						signature[num2++] = 2;
						signature[num2++] = (byte)(sBytes.Length & 255);
						GetTaskCommand.I<Array, Array>(sBytes, 0, signature, num2, sBytes.Length, 'Ö', 'ï');
					}
					return signature;
				}
			}
			throw new CryptographicException("Unknown signature format");
		}

		private void GenerateParameters()
		{
			// Seeds come from the RandomNumberGenerator-backed SecureRandom below, and the same
			// generator later draws privateKey.
			Random random = new SecureRandom();
			byte[] seed = new byte[20];
			bool flag = false;
			while (!flag)
			{
				for (;;)
				{
					SetTaskCommand.FillRandomBytes<Random>(random, seed, 303, 346);
					this.s = new BigNumber(1, seed);
					// The second hash input is derived from s, BigNumber.d and TwoPow160, and the
					// two digests from y are XORed byte by byte into a 20-byte candidate for r.
					byte[] next = BitMath.l(this.s.W(BigNumber.d).K(DsaSignatureAlgorithm.TwoPow160));
					byte[] seedHash = HashComputer.T<HashAlgorithm>(this.y, seed, 953, 1020);
					byte[] nextHash = HashComputer.T<HashAlgorithm>(this.y, next, 914, 983);
					byte[] qBytes = new byte[20];
					int j;
					for (j = 0; j < qBytes.Length; j++)
					{
						qBytes[j] = (byte)(seedHash[j] ^ nextHash[j]);
					}
					// Setting the top bit of the first byte and the low bit of the last makes the
					// candidate a full 160-bit odd value; fresh seeds are drawn until r.Z(20)
					// accepts it.
					qBytes[0] |= 128;
					qBytes[19] |= 1;
					this.r = new BigNumber(1, qBytes);
					bool flag2 = this.r.Z(20);
					if (flag2)
					{
						break;
					}
				}
				// For the default 1024-bit size, blocks = 1023 / 160 = 6 and remainder = 1023 %
				// 160 = 63, so seven blocks (j from 0 to 6) are hashed and the last one is cut
				// using remainder.
				int offset = 2;
				int blocks = (this.KeySizeValue - 1) / 160;
				int remainder = (this.KeySizeValue - 1) % 160;
				BigNumber value = null;
				this.generationCounter = 0;
				// Each seed gets at most 4096 candidates, counted by generationCounter from zero;
				// after that the outer loop starts over with a new seed and a new r.
				while (this.generationCounter < 4096)
				{
					for (int j = 0; j <= blocks; j++)
					{
						// Each block input combines s with offset and j, so every block of every
						// attempt hashes a different value.
						byte[] block = BitMath.l(this.s.W(BigNumber.s((long)offset)).W(BigNumber.s((long)j)).K(DsaSignatureAlgorithm.TwoPow160));
						BigNumber part = new BigNumber(1, HashComputer.T<HashAlgorithm>(this.y, block, 586, 527));
						bool flag3 = j == 0;
						if (flag3)
						{
							value = part;
						}
						else
						{
							bool flag4 = j == blocks;
							if (flag4)
							{
								value = value.W(part.K(DsaSignatureAlgorithm.Two.b(remainder)).L(DsaSignatureAlgorithm.Two.b(j * 160)));
							}
							else
							{
								value = value.W(part.L(DsaSignatureAlgorithm.Two.b(j * 160)));
							}
						}
					}
					BigNumber candidate = value.W(DsaSignatureAlgorithm.Two.b(this.KeySizeValue - 1));
					BigNumber modulo = candidate.K(DsaSignatureAlgorithm.Two.L(this.r));
					this.B = candidate.D(modulo.D(BigNumber.d));
					// A candidate is kept only if it compares at least equal to Two.b(KeySizeValue
					// - 1) and passes B.Z(10); otherwise offset advances by blocks + 1 so the next
					// attempt hashes unused inputs.
					bool flag5 = this.B.Us(DsaSignatureAlgorithm.Two.b(this.KeySizeValue - 1)) >= 0 && this.B.Z(10);
					if (flag5)
					{
						flag = true;
						break;
					}
					offset = offset + blocks + 1;
					this.generationCounter++;
				}
			}
			// keyData.Primary is computed from h, exponent and B, with h stepped upward from Two
			// until the result compares greater than BigNumber.d or h is no longer below
			// B.D(BigNumber.d).
			BigNumber h = DsaSignatureAlgorithm.Two;
			BigNumber exponent = this.B.D(BigNumber.d).G(this.r);
			while (h.Us(this.B.D(BigNumber.d)) < 0)
			{
				this.keyData.Primary = h.i(exponent, this.B);
				bool flag6 = this.keyData.Primary.Us(BigNumber.d) > 0;
				if (flag6)
				{
					break;
				}
				h = h.W(BigNumber.d);
			}
			// privateKey is a 160-bit draw from the same generator, redrawn until it lies strictly
			// between BigNumber.it and r, the bounds used for nonces; keyData.Secondary is then
			// derived from Primary, privateKey and B.
			this.privateKey = new BigNumber(160, random);
			while (this.privateKey.Us(BigNumber.it) <= 0 || this.privateKey.Us(this.r) >= 0)
			{
				this.privateKey = new BigNumber(160, random);
			}
			this.keyData.Secondary = this.keyData.Primary.i(this.privateKey, this.B);
		}

		/// <summary>
		/// On an instance without parameters this generates a complete new set first, which is how
		/// a fresh instance gets keys for CreateSignature; Y is filled only when Secondary exists
		/// and X only on request.
		/// </summary>
		public override DSAParameters ExportParameters(bool includePrivateParameters)
		{
			bool flag = this.keyData.Primary == null;
			if (flag)
			{
				this.GenerateParameters();
			}
			DSAParameters result = default(DSAParameters);
			result.P = BitMath.l(this.B);
			result.Q = BitMath.l(this.r);
			result.G = BitMath.l(this.keyData.Primary);
			flag = this.keyData.Secondary != null;
			if (flag)
			{
				result.Y = BitMath.l(this.keyData.Secondary);
			}
			flag = includePrivateParameters;
			if (flag)
			{
				result.X = BitMath.l(this.privateKey);
			}
			return result;
		}

		/// <summary>
		/// P and Q must be present with nonzero Q() values, G must be present, and Y or X must be
		/// given, or the import throws before any field changes.
		/// </summary>
		public override void ImportParameters(DSAParameters parameters)
		{
			BigNumber prime = null;
			BigNumber order = null;
			bool flag = false;
			if (parameters.P != null)
			{
				prime = new BigNumber(1, parameters.P);
				if (prime.Q() != 0 && parameters.Q != null)
				{
					order = new BigNumber(1, parameters.Q);
					if (order.Q() != 0 && parameters.G != null)
					{
						flag = (parameters.Y != null || parameters.X != null);
					}
				}
			}
			bool flag2 = !flag;
			if (flag2)
			{
				throw new CryptographicException("Specified DSA parameters are invalid.");
			}
			// BitMath.V is called only when p is set and BitMath.f rejects the prime size;
			// KeySizeValue is then taken from the prime either way.
			flag2 = (this.p && !BitMath.f(this.LegalKeySizesValue, prime.J()));
			if (flag2)
			{
				BitMath.V(this.LegalKeySizesValue);
			}
			this.KeySizeValue = prime.J();
			this.B = prime;
			this.r = order;
			this.keyData.Primary = new BigNumber(1, parameters.G);
			// A missing Y or X clears the stored value, so a key imported without X cannot sign
			// and CreateSignature throws.
			flag2 = parameters.Y != null;
			if (flag2)
			{
				this.keyData.Secondary = new BigNumber(1, parameters.Y);
			}
			else
			{
				this.keyData.Secondary = null;
			}
			flag2 = parameters.X != null;
			if (flag2)
			{
				this.privateKey = new BigNumber(1, parameters.X);
			}
			else
			{
				this.privateKey = null;
			}
		}

		/// <summary>
		/// A null buffer fails at buffer.Length with a NullReferenceException before any hashing.
		/// </summary>
		public byte[] SignData(byte[] buffer)
		{
			return this.SignSegment(buffer, 0, buffer.Length);
		}

		public byte[] SignSegment(byte[] buffer, int offset, int count)
		{
			// The segment is hashed with y and the digest goes straight to CreateSignature, which
			// trims it to the signature width.
			return this.CreateSignature(CryptoHelper.ComputeHashBytes<HashAlgorithm>(this.y, buffer, offset, count, 516, 627));
		}

		public byte[] SignHash(byte[] rgbHash, string str)
		{
			bool flag = rgbHash == null;
			if (flag)
			{
				throw new ArgumentNullException("rgbHash");
			}
			// The name only gates the call: the hash bytes are signed unchanged whichever
			// algorithm is named, and a null name raises CryptographicException, not
			// ArgumentNullException. The last two names are compared with string.Equals.
			flag = (str == null || (!ConnectorBase.AreEqual<string, string>(str, "SHA1", 147, 'ª') && !ConnectorBase.AreEqual<string, string>(str, "1.3.14.3.2.26", 424, 'Ƒ') && !ConnectorBase.AreEqual<string, string>(str, "SHA256", 496, 'ǉ') && !ConnectorBase.AreEqual<string, string>(str, "2.16.840.1.101.3.4.2.1", 463, 'Ƕ') && !ConnectorBase.AreEqual<string, string>(str, "SHA384", 679, 'ʞ') && !ConnectorBase.AreEqual<string, string>(str, "2.16.840.1.101.3.4.2.2", 81, 'h') && !ConnectorBase.AreEqual<string, string>(str, "SHA512", 984, 'ϡ') && !ConnectorBase.AreEqual<string, string>(str, "2.16.840.1.101.3.4.2.3", 197, 'ü') && !ConnectorBase.AreEqual<string, string>(str, "SHA224", 847, 'Ͷ') && !str.Equals("2.16.840.1.101.3.4.2.4") && !str.Equals("RIPEMD160")));
			byte[] result;
			if (!flag)
			{
				result = this.CreateSignature(rgbHash);
			}
			else
			{
				throw new CryptographicException("DSA signatures require SHA1, SHA256, SHA384, SHA512, SHA224, or RIPEMD160.");
			}
			return result;
		}

		public bool VerifyData(byte[] rgbData, byte[] rgbSignature)
		{
			return this.VerifySignature(HashComputer.T<HashAlgorithm>(this.y, rgbData, 150, 211), rgbSignature);
		}

		/// <summary>
		/// Mirrors SignHash: the same names pass the gate, and the hash goes to VerifySignature
		/// without being rehashed.
		/// </summary>
		public bool VerifyHash(byte[] rgbHash, string str, byte[] rgbSignature)
		{
			bool flag = rgbHash == null;
			if (flag)
			{
				throw new ArgumentNullException("rgbHash");
			}
			flag = (str == null || (!ConnectorBase.AreEqual<string, string>(str, "SHA1", 733, 'ˤ') && !ConnectorBase.AreEqual<string, string>(str, "1.3.14.3.2.26", 398, 'Ʒ') && !ConnectorBase.AreEqual<string, string>(str, "SHA256", 357, 'Ŝ') && !ConnectorBase.AreEqual<string, string>(str, "2.16.840.1.101.3.4.2.1", 886, '\u034F') && !ConnectorBase.AreEqual<string, string>(str, "SHA384", 985, 'Ϡ') && !ConnectorBase.AreEqual<string, string>(str, "2.16.840.1.101.3.4.2.2", 773, '̼') && !ConnectorBase.AreEqual<string, string>(str, "SHA512", 412, 'ƥ') && !ConnectorBase.AreEqual<string, string>(str, "2.16.840.1.101.3.4.2.3", 299, 'Ē') && !ConnectorBase.AreEqual<string, string>(str, "SHA224", 778, '̳') && !str.Equals("2.16.840.1.101.3.4.2.4") && !str.Equals("RIPEMD160")));
			bool result;
			if (!flag)
			{
				result = this.VerifySignature(rgbHash, rgbSignature);
			}
			else
			{
				throw new CryptographicException("DSA signatures require SHA1, SHA256, SHA384, SHA512, SHA224, or RIPEMD160.");
			}
			return result;
		}

		public override bool VerifySignature(byte[] rgbHash, byte[] rgbSignature)
		{
			bool flag = rgbHash == null;
			if (flag)
			{
				throw new ArgumentNullException("rgbHash");
			}
			flag = (rgbSignature == null);
			if (flag)
			{
				throw new ArgumentNullException("rgbSignature");
			}
			flag = (this.keyData.Primary == null);
			if (flag)
			{
				throw new CryptographicException("DSA parameters not set.");
			}
			byte[] rBytes;
			byte[] sBytes;
			// In the DER-like layout index 3 holds the first length and the value starts at index
			// 4; the second length follows that value and its 0x02 tag, so with 20-byte halves it
			// sits at index 25 with data from 26.
			flag = DsaSignatureAlgorithm.IsDerEncoded(rgbSignature);
			if (flag)
			{
				int num = 3;
				rBytes = new byte[(int)rgbSignature[num++]];
				GetTaskCommand.I<Array, Array>(rgbSignature, num, rBytes, 0, rBytes.Length, 'ϲ', 'ϋ');
				num += rBytes.Length + 1;
				sBytes = new byte[(int)rgbSignature[num++]];
				GetTaskCommand.I<Array, Array>(rgbSignature, num, sBytes, 0, sBytes.Length, '͝', 'ͤ');
			}
			else
			{
				// A raw signature is split with r taking the first half of the bytes and s the
				// rest.
				int half = rgbSignature.Length / 2;
				// An odd length gives s the extra byte: a 41-byte signature yields 20 bytes for r
				// and 21 for s.
				rBytes = new byte[half];
				GetTaskCommand.I<Array, Array>(rgbSignature, 0, rBytes, 0, half, 'Ê', 'ó');
				sBytes = new byte[rgbSignature.Length - half];
				GetTaskCommand.I<Array, Array>(rgbSignature, half, sBytes, 0, rgbSignature.Length - half, 'Ƞ', 'ș');
			}
			BigNumber sigR = new BigNumber(1, rBytes);
			BigNumber sigS = new BigNumber(1, sBytes);
			// A value outside the open range from BigNumber.it to r makes verification return
			// false rather than throw.
			if (sigR.Us(BigNumber.it) <= 0 || sigR.Us(this.r) >= 0 || sigS.Us(BigNumber.it) <= 0 || sigS.Us(this.r) >= 0)
			{
				return false;
			}
			if (rgbHash.Length > this.r.J() / 8) Array.Resize(ref rgbHash, this.r.J() / 8);
			BigNumber hash = new BigNumber(1, rgbHash);
			BigNumber inverse = sigS.x(this.r);
			BigNumber u1 = hash.L(inverse).K(this.r);
			BigNumber u2 = sigR.L(inverse).K(this.r);
			BigNumber v1 = this.keyData.Primary.i(u1, this.B);
			// Without a stored Secondary, the public value is recomputed from Primary, privateKey
			// and B, so verification then depends on the private key.
			BigNumber v2 = (this.keyData.Secondary ?? this.keyData.Primary.i(this.privateKey, this.B)).i(u2, this.B);
			BigNumber v = v1.L(v2).K(this.B).K(this.r);
			// The signature is accepted only when the value built from v1 and v2 equals sigR.
			return v.Equals(sigR);
		}

		/// <summary>
		/// No key exchange is offered, so this returns null.
		/// </summary>
		public override string KeyExchangeAlgorithm
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// Returns the XML-signature identifier for DSA with SHA-1, matching the Sha1Hash held in
		/// y.
		/// </summary>
		public override string SignatureAlgorithm
		{
			get
			{
				return "http://www.w3.org/2000/09/xmldsig#dsa-sha1";
			}
		}

		/// <summary>
		/// The finalizer runs Dispose with false, and Dispose does no work, so nothing is released
		/// on either path.
		/// </summary>
		~DsaSignatureAlgorithm()
		{
			this.Dispose(false);
		}

		protected override void Dispose(bool disposing)
		{
		}

		/// <summary>
		/// Checks only the outer shape: at least six bytes, a 0x30 tag whose length fits, a 0x02
		/// tag, a skip over the first value to a second 0x02 tag, and a second length ending inside
		/// the array. For 46 bytes with 20-byte halves, 1 + 44 fits, the second tag is at 24, and
		/// 25 + 20 = 45 is below 46.
		/// </summary>
		private static bool IsDerEncoded(byte[] a)
		{
			bool flag = a == null || a.Length < 6;
			bool result;
			if (flag)
			{
				result = false;
			}
			else
			{
				int num = 0;
				flag = (a[num++] != 48);
				if (flag)
				{
					result = false;
				}
				else
				{
					// num is read before num++ advances it, so this compares 1 plus the length
					// byte against the array length.
					flag = (num + (int)a[num++] > a.Length);
					if (flag)
					{
						result = false;
					}
					else
					{
						flag = (a[num++] != 2);
						if (flag)
						{
							result = false;
						}
						else
						{
							num += a[num] + 1;
							flag = (num >= a.Length);
							if (flag)
							{
								result = false;
							}
							else
							{
								flag = (a[num++] != 2);
								if (flag)
								{
									result = false;
								}
								else
								{
									result = (num + (int)a[num] < a.Length);
								}
							}
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Every draw of this Random comes from a RandomNumberGenerator instead of a seeded
		/// sequence.
		/// </summary>
		private sealed class SecureRandom : Random
		{
			private readonly RandomNumberGenerator generator = RandomNumberGenerator.Create();

			protected override double Sample()
			{
				byte[] buffer = new byte[8];
				this.generator.GetBytes(buffer);
				// Dropping the low 11 bits leaves 53 random bits, and dividing by 2^53 yields a
				// double in [0, 1) that is exactly representable.
				return (BitConverter.ToUInt64(buffer, 0) >> 11) / (double)(1UL << 53);
			}

			public override int Next()
			{
				return (int)(this.Sample() * int.MaxValue);
			}

			public override int Next(int minValue, int maxValue)
			{
				// The span is computed in long, so int.MinValue to int.MaxValue does not overflow,
				// and because Sample stays below 1 the result stays below maxValue.
				return (int)(minValue + (long)((maxValue - (long)minValue) * this.Sample()));
			}

			public override void NextBytes(byte[] buffer)
			{
				this.generator.GetBytes(buffer);
			}
		}

		private int generationCounter;

		private BigNumber privateKey;

		private EdiUnloadFile.HostResolution keyData;

		/// <summary>
		/// Two must stay declared before TwoPow160: static initializers run in textual order, and
		/// TwoPow160 is built from Two.
		/// </summary>
		private static BigNumber Two = BigNumber.s(2L);

		private static BigNumber TwoPow160 = DsaSignatureAlgorithm.Two.b(160);
	}

	/// <summary>
	/// GetCaptureValue returns the capture's text and ignores b and d.
	/// </summary>
	internal abstract class AsymmetricKeyBase : AsymmetricAlgorithm
	{
		internal byte[] KeyData;

		internal int KeyLength;

		public abstract KeyState GetKeyState(bool p0);

		public abstract void SetKeyState(KeyState p0);

		protected AsymmetricKeyBase()
		{
		}

		internal static string GetCaptureValue<T0>(T0 capture, char b, short d) where T0 : Capture
		{
			return capture.Value;
		}
	}

	internal sealed class KeyState
	{
		public KeyState()
		{
		}

		/// <summary>
		/// These helpers forward to Socket.Shutdown and Encoding.GetChars; the trailing arguments
		/// play no part.
		/// </summary>
		internal static void ShutdownSocket<T0>(T0 socket, SocketShutdown how, char d, int e) where T0 : Socket
		{
			socket.Shutdown(how);
		}

		internal static char[] DecodeChars<T0>(T0 encoding, byte[] bytes, int index, int count, int h, short i) where T0 : Encoding
		{
			return encoding.GetChars(bytes, index, count);
		}

		public int Size;

		public byte[] MainBytes = null;

		public byte[] WorkBytes = null;

		public byte[] SaltBytes = null;

		/// <summary>
		/// LayoutKind.Auto lets the runtime reorder these fields, so the struct has no fixed layout
		/// for native code.
		/// </summary>
		[StructLayout(LayoutKind.Auto)]
		internal struct KeyContext
		{
			internal bool IsReady;

			internal StringList Primary;

			internal StringList Secondary;

			internal StringList Tertiary;

			internal SegmentArrayList Context;
		}
	}

	internal abstract class SignatureKeyBase : AsymmetricAlgorithm
	{
		internal BigNumber Modulus;

		internal BigNumber Order;

		public abstract byte[] FormatSignature(byte[][] p0);

		public abstract byte[][] ParseSignature(byte[] p0);

		public abstract KeyInfo GetKeyInfo(bool p0);

		public abstract void SetKeyInfo(KeyInfo p0);

		/// <summary>
		/// XML import does nothing, and export always returns an empty string whatever
		/// includePrivateParameters says.
		/// </summary>
		public override void FromXmlString(string xmlString)
		{
		}

		public override string ToXmlString(bool includePrivateParameters)
		{
			return "";
		}

		protected SignatureKeyBase()
		{
		}

		/// <summary>
		/// Returns the response carried by the WebException, ignoring b and d; it can be null when
		/// the failure produced no response.
		/// </summary>
		internal static WebResponse GetWebResponse<T0>(T0 exception, short b, int d) where T0 : WebException
		{
			return exception.Response;
		}
	}
}
