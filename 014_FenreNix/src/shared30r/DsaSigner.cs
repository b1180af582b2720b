using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
namespace shared30r {
	internal sealed class DsaSigner : DsaProviderBase {
		public DsaSigner()
			: this(false) {
		}

		public DsaSigner(bool validateKeySize)
			: base() {
			dl = 0;
			dm = new KeyRandomSource();
			dn = null;
			this.x = null;
			this.D = null;
			dp = null;
			dq = null;
			dr = null;
			ds = false;
			ds = validateKeySize;
			System.Security.Cryptography.KeySizes[] sizes = new System.Security.Cryptography.KeySizes[1];
			sizes[0] = new System.Security.Cryptography.KeySizes(512, 1024, 64);
			LegalKeySizesValue = sizes;
			KeySizeValue = 1024;
		}

		public override byte[] CreateSignature(byte[] hash) {
			int byteCount;
			byte[] randomBytes;
			BigNumber k;
			BigNumber h;
			BigNumber r;
			BigNumber kInverse;
			BigNumber sum;
			BigNumber sValue;
			byte[] rBytes;
			byte[] sBytes;
			byte[] signature;
			byte[] result;
			if (hash == null) {
				throw new ArgumentNullException("rgbHash");
			}

			if (this.D == null) {
				throw new CryptographicException("DSA parameters not set.");
			}

			if (dq == null) {
				throw new CryptographicException("Cannot sign without a private key.");
			}

			byteCount = this.x.kx() / 8;
			randomBytes = shared30r.R.t(byteCount);
			k = new BigNumber(1, randomBytes);
			while ((k.Qg(BigNumber.bco) <= 0) || (k.Qg(this.x) >= 0)) {
				randomBytes = shared30r.R.t(byteCount);
				k = new BigNumber(1, randomBytes);
			}

			if (hash.Length > this.x.kx() / 8) Array.Resize(ref hash, this.x.kx() / 8);
			h = new BigNumber(1, hash);
			r = this.D.y(k, dn).kU(this.x);
			kInverse = k.kh(this.x);
			sum = h.kg(dq.kR(r));
			sValue = kInverse.kR(sum).kU(this.x);
			rBytes = shared30r.R.B(r);
			sBytes = shared30r.R.B(sValue);
			signature = new byte[rBytes.Length + sBytes.Length];
			BufferCopyHelper.g(rBytes, 0, signature, 0, rBytes.Length);
			BufferCopyHelper.g(sBytes, 0, signature, rBytes.Length, sBytes.Length);
			result = signature;
			return result;
		}

		private void GenerateParameters() {
			System.Random random = new SecureRandom();
			byte[] seed = new byte[20];
			bool found = false;
			int offset;
			int blockCount;
			int remainderBits;
			BigNumber accumulated;
			byte[] segmentSeed;
			BigNumber segment;
			BigNumber candidate;
			BigNumber remainder;
			BigNumber counter;
			BigNumber exponent;
			while (!found) {
				do {
					RandomFiller.k(random, seed, 741, 716);
					dr = new BigNumber(1, seed);
					byte[] nextSeed = shared30r.R.B(dr.kg(BigNumber.bcp).kU(dk));
					byte[] seedHash = HashHelper.v(dm, seed, 434, 441);
					byte[] nextSeedHash = HashHelper.v(dm, nextSeed, 522, 513);
					byte[] orderBytes = new byte[20];
					for (int i = 0; i < orderBytes.Length; ++i) {
						orderBytes[i] = (byte)(seedHash[i] ^ nextSeedHash[i]);
					}

					orderBytes[0] |= 128;
					orderBytes[19] |= 1;
					this.x = new BigNumber(1, orderBytes);
				} while (!this.x.Qe(20));
				offset = 2;
				blockCount = (KeySizeValue - 1) / 160;
				remainderBits = (KeySizeValue - 1) % 160;
				accumulated = null;
				for (dl = 0; dl < 4096; ++dl, offset += blockCount + 1) {
					for (int block = 0; block <= blockCount; ++block) {
						segmentSeed = shared30r.R.B(dr.kg(BigNumber.kD((long)offset)).kg(BigNumber.kD((long)block)).kU(dk));
						segment = new BigNumber(1, HashHelper.v(dm, segmentSeed, 239, 228));
						if (block == 0) {
							accumulated = segment;
						} else {
							if (block == blockCount) {
								accumulated = accumulated.kg(segment.kU(dj.ka(remainderBits)).kR(dj.ka(block * 160)));
							} else {
								accumulated = accumulated.kg(segment.kR(dj.ka(block * 160)));
							}
						}
					}

					candidate = accumulated.kg(dj.ka(KeySizeValue - 1));
					remainder = candidate.kU(dj.kR(this.x));
					dn = candidate.kj(remainder.kj(BigNumber.bcp));
					if ((dn.Qg(dj.ka(KeySizeValue - 1)) >= 0) && dn.Qe(10)) {
						found = true;
						break;
					}
				}
			}

			counter = dj;
			exponent = dn.kj(BigNumber.bcp).kc(this.x);
			while (counter.Qg(dn.kj(BigNumber.bcp)) < 0) {
				this.D = counter.y(exponent, dn);
				if (this.D.Qg(BigNumber.bcp) > 0) {
					break;
				}
				counter = counter.kg(BigNumber.bcp);
			}

			dq = new BigNumber(160, random);
			while ((dq.Qg(BigNumber.bco) <= 0) || (dq.Qg(this.x) >= 0)) {
				dq = new BigNumber(160, random);
			}
			dp = this.D.y(dq, dn);
		}

		public override DSAParameters CipherKeyExpander(bool includePrivateParameters) {
			DSAParameters parameters;
			DSAParameters result;
			if (this.D == null) {
				this.GenerateParameters();
			}
			parameters = default(DSAParameters);
			parameters.P = shared30r.R.B(dn);
			parameters.Q = shared30r.R.B(this.x);
			parameters.G = shared30r.R.B(this.D);
			parameters.Y = shared30r.R.B(dp);
			if (includePrivateParameters) {
				parameters.X = shared30r.R.B(dq);
			}
			result = parameters;
			return result;
		}

		public override void ImportParameters(System.Security.Cryptography.DSAParameters parameters) {
			BigNumber prime = null;
			BigNumber order = null;
			if ((((parameters.P == null) || (prime = new BigNumber(1, parameters.P)).kg() == 0) || parameters.Q == null) || (((order = new BigNumber(1, parameters.Q)).kg() == 0) || parameters.G == null) || ((parameters.Y == null) && (parameters.X == null))) {
				throw new CryptographicException("Specified DSA parameters are invalid.");
			}

			if (ds && (!shared30r.R.I(LegalKeySizesValue, prime.kD()))) {
				shared30r.R.vQ(LegalKeySizesValue);
			}

			dn = prime;
			this.x = order;
			this.D = new BigNumber(1, parameters.G);
			if (parameters.Y != null) {
				dp = new BigNumber(1, parameters.Y);
			} else {
				dp = null;
			}

			if (parameters.X != null) {
				dq = new BigNumber(1, parameters.X);
			} else {
				dq = null;
			}
		}

		public byte[] DsaHelper(InputStreamWrapper input) {
			byte[] result = this.CreateSignature(StreamHashReader.v(dm, (System.IO.Stream)input, 991, 931));
			return result;
		}

		public byte[] SignData(byte[] data) {
			byte[] result = this.SignDataSegment(data, 0, data.Length);
			return result;
		}

		public byte[] SignDataSegment(byte[] data, int offset, int count) {
			byte[] result = this.CreateSignature(SegmentHashReader.D(dm, data, offset, count, 99, 106));
			return result;
		}

		public byte[] SignHash(byte[] hash, string algorithm) {
			byte[] result;
			if (hash == null) {
				throw new ArgumentNullException("rgbHash");
			}

			if ((algorithm != null) && (!AlgorithmNameChecker.F(algorithm, "SHA1", 584, 543)) && (!AlgorithmNameChecker.F(algorithm, "1.3.14.3.2.26", 971, 924))) {
				throw new CryptographicException("DSA signatures require SHA1.");
			}

			result = this.CreateSignature(hash);
			return result;
		}

		public bool VerifyData(byte[] data, byte[] signature) {
			bool result = this.VerifySignature(HashHelper.v(dm, data, 708, 719), signature);
			return result;
		}

		public bool VerifyHash(byte[] hash, string algorithm, byte[] signature) {
			bool result;
			if (hash == null) {
				throw new ArgumentNullException("rgbHash");
			}

			if ((algorithm != null) && (!AlgorithmNameChecker.F(algorithm, "SHA1", 296, 383)) && (!AlgorithmNameChecker.F(algorithm, "1.3.14.3.2.26", 49, 102))) {
				throw new CryptographicException("DSA signatures require SHA1.");
			}

			result = this.VerifySignature(hash, signature);
			return result;
		}

		public override bool VerifySignature(byte[] hash, byte[] signature) {
			byte[] rBytes;
			byte[] sBytes;
			BigNumber r;
			BigNumber sValue;
			BigNumber h;
			BigNumber w;
			BigNumber u1;
			BigNumber u2;
			BigNumber gPower;
			BigNumber yPower;
			BigNumber v;
			bool result;
			if (hash == null) {
				throw new ArgumentNullException("rgbHash");
			}

			if (signature == null) {
				throw new ArgumentNullException("rgbSignature");
			}

			if (this.D == null) {
				throw new CryptographicException("DSA parameters not set.");
			}

			rBytes = new byte[20];
			BufferCopyHelper.g(signature, 0, rBytes, 0, 20);
			sBytes = new byte[20];
			BufferCopyHelper.g(signature, 20, sBytes, 0, 20);
			r = new BigNumber(1, rBytes);
			sValue = new BigNumber(1, sBytes);
			if ((r.Qg(BigNumber.bco) <= 0) || (r.Qg(this.x) >= 0) || (sValue.Qg(BigNumber.bco) <= 0) || (sValue.Qg(this.x) >= 0)) {
				return false;
			}

			if (hash.Length > this.x.kx() / 8) Array.Resize(ref hash, this.x.kx() / 8);
			h = new BigNumber(1, hash);
			w = sValue.kh(this.x);
			u1 = h.kR(w).kU(this.x);
			u2 = r.kR(w).kU(this.x);
			gPower = this.D.y(u1, dn);
			yPower = (dp ?? this.D.y(dq, dn)).y(u2, dn);
			v = gPower.kR(yPower).kU(dn).kU(this.x);
			result = DsaVerifier.x(v, r, 822, 777);
			return result;
		}

		public override string KeyExchangeAlgorithm {
			get {
				string result = null;
				return result;
			}
		}

		public override string SignatureMethodUri {
			get {
				string result = "http://www.w3.org/2000/09/xmldsig#dsa-sha1";
				return result;
			}
		}

		~DsaSigner() {
			Dispose(false);
		}

		protected override void Dispose(bool disposing) {
		}

		static DsaSigner() {
			RuntimeInitializer.ve();
			dj = BigNumber.kD(2L);
			dk = dj.ka(160);
		}

		private sealed class SecureRandom : System.Random {
			private readonly RNGCryptoServiceProvider provider = new RNGCryptoServiceProvider();

			protected override double Sample() {
				byte[] buffer = new byte[8];
				provider.GetBytes(buffer);
				return (BitConverter.ToUInt64(buffer, 0) >> 11) / (double)(1UL << 53);
			}

			public override int Next() {
				return (int)(Sample() * int.MaxValue);
			}

			public override int Next(int minValue, int maxValue) {
				if (minValue > maxValue) {
					throw new ArgumentOutOfRangeException("minValue");
				}
				return (int)(minValue + (long)(Sample() * ((long)maxValue - minValue)));
			}

			public override void NextBytes(byte[] buffer) {
				provider.GetBytes(buffer);
			}
		}
	}
}
