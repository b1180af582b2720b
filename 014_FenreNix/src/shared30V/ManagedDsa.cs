/*
 * DSA signing and verification over BigNumber values, with p, q, g, y and x held in ck, O, k, u
 * and cl, the same mapping ExportParameters uses. ImportParameters can fill these fields.
 * Otherwise ExportParameters runs GenerateParameters while k is still null, producing a fresh
 * parameter set and key pair. CreateSignature and VerifySignature need k and exchange 40-byte
 * signatures holding r then s. SignStream, SignSegment and VerifyData first turn their input into
 * a digest through helpers given cj. SignHash and VerifyHash refuse any named algorithm that
 * AlgorithmNameComparer does not match to "SHA1" or the dotted identifier they check.
 */
namespace shared30v
{
	internal sealed partial class ManagedDsa : DsaAlgorithm
	{
		public ManagedDsa() : this(false)
		{
		}

		/// <summary>
		/// Legal key sizes run from 512 to 1024 bits in 64-bit steps, with 1024 as the default. cn
		/// records whether ImportParameters tests an imported prime against these sizes.
		/// </summary>
		public ManagedDsa(bool enforceLegalKeySizes)
		{
			this.ci = 0;
			this.cj = new EntropySource();
			this.ck = null;
			this.O = null;
			this.k = null;
			this.u = null;
			this.cl = null;
			this.cm = null;
			this.cn = false;
			this.cn = enforceLegalKeySizes;

			System.Security.Cryptography.KeySizes[] legalKeySizes = new System.Security.Cryptography.KeySizes[1];
			legalKeySizes[0] = new System.Security.Cryptography.KeySizes(512, 1024, 64);
			this.LegalKeySizesValue = legalKeySizes;
			this.KeySizeValue = 1024;
		}

		static ManagedDsa()
		{
			RuntimeInitializer.O();
			ManagedDsa.cg = BigNumber.C(2L);
			ManagedDsa.ch = ManagedDsa.cg.l(160);
		}

		public override byte[] CreateSignature(byte[] rgbHash)
		{
			if (rgbHash == null)
			{
				throw new System.ArgumentNullException("rgbHash");
			}

			if (this.k == null)
			{
				throw new System.Security.Cryptography.CryptographicException("DSA parameters not set.");
			}

			if (this.cl == null)
			{
				throw new System.Security.Cryptography.CryptographicException("Cannot sign without a private key.");
			}

			// The nonce draws O.o()/8 bytes, the same count the hash is cut to below.
			int length = this.O.o() / 8;
			byte[] nonceBytes = ArrayConverter.v(length);
			BigNumber nonce = new BigNumber(1, nonceBytes);

			// The nonce is redrawn until it lies above BigNumber.axm and below the order.
			while (nonce.Xo(BigNumber.axm) <= 0 || nonce.Xo(this.O) >= 0)
			{
				nonceBytes = ArrayConverter.v(length);
				nonce = new BigNumber(1, nonceBytes);
			}

			// A longer hash keeps only its first O.o()/8 bytes: with a 32-byte hash and an O.o()
			// of 160, 20 bytes remain. Array.Resize copies into a new array, so the caller's
			// buffer is not changed.
			if (rgbHash.Length > this.O.o() / 8) System.Array.Resize(ref rgbHash, this.O.o() / 8);
			BigNumber hash = new BigNumber(1, rgbHash);
			BigNumber r = this.k.r(nonce, this.ck).D(this.O);
			BigNumber nonceInverse = nonce.b(this.O);
			BigNumber sum = hash.m(this.cl.y(r));
			BigNumber s = nonceInverse.y(sum).D(this.O);
			byte[] rBytes = ArrayConverter.c(r);
			byte[] sBytes = ArrayConverter.c(s);
			// r and s are each left-padded with zeros to 20 bytes. VerifySignature reads them
			// back as two fixed 20-byte halves.
			byte[] signature = new byte[40];
			// For example, a 19-byte r is copied starting at index 1, which leaves byte 0 as zero.
			ArrayCopier.x(rBytes, 0, signature, 20 - rBytes.Length, rBytes.Length);
			ArrayCopier.x(sBytes, 0, signature, 40 - sBytes.Length, sBytes.Length);
			return signature;
		}

		private void GenerateParameters()
		{
			System.Security.Cryptography.RandomNumberGenerator random = System.Security.Cryptography.RandomNumberGenerator.Create();
			byte[] seed = new byte[20];
			bool found = false;

			// The inner loop draws new seeds until O.XI(20) holds. The loop below then gets up to
			// 4096 tries, counted in ci, to build ck. If every try fails, found stays false and a
			// new seed and order are drawn.
			while (!found)
			{
				while (true)
				{
					random.GetBytes(seed);
					this.cm = new BigNumber(1, seed);
					byte[] nextSeed = ArrayConverter.c(this.cm.m(BigNumber.d).D(ManagedDsa.ch));
					byte[] seedHash = HashHelper.g(this.cj, seed, 864, 768);
					byte[] nextSeedHash = HashHelper.g(this.cj, nextSeed, 451, 419);
					byte[] orderBytes = new byte[20];

					for (int index = 0; index < orderBytes.Length; index++)
					{
						// Each order byte is the XOR of the same byte from the digests of seed and
						// nextSeed, so both digests must be at least 20 bytes long.
						orderBytes[index] = (byte)(seedHash[index] ^ nextSeedHash[index]);
					}

					orderBytes[0] |= 128;
					orderBytes[19] |= 1;
					this.O = new BigNumber(1, orderBytes);

					if (this.O.XI(20))
					{
						break;
					}
				}

				int offset = 2;
				// For the default 1024-bit key, blockCount is 1023 / 160 = 6 and remainderBits is
				// 1023 % 160 = 63. Each try therefore combines seven blocks, 0 to 6, and the last
				// one is reduced using 63.
				int blockCount = (this.KeySizeValue - 1) / 160;
				int remainderBits = (this.KeySizeValue - 1) % 160;
				BigNumber accumulated = null;
				this.ci = 0;

				while (this.ci < 4096)
				{
					for (int block = 0; block <= blockCount; block++)
					{
						byte[] blockSeed = ArrayConverter.c(this.cm.m(BigNumber.C(offset)).m(BigNumber.C(block)).D(ManagedDsa.ch));
						BigNumber blockValue = new BigNumber(1, HashHelper.g(this.cj, blockSeed, 14, 110));

						if (block == 0)
						{
							accumulated = blockValue;
						}
						else
						{
							if (block == blockCount)
							{
								accumulated = accumulated.m(blockValue.D(ManagedDsa.cg.l(remainderBits)).y(ManagedDsa.cg.l(block * 160)));
							}
							else
							{
								accumulated = accumulated.m(blockValue.y(ManagedDsa.cg.l(block * 160)));
							}
						}
					}

					BigNumber candidate = accumulated.m(ManagedDsa.cg.l(this.KeySizeValue - 1));
					BigNumber remainder = candidate.D(ManagedDsa.cg.y(this.O));
					this.ck = candidate.g(remainder.g(BigNumber.d));

					// A candidate is kept only when ck is at or above the value built from cg and
					// KeySizeValue - 1, and ck.XI(10) also holds. Otherwise offset grows by
					// blockCount + 1 (7 for 1024 bits) and ci advances for the next try.
					if (this.ck.Xo(ManagedDsa.cg.l(this.KeySizeValue - 1)) >= 0 && this.ck.XI(10))
					{
						found = true;
						break;
					}

					offset = offset + blockCount + 1;
					this.ci++;
				}
			}

			BigNumber generatorBase = ManagedDsa.cg;
			BigNumber exponent = this.ck.g(BigNumber.d).S(this.O);

			while (generatorBase.Xo(this.ck.g(BigNumber.d)) < 0)
			{
				this.k = generatorBase.r(exponent, this.ck);

				if (this.k.Xo(BigNumber.d) > 0)
				{
					break;
				}

				generatorBase = generatorBase.m(BigNumber.d);
			}

			byte[] privateKeyBytes = new byte[20];
			random.GetBytes(privateKeyBytes);
			this.cl = new BigNumber(1, privateKeyBytes);

			// The private key gets the same open bounds as the nonce, above BigNumber.axm and
			// below O, with 20 fresh random bytes per draw.
			while (this.cl.Xo(BigNumber.axm) <= 0 || this.cl.Xo(this.O) >= 0)
			{
				random.GetBytes(privateKeyBytes);
				this.cl = new BigNumber(1, privateKeyBytes);
			}

			this.u = this.k.r(this.cl, this.ck);
		}

		public override System.Security.Cryptography.DSAParameters ExportParameters(bool includePrivateParameters)
		{
			// Exporting from an instance that has neither generated nor imported parameters
			// creates them here. The first export therefore also fixes the key pair that later
			// signatures use.
			if (this.k == null)
			{
				this.GenerateParameters();
			}

			System.Security.Cryptography.DSAParameters parameters = new System.Security.Cryptography.DSAParameters();
			parameters.P = ArrayConverter.c(this.ck);
			parameters.Q = ArrayConverter.c(this.O);
			parameters.G = ArrayConverter.c(this.k);
			parameters.Y = ArrayConverter.c(this.u);

			if (includePrivateParameters)
			{
				parameters.X = ArrayConverter.c(this.cl);
			}

			return parameters;
		}

		public override void ImportParameters(System.Security.Cryptography.DSAParameters parameters)
		{
			BigNumber prime = null;
			BigNumber order = null;

			// Because || short-circuits, prime and order are built only when P and Q are present.
			// The check rejects a missing P, Q or G, a P or Q whose b() is 0, and a set with
			// neither Y nor X.
			if (parameters.P == null || (prime = new BigNumber(1, parameters.P)).b() == 0 || parameters.Q == null || (order = new BigNumber(1, parameters.Q)).b() == 0 || parameters.G == null || (parameters.Y == null && parameters.X == null))
			{
				throw new System.Security.Cryptography.CryptographicException("Specified DSA parameters are invalid.");
			}

			// With cn set, a prime whose size ArrayConverter.f does not accept among the legal
			// sizes leads to a call to ArrayConverter.BO.
			if (this.cn && !ArrayConverter.f(this.LegalKeySizesValue, prime.D()))
			{
				ArrayConverter.BO(this.LegalKeySizesValue);
			}

			// The fields change only after the null and zero checks above, so a set rejected there
			// leaves the earlier parameters in place.
			this.ck = prime;
			this.O = order;
			this.k = new BigNumber(1, parameters.G);

			// Y is replaced only when present, so a Y left null here keeps the value this instance
			// held before; an absent X clears the private key.
			if (parameters.Y != null)
			{
				this.u = new BigNumber(1, parameters.Y);
			}
			else
			{
				this.u = null;
			}

			if (parameters.X != null)
			{
				this.cl = new BigNumber(1, parameters.X);
			}
			else
			{
				this.cl = null;
			}
		}

		public byte[] SignStream(ByteChannel input)
		{
			return this.CreateSignature(StreamDigester.C(this.cj, (System.IO.Stream)input, 399, 484));
		}

		public byte[] SignBuffer(byte[] buffer)
		{
			return this.SignSegment(buffer, 0, buffer.Length);
		}

		public byte[] SignSegment(byte[] buffer, int offset, int count)
		{
			return this.CreateSignature(BufferHasher.m(this.cj, buffer, offset, count, 861, 787));
		}

		public byte[] SignHash(byte[] rgbHash, string hashAlgorithm)
		{
			if (rgbHash == null)
			{
				throw new System.ArgumentNullException("rgbHash");
			}

			if (hashAlgorithm != null && !AlgorithmNameComparer.I(hashAlgorithm, "SHA1", 743, 696) && !AlgorithmNameComparer.I(hashAlgorithm, "1.3.14.3.2.26", 695, 744))
			{
				throw new System.Security.Cryptography.CryptographicException("DSA signatures require SHA1.");
			}

			return this.CreateSignature(rgbHash);
		}

		public bool VerifyData(byte[] data, byte[] signature)
		{
			return this.VerifySignature(HashHelper.g(this.cj, data, 800, 832), signature);
		}

		public bool VerifyHash(byte[] rgbHash, string hashAlgorithm, byte[] signature)
		{
			if (rgbHash == null)
			{
				throw new System.ArgumentNullException("rgbHash");
			}

			if (hashAlgorithm != null && !AlgorithmNameComparer.I(hashAlgorithm, "SHA1", 636, 547) && !AlgorithmNameComparer.I(hashAlgorithm, "1.3.14.3.2.26", 137, 214))
			{
				throw new System.Security.Cryptography.CryptographicException("DSA signatures require SHA1.");
			}

			return this.VerifySignature(rgbHash, signature);
		}

		public override bool VerifySignature(byte[] rgbHash, byte[] rgbSignature)
		{
			if (rgbHash == null)
			{
				throw new System.ArgumentNullException("rgbHash");
			}

			if (rgbSignature == null)
			{
				throw new System.ArgumentNullException("rgbSignature");
			}

			if (this.k == null)
			{
				throw new System.Security.Cryptography.CryptographicException("DSA parameters not set.");
			}

			// Only the first 40 bytes are read: r from bytes 0 to 19 and s from bytes 20 to 39,
			// the layout CreateSignature writes.
			byte[] rBytes = new byte[20];
			ArrayCopier.x(rgbSignature, 0, rBytes, 0, 20);
			byte[] sBytes = new byte[20];
			ArrayCopier.x(rgbSignature, 20, sBytes, 0, 20);
			BigNumber r = new BigNumber(1, rBytes);
			BigNumber s = new BigNumber(1, sBytes);
			if (r.Xo(BigNumber.axm) <= 0 || r.Xo(this.O) >= 0 || s.Xo(BigNumber.axm) <= 0 || s.Xo(this.O) >= 0)
			{
				return false;
			}

			if (rgbHash.Length > this.O.o() / 8) System.Array.Resize(ref rgbHash, this.O.o() / 8);
			BigNumber hash = new BigNumber(1, rgbHash);
			BigNumber sInverse = s.b(this.O);
			BigNumber u1 = hash.y(sInverse).D(this.O);
			BigNumber u2 = r.y(sInverse).D(this.O);
			BigNumber generatorPart = this.k.r(u1, this.ck);
			// When u is null, as after importing only X, the public part is recomputed from k, cl
			// and ck, so an instance holding only the private key can still verify.
			BigNumber publicPart = (this.u ?? this.k.r(this.cl, this.ck)).r(u2, this.ck);
			BigNumber v = generatorPart.y(publicPart).D(this.ck).D(this.O);
			// The outcome is whatever DsaVerifier.C returns for v and r.
			return DsaVerifier.C(v, r, 385, 483);
		}

		public override string KeyExchangeAlgorithm
		{
			get
			{
				return null;
			}
		}

		public override string SignatureAlgorithm
		{
			get
			{
				return "http://www.w3.org/2000/09/xmldsig#dsa-sha1";
			}
		}

		~ManagedDsa()
		{
			this.Dispose(false);
		}

		protected override void Dispose(bool disposing)
		{
		}
	}
}
