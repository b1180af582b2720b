/*
 * Implements RSA encryption with PKCS#1 v1.5 or OAEP padding, and PKCS#1 v1.5 signatures, over
 * BigNumber key fields. Each padded operation builds a block as wide as the modulus in bytes and
 * runs it through one of two paths. EncryptRaw uses the modulus and public exponent. DecryptRaw
 * uses the private exponent or the prime-based fields. Signing pads the digest and takes the
 * private path; verifying takes the public path and compares the layout. Key fields are set by
 * ImportParameters, or generated on the first ExportParameters call when no modulus exists.
 * Operations throw a CryptographicException when the fields they need are missing.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace shared30l {
	internal sealed class Pkcs1Rsa : RSA {
		/// <summary>
		/// A fixed 20-byte value. OAEP encoding places it at the front of the data block, and
		/// decoding requires it back in the same place.
		/// </summary>
		private static readonly byte[] LabelHash = {
	  		0x2d,0xd6,0x3b,0x52,0xfd,0x24,0x5b,0xda,0x9a,0xf5,
	  		0x03,0xaa,0x88,0x8a,0x0c,0xc8,0x29,0xa9,0x1e,0x54 };

		/// <summary>
		/// Each prefix is written just before the digest in a signature block. SignDigest and
		/// VerifyDigest require the prefix's last byte to equal the digest length.
		/// </summary>
		private static readonly byte[] Md5Prefix = {
			0x30,0x20,0x30,0x0c,0x06,0x08,0x2a,0x86,0x48,0x86,
			0xf7,0x0d,0x02,0x05,0x05,0x00,0x04,0x10};

		private static readonly byte[] Sha1Prefix = {
			0x30,0x21,0x30,0x09,0x06,0x05,0x2b,0x0e,0x03,0x02,
			0x1a,0x05,0x00,0x04,0x14};

		private static readonly byte[] Sha256Prefix = {
			0x30,0x31,0x30,0x0d,0x06,0x09,0x60,0x86,0x48,0x01,
			0x65,0x03,0x04,0x02,0x01,0x05,0x00,0x04,0x20 };

		private static readonly byte[] Sha384Prefix = {
			0x30,0x41,0x30,0x0d,0x06,0x09,0x60,0x86,0x48,0x01,
			0x65,0x03,0x04,0x02,0x02,0x05,0x00,0x04,0x30 };

		private static readonly byte[] Sha512Prefix = {
			0x30,0x51,0x30,0x0d,0x06,0x09,0x60,0x86,0x48,0x01,
			0x65,0x03,0x04,0x02,0x03,0x05,0x00,0x04,0x40 };

		/// <summary>
		/// EmptyPrefix is told apart by reference, so only this instance selects the prefix-free
		/// signature layout. GetDigestPrefixByName returns it for the name MD5SHA1.
		/// </summary>
		private static readonly byte[] EmptyPrefix = new byte[0];

		/// <summary>
		/// Md5Hash and Sha1Hasher are matched by type, and 256- and 384-bit hashes by HashSize.
		/// Every other hash gets the SHA-512 prefix.
		/// </summary>
		private static byte[] GetDigestPrefix(HashAlgorithm hash) {
			if ( hash is Md5Hash ) return Md5Prefix;
			if ( hash is Sha1Hasher ) return Sha1Prefix;
			if ( hash.HashSize==256 ) return Sha256Prefix;
			if ( hash.HashSize==384 ) return Sha384Prefix;
			return Sha512Prefix;
		}
		/// <summary>
		/// The name goes through ToUpperKey before matching, and a null name takes the SHA-1
		/// prefix. A name that matches none of the checks throws.
		/// </summary>
		private static byte[] GetDigestPrefixByName(string name) {
			if ( name!=null ) {
				name = PrefixedEntry.ToUpperKey(name, 788, 816);
			}
			if ( name==null || StringChecks.p(name, "SHA1", 278, 373) ) return Sha1Prefix;
			if ( StringChecks.p(name, "MD5", 515, 608) ) return Md5Prefix;
			if ( StringChecks.p(name, "SHA256", 800, 835) ) return Sha256Prefix;
			if ( StringChecks.p(name, "SHA384", 0, 99) ) return Sha384Prefix;
			if ( StringChecks.p(name, "SHA512", 3, 96) ) return Sha512Prefix;
			if ( name.Equals("MD5SHA1") ) return EmptyPrefix;
			throw new CryptographicException("Unsupported hash.");
		}
		/// <summary>
		/// halg may be a hash name, which is turned into a HashAlgorithm, or an existing
		/// HashAlgorithm, which is used as given. Any other type throws.
		/// </summary>
		private static HashAlgorithm GetHashAlgorithm(object halg) {
			if ( halg==null ) throw new ArgumentNullException("halg");
			if ( halg is string ) return HashAlgorithmEncoder.CreateHashAlgorithm((string)halg,557,625);
			if ( halg is HashAlgorithm ) return (HashAlgorithm)halg;
			throw new ArgumentException("RSA requires a hash.");
		}
		/// <summary>
		/// The parameterless form leaves key-size validation on import switched off.
		/// </summary>
		public Pkcs1Rsa() : this(false){}

		// The public key
		private BigNumber modulus = null;
		private BigNumber exponent = null;
		
		// The private key
		private BigNumber privateExponent = null;
		private BigNumber primeP = null;
		private BigNumber primeQ = null;
		private BigNumber inverseQ = null;
		private BigNumber exponentP = null;
		private BigNumber exponentQ = null;
		
		// Check if the imported key size should be validated
		private bool validateKeySize = false;

		// Constructors
		public Pkcs1Rsa( bool validateKeySize ) {
			// Legal key sizes run from 384 to 2048 bits in 8-bit steps. 1024 bits is the size
			// ExportParameters generates when it has to create a key.
			this.validateKeySize = validateKeySize;
			this.LegalKeySizesValue = new KeySizes[] {new KeySizes(384, 2048, 8)};
			this.KeySizeValue = 1024;
		}
		
		// Public key operation
		private byte[] EncryptRaw( byte[] data ) {
			if ( this.modulus==null || this.exponent==null ) throw new CryptographicException("RSA parameters not set (public key data missing).");
			BigNumber input = new BigNumber(1, data);
			byte[] result = input.o(this.exponent, this.modulus).I();
			return result;
		}

		// Private key operation
		private byte[] DecryptRaw( byte[] data ) {
			// Either the private exponent with the modulus, or both primes with InverseQ, must be
			// present. When both sets are present, the private exponent is used.
			if ( ((this.privateExponent==null||this.modulus==null)&&(this.primeP==null||this.primeQ==null||this.inverseQ==null)) ) throw new CryptographicException("RSA parameters not set (private key data missing).");
			BigNumber input = new BigNumber(1, data);
			byte[] result;
			if ( this.privateExponent!=null && this.modulus!=null ) { // private exponent
				result = input.o(this.privateExponent, this.modulus).I();
			} else {
				// The prime path works on each prime separately with exponentP and exponentQ, then
				// joins the two results through InverseQ and primeQ.
				BigNumber resultP = input.o(this.exponentP, this.primeP);
				BigNumber resultQ = input.o(this.exponentQ, this.primeQ);
				BigNumber difference = resultP.y(resultQ);
				BigNumber factor = difference.N(this.inverseQ).b(this.primeP);
				BigNumber product = this.primeQ.N(factor);
				BigNumber combined = resultQ.h(product);
				result = combined.I();
			}
			if ( result[0]==0 ) { // drop a leading zero byte
				byte[] trimmed = new byte[result.Length-1];
				BufferCopier.c(result, 1, trimmed, 0, trimmed.Length);
				result = trimmed;
			}
			return result;
		}

		/// <summary>
		/// The key must be at least 42 bytes wide, so the block can hold a leading byte, a 20-byte
		/// masked seed, the 20-byte label hash and the 0x01 marker. The raw result is right-aligned
		/// in a keyBytes buffer so that a shorter value still lines up with that layout.
		/// </summary>
		internal byte[] DecryptOaep( byte[] data ) {
			if ( data==null ) throw new ArgumentNullException("rgb");
			if ( this.modulus==null ) throw new CryptographicException("RSA parameters not set.");
			// The value from a() is rounded up to whole bytes: 1023 or 1024 both give 128.
			int keyBytes = (this.modulus.a()+7)/8;
			if ( keyBytes<2*20+2 ) throw new CryptographicException("RSA key too short.");
			byte[] decrypted = this.DecryptRaw(data);
			if ( decrypted.Length>keyBytes ) throw new CryptographicException("Invalid cipher text length.");
			byte[] encoded = new byte[keyBytes];
			BufferCopier.c(decrypted, 0, encoded, keyBytes-decrypted.Length, decrypted.Length);
			Mgf1Generator mgf = new Mgf1Generator();
			byte[] dataBlock = new byte[keyBytes-20-1];
			// The masked data block is everything after the leading byte and the 20-byte seed. The
			// seed mask is taken from this block before it is unmasked; the recovered seed then
			// yields the mask for the data block.
			BufferCopier.c(encoded, 1+20, dataBlock, 0, keyBytes-20-1);
			byte[] seedMask = mgf.Y(dataBlock,20);
			byte[] seed = new byte[20];
			int i;
			for ( i=0; i<20; i++ )
				seed[i] = (byte)(encoded[i+1] ^ seedMask[i]);
			byte[] dataMask = mgf.Y(seed,dataBlock.Length);
			for ( i=0; i<dataBlock.Length; i++ )
				dataBlock[i] ^= dataMask[i];
			// A bad leading byte, label hash or 0x01 marker is OR-ed into check, so one exception
			// covers any of them.
			int check = encoded[0];
			for ( i=0; i<20; i++ )
				check |= dataBlock[i] ^ LabelHash[i];
			// Scanning stops at the first non-zero byte or at index keyBytes-22. With keyBytes 128
			// the block is 107 bytes. If every byte from 20 up is zero, the marker is expected at
			// index 106 and the message is empty.
			for ( i=20; i<keyBytes-20-2; i++ )
				if ( dataBlock[i]!=0 )
					break;
			check |= dataBlock[i] ^ 1;
			if ( check!=0 ) throw new CryptographicException("Invalid cipher text length.");
			// i moves past the 0x01 marker, so the message is the rest of the block.
			i++;
			byte[] message = new byte[dataBlock.Length-i];
			BufferCopier.c(dataBlock, i, message, 0, dataBlock.Length-i);
			byte[] result = message;
			return result;
		}
		/// <summary>
		/// Keys under 11 bytes are rejected. The unpadded value is read as a type byte, a run of
		/// non-zero padding, a zero separator, then the message.
		/// </summary>
		internal byte[] DecryptPkcs1( byte[] data ) {
			if ( data==null ) throw new ArgumentNullException("rgb");
			if ( this.modulus==null ) throw new CryptographicException("RSA parameters not set.");
			int keyBytes = (this.modulus.a()+7)/8;
			if ( keyBytes<11 ) throw new CryptographicException("RSA key too short to decrypt message.");
			byte[] decrypted = this.DecryptRaw(data);
			if ( decrypted.Length>keyBytes ) throw new CryptographicException("Invalid cipher text length.");
			// decrypted[0] is treated as the block-type byte, and any value above 2 is rejected.
			if ( decrypted[0]>2 ) {
				string message = "Invalid cipher text. The data may not have been encrypted with the public key corresponding to the specified private key data.";
				throw new CryptographicException(message);
			}
			int separator;
			// The separator is the first zero at or after index 1, and it must sit at index 9 or
			// later, so at least eight padding bytes precede it. Example: [02, eight non-zero
			// bytes, 00, 41, 42] gives separator 9 and a 2-byte message.
			for ( separator=1; separator<decrypted.Length && decrypted[separator]!=0; separator++ );
			if ( separator<9 ) throw new CryptographicException("Inadequate amount of padding in encrypted message.");
			if ( separator==decrypted.Length ) throw new CryptographicException("No delimiter between padding and encrypted data found.");
			byte[] content = new byte[decrypted.Length-separator-1];
			BufferCopier.c(decrypted, separator+1, content, 0, content.Length);
			byte[] result = content;
			return result;
		}
		/// <summary>
		/// Chooses OAEP or PKCS#1 v1.5 decoding. DecryptValue always takes the v1.5 path.
		/// </summary>
		public byte[] DecryptWithPadding( byte[] data, bool useOaep ) {
			if ( useOaep ) return DecryptOaep(data);
			return DecryptPkcs1(data);
		}
		public override byte[] DecryptValue( byte[] rgb ) { return DecryptPkcs1(rgb); }
		/// <summary>
		/// Builds a data block of the label hash, a padding gap, a 0x01 marker and the message. It
		/// masks that block with a mask taken from a 20-byte seed drawn via rng, then masks the
		/// seed with a mask taken from the masked block. The message may be at most keyBytes-42
		/// bytes.
		/// </summary>
		internal byte[] EncryptOaep( byte[] data, byte[] padding, RandomNumberGenerator rng ) {
			if ( data==null ) throw new ArgumentNullException("rgb");
			if ( this.modulus==null ) throw new CryptographicException("RSA parameters not set.");
			int keyBytes = (this.modulus.a()+7)/8;
			if ( data.Length>keyBytes-2*20-2 ) throw new CryptographicException("Message too long.");
			byte[] dataBlock = new byte[keyBytes-20-1];
			int offset = 0;
			BufferCopier.c(LabelHash, 0, dataBlock, offset, 20);
			offset += 20;
			// Example: keyBytes 128 and a 10-byte message give a 107-byte block. The label sits at
			// 0..19, a 76-byte gap at 20..95, the marker at 96 and the message at 97..106.
			int paddingLength = keyBytes-data.Length-2*20-2;
			// When padding is supplied, up to paddingLength of its bytes go into the gap;
			// otherwise the gap stays zero.
			if ( paddingLength>0 && padding!=null ) {
				if ( padding.Length>paddingLength )
					BufferCopier.c(padding, 0, dataBlock, offset, paddingLength);
				else
					BufferCopier.c(padding, 0, dataBlock, offset, padding.Length);
			}
			offset += paddingLength;
			dataBlock[offset++] = 0x01;
			BufferCopier.c(data, 0, dataBlock, offset, data.Length);
			Mgf1Generator mgf = new Mgf1Generator();
			byte[] seed = BufferFiller.w(rng, 20);
			byte[] dataMask = mgf.Y(seed, dataBlock.Length);
			for ( int i=0; i<dataBlock.Length; i++ ) dataBlock[i] ^= dataMask[i];
			byte[] seedMask = mgf.Y(dataBlock, 20);
			for ( int i=0; i<20; i++ ) seed[i] ^= seedMask[i];
			// encoded[0] is left zero, the masked seed fills 1..20 and the masked block fills the
			// rest. This matches the layout DecryptOaep reads.
			byte[] encoded = new byte[keyBytes];
			BufferCopier.c(seed, 0, encoded, 1, 20);
			BufferCopier.c(dataBlock, 0, encoded, 1+20, dataBlock.Length);
			byte[] result = EncryptRaw(encoded);
			return result;
		}
		/// <summary>
		/// The message may be at most keyBytes-11 bytes. That leaves room for two header bytes, at
		/// least eight padding bytes and the separator.
		/// </summary>
		internal byte[] EncryptPkcs1( byte[] data, RandomNumberGenerator rng ) {
			if ( data==null ) throw new ArgumentNullException("rgb");
			if ( this.modulus==null ) throw new CryptographicException("RSA parameters not set.");
			int keyBytes = (this.modulus.a()+7)/8;
			if ( data.Length>keyBytes-11 ) throw new CryptographicException("Message too long.");
			byte[] encoded = new byte[keyBytes];
			encoded[1] = 0x02;
			// BufferFiller.K is given the span from index 2 with length keyBytes-data.Length-3, so
			// index keyBytes-data.Length-1 stays zero as the separator. Example: keyBytes 128 and
			// a 16-byte message give the span 2..110, the separator at 111 and the message at
			// 112..127.
			BufferFiller.K(encoded, 2, keyBytes-data.Length-3);
			BufferCopier.c(data, 0, encoded, keyBytes-data.Length, data.Length);
			byte[] result = EncryptRaw(encoded);
			return result;
		}
		/// <summary>
		/// Each call creates a new RNGCryptoServiceProvider. OAEP encryption here is given no extra
		/// padding bytes.
		/// </summary>
		public byte[] EncryptWithPadding( byte[] data, bool useOaep ) {
			if ( useOaep ) return EncryptOaep(data, null, new RNGCryptoServiceProvider());
			return EncryptPkcs1(data, new RNGCryptoServiceProvider());
		}
		public override byte[] EncryptValue( byte[] rgb ) {
			return EncryptPkcs1(rgb, new RNGCryptoServiceProvider());
		}
		/// <summary>
		/// With no modulus yet, a key of KeySizeValue bits is generated with public exponent 65537.
		/// Two primes of half that size are drawn, and primeQ is redrawn, with primeP possibly
		/// replaced by primeQ, until modulus.a() equals KeySizeValue. The private and prime-based
		/// fields are then derived from the exponent and the primes.
		/// </summary>
		public override RSAParameters ExportParameters( bool includePrivateParameters ) {
			// create the parameters
			if ( this.modulus==null ) {
				this.exponent = new BigNumber("65537");
				Random random = new CryptoRandom();
				this.primeP = new BigNumber(this.KeySizeValue/2,100,random);
				this.primeQ = new BigNumber(this.KeySizeValue/2,100,random);
				this.modulus = this.primeP.N(this.primeQ);
				while ( this.modulus.a()!=this.KeySizeValue ) {
					if ( this.primeP.rG(this.primeQ) < 0 ) this.primeP = this.primeQ;
					this.primeQ = new BigNumber(this.KeySizeValue/2,100,random);
					this.modulus = this.primeP.N(this.primeQ);
				}
				BigNumber pMinusOne = this.primeP.y(BigNumber.buf);
				BigNumber qMinusOne = this.primeQ.y(BigNumber.buf);
				BigNumber phi = pMinusOne.N(qMinusOne);
				this.privateExponent = this.exponent.rm(phi);
				this.exponentP = this.exponent.rm(pMinusOne);
				this.exponentQ = this.exponent.rm(qMinusOne);
				this.inverseQ = this.primeQ.rm(this.primeP);
			}
			RSAParameters parameters = new RSAParameters();
			parameters.Modulus = BufferFiller.v(this.modulus);
			parameters.Exponent = BufferFiller.v(this.exponent);
			// Without includePrivateParameters, only the modulus and exponent are filled in.
			if ( includePrivateParameters ) {
				parameters.P = BufferFiller.v(this.primeP);
				parameters.Q = BufferFiller.v(this.primeQ);
				parameters.DP = BufferFiller.v(this.exponentP);
				parameters.DQ = BufferFiller.v(this.exponentQ);
				parameters.InverseQ = BufferFiller.v(this.inverseQ);
				parameters.D = BufferFiller.v(this.privateExponent);
			}
			return parameters;
		}
		/// <summary>
		/// The checks that throw on a missing or zero modulus, missing exponents, or a zero
		/// exponent or D all run before any field changes. Such a failure therefore leaves the
		/// previous key in place.
		/// </summary>
		public override void ImportParameters( RSAParameters parameters ) {
			BigNumber modulusValue = null;
			BigNumber exponentValue = null;
			BigNumber privateValue = null;
			if ( parameters.Modulus==null ) throw new CryptographicException("Missing RSA parameter: Modulus.");
			modulusValue = new BigNumber(1, parameters.Modulus);
			if ( TimerEntry.ObjectsEqual(modulusValue, BigNumber.bue,20,76) ) throw new CryptographicException("Invalid RSA parameter: Modulus cannot be zero.");
			if ( parameters.Exponent==null && parameters.D==null ) throw new CryptographicException("Missing RSA parameters: Public or Private exponent must be present.");
			if ( parameters.Exponent!=null ) {
				exponentValue = new BigNumber(1, parameters.Exponent);
				if ( TimerEntry.ObjectsEqual(exponentValue, BigNumber.bue,369,297) ) throw new CryptographicException("Invalid RSA parameter: Exponent cannot be zero.");
			}
			if ( parameters.D!=null ) {
				privateValue = new BigNumber(1, parameters.D);
				if ( TimerEntry.ObjectsEqual(privateValue, BigNumber.bue,840,784) ) throw new CryptographicException("Invalid RSA paramete: D cannot be zero.");
			}
			if ( this.validateKeySize && !BufferFiller.d(this.LegalKeySizesValue, modulusValue.b()) ) BufferFiller.rK(this.LegalKeySizesValue);
			this.modulus = modulusValue;
			this.exponent = exponentValue;
			this.privateExponent = privateValue;
			// The prime-based fields are cleared first, so none from an earlier key survives when
			// the new parameters omit them.
			this.primeP = (this.primeQ = (this.exponentP = (this.exponentQ = (this.inverseQ = null))));
			if ( parameters.P!=null ) this.primeP = new BigNumber(1, parameters.P);
			if ( parameters.Q!=null ) this.primeQ = new BigNumber(1, parameters.Q);
			// A missing DP or DQ is derived from D and the matching prime. A missing InverseQ is
			// derived from both primes. When those inputs are absent, the field stays null.
			if ( parameters.DP!=null )
				this.exponentP = new BigNumber(1, parameters.DP);
			else if ( this.privateExponent!=null && this.primeP!=null )
				this.exponentP = this.privateExponent.b(this.primeP.y(BigNumber.buf));
			if ( parameters.DQ!=null )
				this.exponentQ = new BigNumber(1, parameters.DQ);
			else if ( this.privateExponent!=null && this.primeQ!=null )
				this.exponentQ = this.privateExponent.b(this.primeQ.y(BigNumber.buf));
			if ( parameters.InverseQ!=null )
				this.inverseQ = new BigNumber(1, parameters.InverseQ);
			else if ( this.primeP!=null && this.primeQ!=null )
				this.inverseQ = this.primeQ.rm(this.primeP);
		}
		/// <summary>
		/// Builds a block of 0x00, 0x01, 0xff padding, a zero separator, the prefix and the digest.
		/// It then applies the private-key path and left-pads the signature with zeros to keyBytes.
		/// The last byte of a non-empty prefix must equal the digest length, and the key must hold
		/// at least 11 bytes beyond the prefix and digest.
		/// </summary>
		private byte[] SignDigest( byte[] digest, byte[] prefix ) {
			if ( digest==null ) throw new ArgumentNullException("rgbHash");
			if ( prefix.Length>0 && digest.Length!=prefix[prefix.Length-1] ) throw new CryptographicException("Hash size invalid.");
			if ( this.modulus==null ) throw new CryptographicException("RSA parameters not set.");
			int keyBytes = (this.modulus.a()+7)/8;
			if ( keyBytes<prefix.Length+digest.Length+11 ) throw new CryptographicException("RSA key too short to sign message.");
			byte[] encoded = new byte[keyBytes];
			encoded[1] = 0x01;
			if ( prefix!=EmptyPrefix ) {
				// Example: keyBytes 128, a 15-byte prefix and a 20-byte digest give prefixStart
				// 93. That puts 0xff at 2..91, the separator at 92, the prefix at 93..107 and the
				// digest at 108..127.
				int prefixStart = keyBytes-prefix.Length-digest.Length;
				for ( int i=2; i<prefixStart-1; i++ )
					encoded[i] = 0xff;
				BufferCopier.c(prefix, 0, encoded, prefixStart, prefix.Length);
				BufferCopier.c(digest, 0, encoded, prefixStart+prefix.Length, digest.Length);
			} else {
				// Without a prefix, padding runs from index 2 for keyBytes-digest.Length-3 bytes.
				// The separator follows, and the digest fills the end.
				int paddingLength = keyBytes-digest.Length-3;
				for ( int i=2; i<paddingLength+2; i++ )
					encoded[i] = 0xff;
				BufferCopier.c(digest, 0, encoded, paddingLength+3, digest.Length);
			}
			byte[] signature = this.DecryptRaw(encoded);
			if ( signature.Length<keyBytes ) {
				byte[] padded = new byte[keyBytes];
				BufferCopier.c(signature, 0, padded, keyBytes-signature.Length, signature.Length);
				signature = padded;
			}
			byte[] result = signature;
			return result;
		}
		/// <summary>
		/// SignHash and SignBuffer pass the input through ComputeHash or ComputeDigest with the
		/// resolved algorithm, and pick the prefix from that algorithm's type or size.
		/// SignHashByName takes a ready digest and picks the prefix by name.
		/// </summary>
		public byte[] SignHash( byte[] data, object halg ) {
			HashAlgorithm hash = GetHashAlgorithm(halg);
			return this.SignDigest(DotStuffedFileReader.ComputeHash(hash, data, 105, 103), GetDigestPrefix(hash));
		}
		public byte[] SignBuffer( byte[] data, int offset, int count, object halg ) {
			HashAlgorithm hash = GetHashAlgorithm(halg);
			return this.SignDigest(MelmeTro.FeedOps.Sort.ComputeDigest(hash, data, offset, count, 863, 866), GetDigestPrefix(hash));
		}
		public byte[] SignStream( ByteStream input, object halg ) {
			HashAlgorithm hash = GetHashAlgorithm(halg);
			// Only an IOException from this step is turned into a CryptographicException.
			try { 
				return this.SignDigest(AssemblyOperationFinder.K(hash, input, 977, 928), GetDigestPrefix(hash));
			}
			catch (IOException) {
				throw new CryptographicException("Cannot read from input stream.");
			}
		}
		public byte[] SignHashByName( byte[] digest, string hashName ) { return this.SignDigest(digest, GetDigestPrefixByName(hashName)); }
		/// <summary>
		/// Runs the public-key path on the signature, left-pads the result to keyBytes and checks
		/// the layout SignDigest writes. It returns false at the first mismatch instead of
		/// throwing.
		/// </summary>
		private bool VerifyDigest( byte[] digest, byte[] prefix, byte[] signature ) {
			if ( digest==null ) throw new ArgumentNullException("rgbHash");
			if ( signature==null ) throw new ArgumentNullException("rgbSignature");
			if ( prefix.Length>0 && digest.Length!=prefix[prefix.Length-1] ) throw new CryptographicException("Invalid hash size.");
			if ( this.modulus==null ) throw new CryptographicException("RSA parameters not set.");
			int keyBytes = (this.modulus.a()+7)/8;
			if ( keyBytes<prefix.Length+digest.Length+11 ) throw new CryptographicException("RSA key too short to decrypt message.");
			byte[] decrypted = this.EncryptRaw(signature); // May go over block size.
			if ( decrypted.Length<keyBytes ) {
				byte[] padded = new byte[keyBytes];
				BufferCopier.c(decrypted, 0, padded, keyBytes-decrypted.Length, decrypted.Length);
				decrypted = padded;
			}
			if ( decrypted[0]!=0x00 || decrypted[1]!=0x01 ) return false;
			// position starts at the separator index, so the loop requires 0xff in every byte
			// between the two header bytes and the separator.
			int position = keyBytes-prefix.Length-digest.Length-1;
			for ( int i=2; i<position; i++ )
				if ( decrypted[i]!=0xff ) return false;
			if ( prefix!=EmptyPrefix ) {
				if ( decrypted[position++]!=0 ) return false;
				for ( int i=0; i<prefix.Length; i++ )
					if ( decrypted[position+i]!=prefix[i] ) return false;
			} else
				position++;
			// After the prefix, position points at the first digest byte, and the digest is
			// compared up to the end of the block.
			position += prefix.Length;
			for ( int i=0; i<digest.Length; position++,i++ )
				if ( decrypted[position]!=digest[i] ) return false;
			return true;
		}
		/// <summary>
		/// VerifyHash computes the digest from data itself. VerifyHashByName takes a ready digest
		/// and picks the prefix by name.
		/// </summary>
		public bool VerifyHash( byte[] data, object halg, byte[] signature ) { 
			HashAlgorithm hash = GetHashAlgorithm(halg);
			return this.VerifyDigest(DotStuffedFileReader.ComputeHash(hash, data, 587, 581), GetDigestPrefix(hash), signature);
		}
		public bool VerifyHashByName( byte[] digest, string hashName, byte[] signature ) { return this.VerifyDigest(digest, GetDigestPrefixByName(hashName), signature); }
		public override string KeyExchangeAlgorithm { get { return "RSA-PKCS1-KeyEx"; } }
		public override string SignatureAlgorithm { get { return "http://www.w3.org/2000/09/xmldsig#rsa-sha1"; } }

		~Pkcs1Rsa(){
			this.Dispose(false);
		}
		protected override void Dispose(bool disposing){
		}

		// random source for key generation backed by a cryptographic generator
		private sealed class CryptoRandom : Random {
			private readonly RandomNumberGenerator source = new RNGCryptoServiceProvider();
			/// <summary>
			/// The shift keeps the top 53 of 64 random bits, and dividing by 2^53 gives a double in
			/// [0, 1) on an even grid.
			/// </summary>
			protected override double Sample() {
				byte[] bytes = new byte[8];
				source.GetBytes(bytes);
				return (BitConverter.ToUInt64(bytes, 0) >> 11) / (double)(1UL << 53);
			}
			/// <summary>
			/// Scaling by int.MaxValue and truncating gives a result from 0 to int.MaxValue-1.
			/// </summary>
			public override int Next() {
				return (int)(Sample() * int.MaxValue);
			}
			/// <summary>
			/// NextBytes bypasses Sample and fills the buffer straight from the generator.
			/// </summary>
			public override void NextBytes( byte[] buffer ) {
				source.GetBytes(buffer);
			}
		}
	}
}
