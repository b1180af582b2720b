/*
 * Implements DSA signing and verification over SHA-1 digests using BigNumber arithmetic. Keys come
 * from ImportParameters or, when ExportParameters finds no generator, from GenerateKeyPair.
 * GenerateKeyPair searches for a 160-bit subprime and then a prime of KeySizeValue bits, and
 * derives a generator, a private key and a public key. CreateSignature and VerifySignature share
 * the prime, subprime, generator and key fields. The sign and verify wrappers digest data with the
 * shared hash instance before calling them. A signature is r followed by s.
 */
using System;
using System.Security.Cryptography;

namespace shared30l {
	internal sealed class DsaImplementation : DsaAlgorithm {
		private const int SubprimeBits = 160;

		public DsaImplementation()
			: this(false) {}

		/// <summary>
		/// Counts prime candidates tried for the current subprime; GenerateKeyPair resets it for
		/// each subprime and gives up on that subprime after 4096.
		/// </summary>
		private int counter = 0;
		/// <summary>
		/// One Sha1Hasher instance serves key generation and every sign and verify wrapper, so
		/// calls on the same object share it.
		/// </summary>
		private HashAlgorithm hash = new Sha1Hasher();
		private BigNumber prime = null;
		private BigNumber subprime = null;
		private BigNumber generator = null;
		private BigNumber publicKey = null;
		private BigNumber privateKey = null;
		private BigNumber seed = null;
		private bool enforceKeySize = false;

		public DsaImplementation(bool enforceKeySize) {
			this.enforceKeySize = enforceKeySize;
			// Key sizes from 512 to 1024 bits in 64-bit steps are legal, and 1024 is the default
			// size GenerateKeyPair uses.
			base.LegalKeySizesValue = new KeySizes[] {new KeySizes(0x200, 0x0400, 0x40)};
			base.KeySizeValue = 0x0400;
		}

		public override byte[] CreateSignature(byte[] rgbHash) {
			if (rgbHash == null)
				throw new ArgumentNullException("rgbHash");
			if (generator == null)
				throw new CryptographicException("DSA parameters not set.");
			if (privateKey == null)
				throw new CryptographicException("Cannot sign without a private key.");
			int length = subprime.a() / 0x08;
			BigNumber nonce;
			// Redraws until the nonce compares above BigNumber.bue and below the subprime.
			do {
				nonce = new BigNumber(0x01, BufferFiller.j(length));
			} while (nonce.rG(BigNumber.bue) <= 0 || nonce.rG(subprime) >= 0);
			// A digest longer than subprime.a() / 8 bytes keeps only its leading bytes; for a
			// 32-byte digest and a value of 20, the first 20 bytes are used.
			if (rgbHash.Length > subprime.a() / 8) Array.Resize(ref rgbHash, subprime.a() / 8);
			BigNumber hashValue = new BigNumber(0x01, rgbHash);
			BigNumber r = generator.o(nonce, prime).b(subprime);
			BigNumber nonceInverse = nonce.rm(subprime);
			BigNumber sum = hashValue.h(privateKey.N(r));
			BigNumber product = nonceInverse.N(sum);
			BigNumber s = product.b(subprime);
			// The output is r's bytes followed by s's bytes; VerifySignature reads r from bytes 0
			// to 19 and s from bytes 20 to 39.
			byte[] buffer = BufferFiller.v(r);
			byte[] buffer1 = BufferFiller.v(s);
			byte[] buffer2 = new byte[buffer.Length + buffer1.Length];
			BufferCopier.c(buffer, 0, buffer2, 0, buffer.Length);
			BufferCopier.c(buffer1, 0, buffer2, buffer.Length, buffer1.Length);

			return buffer2;
		}

		//Generator of random DSA key
		private void GenerateKeyPair() {
			Random rand = new Random();
			byte[] seedBytes = new byte[0x14];
			bool found = false;
			do {
				do {
					MelmeTro.RSBHttpModule.FillPseudoRandomBytes(rand, seedBytes, 941, 905);
					seed = new BigNumber(0x01, seedBytes);
					// buffer holds a value derived from the seed with BigNumber.buf and reduced
					// against TwoPow160. Its digest is XORed with the digest of the seed bytes to
					// form the subprime candidate.
					byte[] buffer = BufferFiller.v(seed.h(BigNumber.buf).b(TwoPow160));
					byte[] buffer2 = DotStuffedFileReader.ComputeHash(hash, seedBytes, 352, 366);
					byte[] buffer3 = DotStuffedFileReader.ComputeHash(hash, buffer, 509, 499);
					byte[] buffer4 = new byte[0x14];

					for (int i = 0; i < buffer4.Length; i++) {
						buffer4[i] = (byte)(buffer2[i] ^ buffer3[i]);
					}

					// The high bit of the first byte and the low bit of the last byte are set
					// before testing. The inner loop draws a new seed until subprime.ra(0x14) is
					// true.
					buffer4[0] |= 0x80;
					buffer4[0x13] |= 0x01;
					subprime = new BigNumber(0x01, buffer4);
				}
				while (!subprime.ra(0x14));

				int offset = 0x02;
				// For the default 1024-bit size, blockCount is 1023 / 160 = 6 and remainderBits is
				// 63, so each candidate combines seven digests and the last is limited by
				// remainderBits.
				int blockCount = (KeySizeValue - 0x01) / 0xA0;
				int remainderBits = (KeySizeValue - 0x01) % 0xA0;
				BigNumber sum = null;
				counter = 0;
				// Up to 4096 candidates are tried per subprime, each from new digest inputs as
				// offset advances by blockCount + 1; if all fail, the outer loop draws a new seed
				// and subprime.
				while (counter < 0x1000) {
					for (int i = 0; i <= blockCount; i++) {
						byte[] buffer5 = BufferFiller.v(seed.h(BigNumber.m(offset)).h(BigNumber.m(i)).b(TwoPow160));

						BigNumber block = new BigNumber(0x01, DotStuffedFileReader.ComputeHash(hash, buffer5, 256, 270));
						if (i == 0)
							sum = block;
						else if (i == blockCount)
							sum = sum.h(block.b(Two.o(remainderBits)).N(Two.o(i * 0xA0)));
						else
							sum = sum.h(block.N(Two.o(i * 0xA0)));
					}

					BigNumber candidate = sum.h(Two.o(KeySizeValue - 0x01));
					BigNumber remainder = candidate.b(Two.N(subprime));

					// The candidate is adjusted by its remainder against twice the subprime before
					// the bit-length and ra(0x0A) tests below.
					prime = candidate.y(remainder.y(BigNumber.buf));

					//Accept the candidate when it has the full bit length and is probably prime
					if (prime.rG(Two.o(KeySizeValue - 0x01)) >= 0 && prime.ra(0x0A)) {
						found = true;
						break;
					}

					offset = offset + blockCount + 0x01;
					counter++;
				}
			} while (!found);

			// h starts at Two and advances by BigNumber.buf until the value from h, exponent and
			// prime compares above BigNumber.buf, or h reaches the bound derived from prime.
			BigNumber h = Two;
			BigNumber exponent = prime.y(BigNumber.buf).T(subprime);
			while (h.rG(prime.y(BigNumber.buf)) < 0) {
				generator = h.o(exponent, prime);
				if (generator.rG(BigNumber.buf) > 0)
					break;
				h = h.h(BigNumber.buf);
			}

			//private key
			using (RandomNumberGenerator rng = RandomNumberGenerator.Create()) {
				byte[] keyBytes = new byte[0x14];
				// Redraws 20 random bytes until the private key lies strictly between
				// BigNumber.bue and the subprime, the same range the nonce uses.
				do {
					rng.GetBytes(keyBytes);
					privateKey = new BigNumber(0x01, keyBytes);
				} while (privateKey.rG(BigNumber.bue) <= 0 || privateKey.rG(subprime) >= 0);
			}

			//public key
			publicKey = generator.o(privateKey, prime);
		}

		public override DSAParameters ExportParameters(bool includePrivateParameters) {
			// Generate a new key pair when no parameters are set
			if (generator == null)
				GenerateKeyPair();

			DSAParameters parameters = default(DSAParameters);
			parameters.P = BufferFiller.v(prime);
			parameters.Q = BufferFiller.v(subprime);
			parameters.G = BufferFiller.v(generator);
			parameters.Y = BufferFiller.v(publicKey);
			// X stays null unless private parameters are requested.
			if (includePrivateParameters)
				parameters.X = BufferFiller.v(privateKey);

			return parameters;
		}

		//Import key values
		public override void ImportParameters(DSAParameters parameters) {
			BigNumber primeValue = null;
			BigNumber subprimeValue = null;
			// && binds tighter than ||, so rejection happens when P, Q or G is missing, P or Q
			// gives 0 from rm(), or Y and X are both missing; primeValue and subprimeValue are
			// assigned only as the checks reach them.
			if (parameters.P == null || (primeValue = new BigNumber(0x01, parameters.P)).rm() == 0 || parameters.Q == null || (subprimeValue = new BigNumber(0x01, parameters.Q)).rm() == 0 || parameters.G == null || parameters.Y == null && parameters.X == null)
				throw new CryptographicException("Specified DSA parameters are invalid.");

			// With enforceKeySize set, primeValue.b() is checked against LegalKeySizesValue by
			// BufferFiller.d, and BufferFiller.rK is called when that check fails.
			if (enforceKeySize && !BufferFiller.d(LegalKeySizesValue, primeValue.b()))
				BufferFiller.rK(LegalKeySizesValue);

			prime = primeValue;
			subprime = subprimeValue;
			generator = new BigNumber(0x01, parameters.G);
			// A missing Y or X clears the stored value, so nothing from an earlier key remains; an
			// X-only key can still verify.
			if (parameters.Y != null)
				publicKey = new BigNumber(0x01, parameters.Y);
			else
				publicKey = null;

			if (parameters.X != null)
				privateKey = new BigNumber(0x01, parameters.X);
			else
				privateKey = null;

		}

		public byte[] SignStream(ByteStream stream) {
			return CreateSignature(AssemblyOperationFinder.K(hash, stream, 736, 657));
		}

		public byte[] SignBytes(byte[] data) {
			return this.SignSegment(data, 0x00, data.Length);
		}

		public byte[] SignSegment(byte[] data, int offset, int count) {
			return CreateSignature(MelmeTro.FeedOps.Sort.ComputeDigest(hash, data, offset, count, 950, 907));
		}

		public byte[] SignHashWithAlgorithm(byte[] rgbHash, string algorithm) {
			if (rgbHash == null)
				throw new ArgumentNullException("rgbHash");
			// A null algorithm is accepted; any other name must match the SHA-1 name or its object
			// identifier.
			if (algorithm != null && !StringChecks.p(algorithm, "SHA1", 947, 976) && !StringChecks.p(algorithm, "1.3.14.3.2.26", 858, 825))
				throw new CryptographicException("DSA signatures require SHA1.");
			return CreateSignature(rgbHash);
		}

		public bool VerifyData(byte[] data, byte[] signature) {
			return this.VerifySignature(DotStuffedFileReader.ComputeHash(hash, data, 876, 866), signature);
		}

		public bool VerifyHashWithAlgorithm(byte[] rgbHash, string algorithm, byte[] signature) {
			if (rgbHash == null)
				throw new ArgumentNullException("rgbHash");
			if (algorithm != null && !StringChecks.p(algorithm, "SHA1", 513, 610) && !StringChecks.p(algorithm, "1.3.14.3.2.26", 298, 329))
				throw new CryptographicException("DSA signatures require SHA1.");
			return this.VerifySignature(rgbHash, signature);
		}

		public override bool VerifySignature(byte[] rgbHash, byte[] rgbSignature) {
			if (rgbHash == null)
				throw new ArgumentNullException("rgbHash");

			if (rgbSignature == null)
				throw new ArgumentNullException("rgbSignature");

			if (generator == null)
				throw new CryptographicException("DSA parameters not set.");

			byte[] buffer = new byte[0x14];
			BufferCopier.c(rgbSignature, 0x00, buffer, 0x00, 0x14);
			byte[] buffer1 = new byte[0x14];
			BufferCopier.c(rgbSignature, 0x14, buffer1, 0x00, 0x14);

			BigNumber r = new BigNumber(0x01, buffer);
			BigNumber s = new BigNumber(0x01, buffer1);
			// An r or s outside the open range between BigNumber.bue and the subprime fails at
			// once, with no further arithmetic.
			if (r.rG(BigNumber.bue) <= 0 || r.rG(subprime) >= 0 || s.rG(BigNumber.bue) <= 0 || s.rG(subprime) >= 0)
				return false;
			if (rgbHash.Length > subprime.a() / 8) Array.Resize(ref rgbHash, subprime.a() / 8);
			BigNumber hashValue = new BigNumber(0x01, rgbHash);

			BigNumber w = s.rm(subprime);
			BigNumber product1 = hashValue.N(w);
			BigNumber u1 = product1.b(subprime);

			BigNumber product2 = r.N(w);
			BigNumber u2 = product2.b(subprime);

			BigNumber power1 = generator.o(u1, prime);
			// When only a private key was imported, the public value is recomputed here from
			// generator, privateKey and prime.
			BigNumber power2 = (publicKey ?? generator.o(privateKey, prime)).o(u2, prime);
			BigNumber product3 = power1.N(power2);
			BigNumber reduced = product3.b(prime);
			BigNumber v = reduced.b(subprime);

			// The signature is valid when v, derived from the hash, s and r, matches r.
			return TimerEntry.ObjectsEqual(v, r, 0x67, 0x3f);
		}

		public override string KeyAlgorithm {
			get { return null; }
		}

		public override string SignatureAlgorithmUri {
			get { return "http://www.w3.org/2000/09/xmldsig#dsa-sha1"; }
		}

		~DsaImplementation() {
			Dispose(false);
		}

		protected override void Dispose(bool disposing) {
		}

		/// <summary>
		/// Two is declared before TwoPow160 because static initializers run in textual order and
		/// TwoPow160 is computed from Two.
		/// </summary>
		private static BigNumber Two = BigNumber.m(0x02L);
		private static BigNumber TwoPow160 = Two.o(0xA0);

	}
}
