using System;
using System.IO;
using System.Security.Cryptography;

namespace shared30s
{
	internal sealed partial class DsaAlgorithm : Ws
	{
		public DsaAlgorithm() : this(false)
		{
		}

		public DsaAlgorithm(bool checkKeySize)
		{
			this.U = 0;
			this.aet.o = new WZ();
			this.l = null;
			this.aet.p = null;
			this.n = null;
			this.aet.u = null;
			this.V = null;
			this.aer = null;
			this.s = false;
			this.s = checkKeySize;
			this.LegalKeySizesValue = new KeySizes[]
			{
				new KeySizes(512, 1024, 64)
			};
			this.KeySizeValue = 1024;
		}

		public override byte[] CreateSignature(byte[] rgbHash)
		{
			bool flag = rgbHash == null;
			if (flag)
			{
				throw new ArgumentNullException("rgbHash");
			}
			flag = this.n == null;
			if (flag)
			{
				throw new CryptographicException("DSA parameters not set.");
			}
			flag = this.V == null;
			if (flag)
			{
				throw new CryptographicException("Cannot sign without a private key.");
			}
			int length = this.aet.p.Im() / 8;
			iY nonce = new iY(1, shared30s.Q.W(length));
			while (nonce.SE(iY.A) <= 0 || nonce.SE(this.aet.p) >= 0)
			{
				nonce = new iY(1, shared30s.Q.W(length));
			}
			if (rgbHash.Length > this.aet.p.Im() / 8) Array.Resize(ref rgbHash, this.aet.p.Im() / 8);
			iY hash = new iY(1, rgbHash);
			iY signatureR = this.n.T(nonce, this.l).i(this.aet.p);
			iY nonceInverse = nonce.a(this.aet.p);
			iY sum = hash.r(this.V.Q(signatureR));
			iY signatureS = nonceInverse.Q(sum).i(this.aet.p);
			byte[] rBytes = shared30s.Q.m(signatureR);
			byte[] sBytes = shared30s.Q.m(signatureS);
			byte[] signature = new byte[rBytes.Length + sBytes.Length];
			ArrayCopyHelper.r(rBytes, 0, signature, 0, rBytes.Length);
			ArrayCopyHelper.r(sBytes, 0, signature, rBytes.Length, sBytes.Length);
			return signature;
		}

		private void GenerateParameters()
		{
			Random random = new SecureRandom();
			byte[] seed = new byte[20];
			bool found = false;
			while (!found)
			{
				do
				{
					jn.k<System.Random>(random, seed, 2, 47);
					this.aer = new iY(1, seed);
					byte[] nextSeed = shared30s.Q.m(this.aer.r(iY.bki).i(t));
					byte[] seedHash = jt.P<HashAlgorithm>(this.aet.o, seed, 1022, 'ϲ');
					byte[] nextSeedHash = jt.P<HashAlgorithm>(this.aet.o, nextSeed, 872, 'ͤ');
					byte[] subprimeBytes = new byte[20];
					int index = 0;
					while (index < subprimeBytes.Length)
					{
						subprimeBytes[index] = (byte)(seedHash[index] ^ nextSeedHash[index]);
						index++;
					}
					subprimeBytes[0] |= 128;
					subprimeBytes[19] |= 1;
					this.aet.p = new iY(1, subprimeBytes);
				}
				while (!this.aet.p.Sc(20));

				int offset = 2;
				int blockCount = (this.KeySizeValue - 1) / DsaAlgorithm.g;
				int remainder = (this.KeySizeValue - 1) % DsaAlgorithm.g;
				iY candidate = null;
				for (this.U = 0; this.U < 4096; this.U++)
				{
					int block = 0;
					while (block <= blockCount)
					{
						byte[] blockSeed = shared30s.Q.m(this.aer.r(iY.S((long)offset)).r(iY.S((long)block)).i(t));
						iY blockValue = new iY(1, jt.P<HashAlgorithm>(this.aet.o, blockSeed, 583, 'ɋ'));
						bool flag3 = block == 0;
						if (flag3)
						{
							candidate = blockValue;
						}
						else
						{
							bool flag4 = block == blockCount;
							if (flag4)
							{
								candidate = candidate.r(blockValue.i(aes.E(remainder)).Q(aes.E(block * DsaAlgorithm.g)));
							}
							else
							{
								candidate = candidate.r(blockValue.Q(aes.E(block * DsaAlgorithm.g)));
							}
						}
						block++;
					}
					iY shifted = candidate.r(aes.E(this.KeySizeValue - 1));
					iY residue = shifted.i(aes.Q(this.aet.p));
					this.l = shifted.X(residue.X(iY.bki));
					bool flag5 = this.l.SE(aes.E(this.KeySizeValue - 1)) >= 0 && this.l.Sc(10);
					if (flag5)
					{
						found = true;
						break;
					}
					offset += blockCount + 1;
				}
			}
			iY generatorBase = aes;
			iY exponent = this.l.X(iY.bki).K(this.aet.p);
			while (generatorBase.SE(this.l.X(iY.bki)) < 0)
			{
				this.n = generatorBase.T(exponent, this.l);
				bool flag6 = this.n.SE(iY.bki) > 0;
				if (flag6)
				{
					break;
				}
				generatorBase = generatorBase.r(iY.bki);
			}
			this.V = new iY(DsaAlgorithm.g, random);
			while (this.V.SE(iY.A) <= 0 || this.V.SE(this.aet.p) >= 0)
			{
				this.V = new iY(DsaAlgorithm.g, random);
			}
			this.aet.u = this.n.T(this.V, this.l);
		}

		public override DSAParameters ExportParameters(bool includePrivateParameters)
		{
			bool flag = this.n == null;
			if (flag)
			{
				this.GenerateParameters();
			}
			DSAParameters result = default(DSAParameters);
			result.P = shared30s.Q.m(this.l);
			result.Q = shared30s.Q.m(this.aet.p);
			result.G = shared30s.Q.m(this.n);
			result.Y = shared30s.Q.m(this.aet.u);
			flag = includePrivateParameters;
			if (flag)
			{
				result.X = shared30s.Q.m(this.V);
			}
			return result;
		}

		public override void ImportParameters(DSAParameters parameters)
		{
			iY prime = null;
			iY subprime = null;
			bool valid = false;
			if (parameters.P != null)
			{
				prime = new iY(1, parameters.P);
				bool flag = prime.Is() != 0 && parameters.Q != null;
				if (flag)
				{
					subprime = new iY(1, parameters.Q);
					flag = (subprime.Is() != 0 && parameters.G != null);
					if (flag)
					{
						valid = (parameters.Y != null || parameters.X != null);
					}
				}
			}
			bool flag3 = !valid;
			if (flag3)
			{
				throw new CryptographicException("Specified DSA parameters are invalid.");
			}
			flag3 = (this.s && !shared30s.Q.j(this.LegalKeySizesValue, prime.Iv()));
			if (flag3)
			{
				shared30s.Q.Au(this.LegalKeySizesValue);
			}
			this.l = prime;
			this.aet.p = subprime;
			this.n = new iY(1, parameters.G);
			bool flag4 = parameters.Y != null;
			if (flag4)
			{
				this.aet.u = new iY(1, parameters.Y);
			}
			else
			{
				this.aet.u = null;
			}
			bool flag5 = parameters.X != null;
			if (flag5)
			{
				this.V = new iY(1, parameters.X);
			}
			else
			{
				this.V = null;
			}
		}

		public byte[] SignStream(hn inputStream)
		{
			return this.CreateSignature(tj.K<HashAlgorithm, System.IO.Stream>(this.aet.o, (System.IO.Stream)inputStream, 159, 175));
		}

		public byte[] SignBytes(byte[] buffer)
		{
			return this.SignSegment(buffer, 0, buffer.Length);
		}

		public byte[] SignSegment(byte[] buffer, int offset, int count)
		{
			return this.CreateSignature(MelmeTro.BeldeVio.VCardPair.h<HashAlgorithm>(this.aet.o, buffer, offset, count, '\u001E', 38));
		}

		public byte[] SignWithAlgorithm(byte[] rgbHash, string str)
		{
			bool flag = rgbHash == null;
			if (flag)
			{
				throw new ArgumentNullException("rgbHash");
			}
			bool flag2 = !(str == null || gB.b<string, string>(str, "SHA1", 'ˠ', 678) || gB.b<string, string>(str, "1.3.14.3.2.26", 'ɖ', 528));
			if (flag2)
			{
				throw new CryptographicException("DSA signatures require SHA1.");
			}
			return this.CreateSignature(rgbHash);
		}

		public bool VerifyHashSignature(byte[] buffer, byte[] signature)
		{
			bool result = this.VerifySignature(jt.P<HashAlgorithm>(this.aet.o, buffer, 508, 'ǰ'), signature);
			return result;
		}

		public bool VerifyWithAlgorithm(byte[] rgbHash, string str, byte[] rgbSignature)
		{
			bool flag = rgbHash == null;
			if (flag)
			{
				throw new ArgumentNullException("rgbHash");
			}
			bool flag2 = !(str == null || gB.b<string, string>(str, "SHA1", 'χ', 897) || gB.b<string, string>(str, "1.3.14.3.2.26", 'ʈ', 718));
			if (flag2)
			{
				throw new CryptographicException("DSA signatures require SHA1.");
			}
			bool result = this.VerifySignature(rgbHash, rgbSignature);
			return result;
		}

		public override bool VerifySignature(byte[] rgbHash, byte[] rgbSignature)
		{
			bool flag = rgbHash == null;
			if (flag)
			{
				throw new ArgumentNullException("rgbHash");
			}
			bool flag2 = rgbSignature == null;
			if (flag2)
			{
				throw new ArgumentNullException("rgbSignature");
			}
			flag2 = (this.n == null);
			if (flag2)
			{
				throw new CryptographicException("DSA parameters not set.");
			}
			byte[] rBytes = new byte[20];
			ArrayCopyHelper.r(rgbSignature, 0, rBytes, 0, 20);
			byte[] sBytes = new byte[20];
			ArrayCopyHelper.r(rgbSignature, 20, sBytes, 0, 20);
			iY signatureR = new iY(1, rBytes);
			iY signatureS = new iY(1, sBytes);
			flag2 = signatureR.SE(iY.A) <= 0 || signatureR.SE(this.aet.p) >= 0 || signatureS.SE(iY.A) <= 0 || signatureS.SE(this.aet.p) >= 0;
			if (flag2)
			{
				return false;
			}
			if (rgbHash.Length > this.aet.p.Im() / 8) Array.Resize(ref rgbHash, this.aet.p.Im() / 8);
			iY hash = new iY(1, rgbHash);
			iY sInverse = signatureS.a(this.aet.p);
			iY firstExponent = hash.Q(sInverse).i(this.aet.p);
			iY secondExponent = signatureR.Q(sInverse).i(this.aet.p);
			iY firstPower = this.n.T(firstExponent, this.l);
			iY secondPower = (this.aet.u ?? this.n.T(this.V, this.l)).T(secondExponent, this.l);
			iY combined = firstPower.Q(secondPower).i(this.l).i(this.aet.p);
			bool result = jj.t<object, object>(combined, signatureR, '¥', 'º');
			return result;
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

		~DsaAlgorithm()
		{
			this.Dispose(false);
		}

		protected override void Dispose(bool disposing)
		{
		}

		static DsaAlgorithm()
		{
			DsaAlgorithm.aes = iY.S(2L);
			DsaAlgorithm.t = DsaAlgorithm.aes.E(DsaAlgorithm.g);
		}

		private sealed class SecureRandom : Random
		{
			private readonly RandomNumberGenerator generator = RandomNumberGenerator.Create();

			protected override double Sample()
			{
				byte[] buffer = new byte[8];
				this.generator.GetBytes(buffer);
				return (BitConverter.ToUInt64(buffer, 0) >> 11) / (double)(1UL << 53);
			}

			public override int Next()
			{
				return (int)(this.Sample() * int.MaxValue);
			}

			public override void NextBytes(byte[] buffer)
			{
				this.generator.GetBytes(buffer);
			}
		}
	}
}
