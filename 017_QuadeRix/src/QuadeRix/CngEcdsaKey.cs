/*
 * Holds an elliptic-curve key for P-256, P-384 or P-521 as raw byte arrays (X, Y and an optional
 * private scalar) plus a curve id, and does its signing, verification and secret derivation
 * through ncrypt.dll. Each operation rebuilds a key blob from those arrays with BuildKeyBlob,
 * imports it into a provider handle, makes the native call, and frees every handle in a finally
 * block. Key material enters through ImportParameters, ImportCngKeyBlob or GenerateKey, which
 * ExportParameters runs on demand. Sign and derive calls also need the private scalar, so one of
 * those must run first. Static helpers convert between curve ids, OIDs and curve parameter sets,
 * and encode or decode uncompressed points.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace QuadeRix
{
	internal sealed class CngEcdsaKey : CngEcdsaBase
	{
		/// <summary>
		/// X coordinate of the public point; null means no key is loaded yet, which makes
		/// ExportParameters generate one.
		/// </summary>
		private byte[] publicKeyX;

		/// <summary>
		/// In this class, x carries the curve id (0 to 2) and A carries the Y coordinate; the
		/// private scalar lives in base.q.
		/// </summary>
		private MelmeTro.includes.installTrialModal_rst.EccParameterSet parameters;

		/// <summary>
		/// Curve ids returned by CurveIdOf and CurveIdFromOid, accepted by SetCurve, and read by
		/// GetCngAlgorithmName and BuildKeyBlob; -1 means no match.
		/// </summary>
		public const int UnknownCurveId = -1;

		public const int P256CurveId = 0;

		public const int P384CurveId = 1;

		public const int P521CurveId = 2;

		/// <summary>
		/// Hash ids used as the section argument of DeriveTlsKey; GetHashAlgorithmName maps each
		/// one, and its alternate 7 to 11 form, to a CNG hash name.
		/// </summary>
		public const int Sha256HashId = 1;

		public const int Sha384HashId = 2;

		public const int Sha512HashId = 3;

		public const int Md2HashId = 4;

		public const int Md4HashId = 5;

		public const int Md5HashId = 6;

		public const int Sha1AltHashId = 7;

		public const int Sha256AltHashId = 8;

		public const int Sha384AltHashId = 9;

		public const int Sha512AltHashId = 10;

		public const int Md5AltHashId = 11;

		public const int EmptyHashId = 12;

		public static string EcPublicKeyOid = "1.2.840.10045.2.1";

		public static string CurveP256Oid = "1.2.840.10045.3.1.7";

		public static string CurveP384Oid = "1.3.132.0.34";

		public static string CurveP521Oid = "1.3.132.0.35";

		private static string P256AlgorithmName = "ECDSA_P256";

		private static string P384AlgorithmName = "ECDSA_P384";

		private static string P521AlgorithmName = "ECDSA_P521";

		/// <summary>
		/// Purpose strings passed straight to NCryptDeriveKey as its KDF name; they also set how
		/// many KdfBuffer entries DeriveSecretAgreement builds.
		/// </summary>
		public static string HashPurpose = "HASH";

		public static string HmacPurpose = "HMAC";

		public static string TlsPrfPurpose = "TLS_PRF";

		private static string KeyStorageProviderName = "Microsoft Software Key Storage Provider";

		private static int ExportPolicyFlags = 2;

		/// <summary>
		/// Values written into KdfBuffer.BufferType to tell the native KDF what each buffer holds.
		/// </summary>
		public static int HashAlgorithmBufferType = 0;

		public static int SecretPrefixBufferType = 1;

		public static int SecretSuffixBufferType = 2;

		public static int TlsLabelBufferType = 3;

		public static int TlsSeedBufferType = 4;

		public static int TlsPrfSecretBufferType = 5;

		public const int Sha1HashId = 0;

		/// <summary>
		/// Laid out in the field order ncrypt expects for a buffer descriptor: a version, a count,
		/// then a pointer to a pinned KdfBuffer array.
		/// </summary>
		internal struct DeriveKeyBuffers
		{
			public int Version;
			public int BufferCount;
			public IntPtr BuffersPointer;
		}

		/// <summary>
		/// A single parameter entry for NCryptDeriveKey: byte length, type tag and a pointer to
		/// unmanaged memory.
		/// </summary>
		internal struct KdfBuffer
		{
			public int BufferLength;

			public int BufferType;

			public IntPtr BufferPointer;
		}

		[DllImport("ncrypt.dll", EntryPoint = "NCryptOpenStorageProvider", CharSet=CharSet.Auto)]
		private static extern uint NCryptOpenStorageProvider(out IntPtr p0, string p1, int p2);

		[DllImport("ncrypt.dll", EntryPoint = "NCryptCreatePersistedKey", CharSet=CharSet.Auto)]
		private static extern uint NCryptCreatePersistedKey(IntPtr p0, out IntPtr p1, string p2, string p3, int p4, int p5);

		[DllImport("ncrypt.dll", EntryPoint = "NCryptSetProperty", CharSet=CharSet.Auto)]
		private static extern uint NCryptSetProperty(IntPtr p0, string p1, byte[] p2, int p3, uint p4);

		[DllImport("ncrypt.dll", EntryPoint = "NCryptFinalizeKey", CharSet=CharSet.Auto)]
		private static extern uint NCryptFinalizeKey(IntPtr p0, int p1);

		[DllImport("ncrypt.dll", EntryPoint = "NCryptExportKey", CharSet=CharSet.Auto)]
		private static extern uint NCryptExportKey(IntPtr p0, IntPtr p1, string p2, IntPtr p3, byte[] p4, int p5, out int p6, int p7);

		[DllImport("ncrypt.dll", EntryPoint = "NCryptSignHash", CharSet=CharSet.Auto)]
		private static extern uint NCryptSignHash(IntPtr p0, IntPtr p1, byte[] p2, int p3, byte[] p4, int p5, out int p6, int p7);

		[DllImport("ncrypt.dll", EntryPoint = "NCryptVerifySignature", CharSet=CharSet.Auto)]
		private static extern uint NCryptVerifySignature(IntPtr p0, IntPtr p1, byte[] p2, int p3, byte[] p4, int p5, int p6);

		[DllImport("ncrypt.dll", EntryPoint = "NCryptImportKey", CharSet=CharSet.Auto)]
		private static extern uint NCryptImportKey(IntPtr p0, IntPtr p1, string p2, IntPtr p3, out IntPtr p4, byte[] p5, int p6, int p7);

		[DllImport("ncrypt.dll", EntryPoint = "NCryptSecretAgreement", CharSet=CharSet.Auto)]
		private static extern uint NCryptSecretAgreement(IntPtr p0, IntPtr p1, out IntPtr p2, int p3);

		[DllImport("ncrypt.dll", EntryPoint = "NCryptDeriveKey", CharSet=CharSet.Auto)]
		private static extern uint NCryptDeriveKey(IntPtr p0, string p1, ref CngEcdsaKey.DeriveKeyBuffers p2, byte[] p3, int p4, out int p5, int p6);

		[DllImport("ncrypt.dll", EntryPoint = "NCryptFreeObject", CharSet=CharSet.Auto)]
		private static extern uint NCryptFreeObject(IntPtr p0);

		/// <summary>
		/// Returns the parameter set for ids 0, 1 and 2, and null for any other id.
		/// </summary>
		public static CurveParameters CurveFromId(int z)
		{
			CurveParameters curve = null;
			CurveParameters result;
			if (z == 0)
			{
				result = CurveParameters.NistP256;
			}
			else
			{
				if (z == 1)
				{
					result = CurveParameters.NistP384;
				}
				else
				{
					if (z == 2)
					{
						result = CurveParameters.NistP521;
					}
					else
					{
						result = curve;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Matches only when all six values (prime, a, b, generator X and Y, order) equal one of
		/// the three named curves; any difference gives -1.
		/// </summary>
		public static int CurveIdOf(CurveParameters z)
		{
			int result;
			if (ByteBuffer5.ContentEquals(z.Prime, CurveParameters.NistP256.Prime) && ByteBuffer5.ContentEquals(z.CurveA, CurveParameters.NistP256.CurveA) && ByteBuffer5.ContentEquals(z.CurveB, CurveParameters.NistP256.CurveB) && ByteBuffer5.ContentEquals(z.GeneratorX, CurveParameters.NistP256.GeneratorX) && ByteBuffer5.ContentEquals(z.GeneratorY, CurveParameters.NistP256.GeneratorY) && ByteBuffer5.ContentEquals(z.Order, CurveParameters.NistP256.Order))
			{
				result = 0;
			}
			else
			{
				if (ByteBuffer5.ContentEquals(z.Prime, CurveParameters.NistP384.Prime) && ByteBuffer5.ContentEquals(z.CurveA, CurveParameters.NistP384.CurveA) && ByteBuffer5.ContentEquals(z.CurveB, CurveParameters.NistP384.CurveB) && ByteBuffer5.ContentEquals(z.GeneratorX, CurveParameters.NistP384.GeneratorX) && ByteBuffer5.ContentEquals(z.GeneratorY, CurveParameters.NistP384.GeneratorY) && ByteBuffer5.ContentEquals(z.Order, CurveParameters.NistP384.Order))
				{
					result = 1;
				}
				else
				{
					if (ByteBuffer5.ContentEquals(z.Prime, CurveParameters.NistP521.Prime) && ByteBuffer5.ContentEquals(z.CurveA, CurveParameters.NistP521.CurveA) && ByteBuffer5.ContentEquals(z.CurveB, CurveParameters.NistP521.CurveB) && ByteBuffer5.ContentEquals(z.GeneratorX, CurveParameters.NistP521.GeneratorX) && ByteBuffer5.ContentEquals(z.GeneratorY, CurveParameters.NistP521.GeneratorY) && ByteBuffer5.ContentEquals(z.Order, CurveParameters.NistP521.Order))
					{
						result = 2;
					}
					else
					{
						result = -1;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Compares with EncodingHelper.EqualsIgnoreCaseText, so OID case does not matter.
		/// </summary>
		public static bool IsKnownCurveOid(string z)
		{
			return EncodingHelper.EqualsIgnoreCaseText(z, CngEcdsaKey.CurveP256Oid) || EncodingHelper.EqualsIgnoreCaseText(z, CngEcdsaKey.CurveP384Oid) || EncodingHelper.EqualsIgnoreCaseText(z, CngEcdsaKey.CurveP521Oid);
		}

		public static int CurveIdFromOid(string z)
		{
			int result;
			if (EncodingHelper.EqualsIgnoreCaseText(z, CngEcdsaKey.CurveP256Oid))
			{
				result = 0;
			}
			else
			{
				if (EncodingHelper.EqualsIgnoreCaseText(z, CngEcdsaKey.CurveP384Oid))
				{
					result = 1;
				}
				else
				{
					if (EncodingHelper.EqualsIgnoreCaseText(z, CngEcdsaKey.CurveP521Oid))
					{
						result = 2;
					}
					else
					{
						result = -1;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Builds 0x04 || X || Y with no length check; 32-byte X and Y give a 65-byte array. A true
		/// flag throws, because only the uncompressed form is built.
		/// </summary>
		public static byte[] EncodeUncompressedPoint(bool z, byte[] aa, byte[] ac)
		{
			byte[] array = new byte[aa.Length + ac.Length + 1];
			bool flag = z;
			if(flag){
				throw new ConnectionException("Unsupported compressed point.");
			}
			// uncompressed point marker
			array[0] = 4;
			// copy x
			Array.Copy(aa, 0, array, 1, aa.Length);
			// copy y
			Array.Copy(ac, 0, array, 1 + aa.Length, ac.Length);
			return array;
		}

		/// <summary>
		/// The caller supplies aa and ac, and each must be long enough for half the point data. A
		/// single leading zero byte is skipped before the 0x04 marker is checked. For a 65-byte
		/// input, num = 32 and each coordinate gets 32 bytes.
		/// </summary>
		public static void DecodeUncompressedPoint(byte[] z, ref byte[] aa, ref byte[] ac)
		{
			int i = 0;
			bool flag = z[0] == 0;
			if(flag){
				i++;
			}
			bool flag2 = z[i] == 4;
			if(flag2){
				int num = (z.Length - 1) / 2;
				Array.Copy(z, i + 1, aa, 0, num);
				Array.Copy(z, i + 1 + num, ac, 0, num);
			}else{
				throw new ConnectionException("Unsupported compressed point.");
			}
		}

		~CngEcdsaKey()
		{
			this.Dispose(false);
		}

		/// <summary>
		/// Starts with no key material and curve id 0, which selects P-256 until SetCurve or an
		/// import changes it.
		/// </summary>
		public CngEcdsaKey()
		{
			this.parameters = new MelmeTro.includes.installTrialModal_rst.EccParameterSet();
			base.q = null;
			this.publicKeyX = null;
			byte[] a = null;
			this.parameters.A = a;
			int x = 0;
			this.parameters.x = x;
		}

		/// <summary>
		/// Ids outside 0 to 2 are ignored without an error, and the previous curve stays in place.
		/// </summary>
		public void SetCurve(int z)
		{
			bool flag = z < 0 || z > 2;
			if (!flag)
			{
				this.parameters.x = z;
			}
		}

		public int GetCurve()
		{
			return this.parameters.x;
		}

		/// <summary>
		/// Calling this with no key loaded generates a fresh key on the current curve. The fields
		/// written are: h holds the curve id, q holds X, D holds Y, and H holds the private scalar
		/// only when z is true.
		/// </summary>
		public override HashFinalizer ExportParameters(bool z)
		{
			bool flag = this.publicKeyX == null;
			if (flag)
			{
				this.GenerateKey();
			}
			HashFinalizer result = new HashFinalizer();
			result.h = this.parameters.x;
			result.q = this.publicKeyX;
			result.D = this.parameters.A;
			flag = !z;
			if (!flag)
			{
				result.H = base.q;
			}
			return result;
		}

		public override void ImportParameters(HashFinalizer z)
		{
			// Rejects missing coordinates, and also coordinates whose BigNumber.IntValue is zero.
			bool flag = z.q == null || new BigNumber(1, z.q).IntValue() == 0 || z.D == null || new BigNumber(1, z.D).IntValue() == 0;
			if (flag)
			{
				throw new CryptographicException("Specified ECC parameters are invalid.");
			}
			// Copies the arrays so later changes to the caller's object do not change this key.
			// The curve id in h is taken without a range check.
			this.publicKeyX = new byte[z.q.Length];
			Array.Copy(z.q, 0, this.publicKeyX, 0, this.publicKeyX.Length);
			this.parameters.A = new byte[z.D.Length];
			Array.Copy(z.D, 0, this.parameters.A, 0, this.parameters.A.Length);
			flag = z.H == null;
			if (!flag)
			{
				base.q = new byte[z.H.Length];
				Array.Copy(z.H, 0, base.q, 0, base.q.Length);
			}
			else
			{
				base.q = null;
			}
			this.parameters.x = z.h;
		}

		/// <summary>
		/// Hashes with Hash160Algorithm before signing; VerifyData must use the same hash for a
		/// signature to match.
		/// </summary>
		public byte[] SignData(byte[] z)
		{
			System.Security.Cryptography.HashAlgorithm hashAlgorithm = new Hash160Algorithm();
			return this.SignHash(hashAlgorithm.ComputeHash(z));
		}

		public bool VerifyData(byte[] z, byte[] aa)
		{
			System.Security.Cryptography.HashAlgorithm hashAlgorithm = new Hash160Algorithm();
			return this.VerifyHash(hashAlgorithm.ComputeHash(z), aa);
		}

		/// <summary>
		/// The private scalar is required because the blob is imported as a private blob (ad =
		/// true) with the signing form of the header (ae = false).
		/// </summary>
		public byte[] SignHash(byte[] z)
		{
			bool flag = z == null;
			if (flag)
			{
				throw new ArgumentNullException("rgbHash");
			}
			flag = this.publicKeyX == null || this.parameters.A == null;
			if (flag)
			{
				throw new CryptographicException("ECC parameters not set.");
			}
			flag = base.q == null;
			if (flag)
			{
				throw new CryptographicException("Cannot sign without a private key.");
			}
			byte[] result = null;
			IntPtr zero = IntPtr.Zero;
			IntPtr zero2 = IntPtr.Zero;
			// The provider and key handles are local to this call, so nothing stays open between
			// signatures; the finally block frees both.
			this.ImportKey(this.publicKeyX, this.parameters.A, base.q, true, false, ref zero2, ref zero);
			uint num = 0u;
			int num2 = 0;
			try
			{
				// First call passes a null output to learn the signature size in num2; the second
				// call fills a buffer of that size.
				num = CngEcdsaKey.NCryptSignHash(zero2, IntPtr.Zero, z, z.Length, null, 0, out num2, 0);
				flag = (num != 0u);
				if (flag)
				{
					this.CheckStatus(num);
				}
				result = new byte[num2];
				num = CngEcdsaKey.NCryptSignHash(zero2, IntPtr.Zero, z, z.Length, result, result.Length, out num2, 0);
				flag = (num != 0u);
				if (flag)
				{
					this.CheckStatus(num);
				}
			}
			finally
			{
				this.FreeHandle(ref zero);
				this.FreeHandle(ref zero2);
			}
			return result;
		}

		/// <summary>
		/// Returns false for any nonzero status, not only for a bad signature, so native failures
		/// are not thrown here. The key is imported as a public blob, so base.q is not needed.
		/// </summary>
		public bool VerifyHash(byte[] z, byte[] aa)
		{
			bool flag = z == null;
			if (flag)
			{
				throw new ArgumentNullException("rgbHash");
			}
			flag = aa == null;
			if (flag)
			{
				throw new ArgumentNullException("rgbSignature");
			}
			flag = (this.publicKeyX == null || this.parameters.A == null);
			if (flag)
			{
				throw new CryptographicException("ECC parameters not set.");
			}
			IntPtr zero = IntPtr.Zero;
			IntPtr zero2 = IntPtr.Zero;
			uint num = 0u;
			bool result;
			try
			{
				this.ImportKey(this.publicKeyX, this.parameters.A, base.q, false, false, ref zero2, ref zero);
				num = CngEcdsaKey.NCryptVerifySignature(zero2, IntPtr.Zero, z, z.Length, aa, aa.Length, 0);
				result = (num == 0u);
			}
			finally
			{
				this.FreeHandle(ref zero);
				this.FreeHandle(ref zero2);
			}
			return result;
		}

		/// <summary>
		/// Picks the KDF purpose from the section id: 7 to 11 select HMAC, 12 selects TLS_PRF, and
		/// all others select HASH. The same id then picks the hash name in DeriveSecretAgreement.
		/// </summary>
		public byte[] DeriveTlsKey(HashFinalizer otherKey, int section, byte[] pbOtherInfo, byte[] pbLabel, byte[] pbSeed)
		{
			string str = CngEcdsaKey.HashPurpose;
			bool flag = section >= 7 && section <= 11;
			if (flag)
			{
				str = CngEcdsaKey.HmacPurpose;
			}
			else
			{
				bool flag2 = section == 12;
				if (flag2)
				{
					str = CngEcdsaKey.TlsPrfPurpose;
				}
			}
			return this.DeriveSecretAgreement(otherKey, str, section, pbOtherInfo, pbLabel, pbSeed);
		}

		/// <summary>
		/// Ids 0 to 3 and 7 to 10 map to the same SHA family; 12 and unknown ids give an empty
		/// name, which is written to the buffer only when the purpose is not TLS_PRF.
		/// </summary>
		private string GetHashAlgorithmName(int z)
		{
			string result;
			switch (z)
			{
			case 0:
			case 7:
				result = "SHA1";
				return result;
			case 1:
			case 8:
				result = "SHA256";
				return result;
			case 2:
			case 9:
				result = "SHA384";
				return result;
			case 3:
			case 10:
				result = "SHA512";
				return result;
			case 4:
				result = "MD2";
				return result;
			case 5:
				result = "MD4";
				return result;
			case 6:
			case 11:
				result = "MD5";
				return result;
			case 12:
				result = "";
				return result;
			}
			result = "";
			return result;
		}

		/// <summary>
		/// aa is the KDF purpose, ac the hash id, and ad, ae and af are the byte inputs placed in
		/// the KDF buffers. Both keys must use the same curve id. For TLS_PRF, ad must be non-empty
		/// and ae must be exactly 64 bytes.
		/// </summary>
		public byte[] DeriveSecretAgreement(HashFinalizer z, string aa, int ac, byte[] ad, byte[] ae, byte[] af)
		{
			string text = this.GetHashAlgorithmName(ac);
			bool flag = this.publicKeyX == null || this.parameters.A == null;
			if (flag)
			{
				throw new CryptographicException("ECC parameters not set.");
			}
			flag = base.q == null;
			if (flag)
			{
				throw new CryptographicException("Cannot compute agreement without a private key.");
			}
			flag = (z == null || z.q == null || z.D == null);
			if (flag)
			{
				throw new CryptographicException("ECDH public key not set.");
			}
			flag = (this.parameters.x != z.h);
			if (flag)
			{
				throw new CryptographicException("This operation must be perfomed with the same curve.");
			}
			// Uses aa.Equals, so a null purpose string throws NullReferenceException here, before
			// any native call.
			bool flag2 = aa.Equals(CngEcdsaKey.TlsPrfPurpose) && ((ad == null || ad.Length == 0) || (ae == null || ae.Length == 0));
			if (flag2)
			{
				throw new CryptographicException("TLSSeed and TLSLabel must be set.");
			}
			bool flag3 = aa.Equals(CngEcdsaKey.TlsPrfPurpose) && ae.Length != 64;
			if (flag3)
			{
				throw new CryptographicException("TLSSeed must be 64 bytes long.");
			}
			bool flag4 = aa.Equals(CngEcdsaKey.TlsPrfPurpose) && ((ad == null || ad.Length <= 0));
			if (flag4)
			{
				throw new CryptographicException("TLSLabel must be specified.");
			}
			byte[] result = null;
			IntPtr zero = IntPtr.Zero;
			IntPtr zero2 = IntPtr.Zero;
			IntPtr zero3 = IntPtr.Zero;
			IntPtr zero4 = IntPtr.Zero;
			IntPtr zero5 = IntPtr.Zero;
			IntPtr zero6 = IntPtr.Zero;
			IntPtr zero7 = IntPtr.Zero;
			IntPtr zero8 = IntPtr.Zero;
			GCHandle arrayHandle = default(GCHandle);
			try
			{
				// Both keys are imported with the key-exchange form of the header (ae = true) and
				// share the provider handle zero3, which is opened only once. Only the local key
				// carries the private scalar.
				this.ImportKey(this.publicKeyX, this.parameters.A, base.q, true, true, ref zero4, ref zero3);
				this.ImportKey(z.q, z.D, null, false, true, ref zero, ref zero3);
				uint status = CngEcdsaKey.NCryptSecretAgreement(zero4, zero, out zero2, 0);
				flag = (status != 0u);
				if (flag)
				{
					this.CheckStatus(status);
				}
				// Array sizes match how many entries get filled below: HASH 3 (hash name, ad, ae),
				// HMAC 4 (hash name, af, ad, ae), TLS_PRF 2 (ad, ae).
				CngEcdsaKey.KdfBuffer[] array = null;
				bool flag5 = aa.Equals(CngEcdsaKey.HashPurpose);
				if (flag5)
				{
					array = new CngEcdsaKey.KdfBuffer[3];
				}
				else
				{
					bool flag6 = aa.Equals(CngEcdsaKey.HmacPurpose);
					if (flag6)
					{
						array = new CngEcdsaKey.KdfBuffer[4];
					}
					else
					{
						array = new CngEcdsaKey.KdfBuffer[2];
					}
				}
				int num = 0;
				bool flag7 = !aa.Equals(CngEcdsaKey.TlsPrfPurpose);
				if (flag7)
				{
					array[num].BufferType = CngEcdsaKey.HashAlgorithmBufferType;
					// Byte length of the UTF-16 string plus its terminator; for example, "SHA256"
					// gives (6 + 1) * 2 = 14.
					array[num].BufferLength = (text.Length + 1) * 2;
					zero8 = Marshal.StringToHGlobalUni(text);
					array[num].BufferPointer = zero8;
					num++;
				}
				bool flag8 = aa.Equals(CngEcdsaKey.HmacPurpose);
				if (flag8)
				{
					array[num].BufferType = CngEcdsaKey.TlsLabelBufferType;
					// Null or empty inputs are passed as a zero length with a null pointer; the
					// native KDF decides whether that is allowed.
					array[num].BufferLength = ((af == null) ? 0 : af.Length);
					bool flag9 = af != null && af.Length > 0;
					if (flag9)
					{
						zero6 = Marshal.AllocHGlobal(af.Length);
						Marshal.Copy(af, 0, zero6, af.Length);
					}
					array[num].BufferPointer = zero6;
					num++;
				}
				array[num].BufferType = (aa.Equals(CngEcdsaKey.TlsPrfPurpose) ? CngEcdsaKey.TlsSeedBufferType : CngEcdsaKey.SecretPrefixBufferType);
				array[num].BufferLength = ((ad == null) ? 0 : ad.Length);
				bool flag10 = ad != null && ad.Length > 0;
				if (flag10)
				{
					zero5 = Marshal.AllocHGlobal(ad.Length);
					Marshal.Copy(ad, 0, zero5, ad.Length);
				}
				array[num].BufferPointer = zero5;
				num++;
				array[num].BufferType = (aa.Equals(CngEcdsaKey.TlsPrfPurpose) ? CngEcdsaKey.TlsPrfSecretBufferType : CngEcdsaKey.SecretSuffixBufferType);
				array[num].BufferLength = ((ae == null) ? 0 : ae.Length);
				bool flag11 = ae != null && ae.Length > 0;
				if (flag11)
				{
					zero7 = Marshal.AllocHGlobal(ae.Length);
					Marshal.Copy(ae, 0, zero7, ae.Length);
				}
				array[num].BufferPointer = zero7;
				num++;
				CngEcdsaKey.DeriveKeyBuffers buffers = default(CngEcdsaKey.DeriveKeyBuffers);
				buffers.BufferCount = array.Length;
				// Pinned so the address given to native code stays valid until the handle is freed
				// in the finally block.
				arrayHandle = GCHandle.Alloc(array, GCHandleType.Pinned);
				buffers.BuffersPointer = arrayHandle.AddrOfPinnedObject();
				buffers.Version = 0;
				int num2 = 0;
				// Same two-call pattern as signing: query the output size, then derive into a
				// buffer of that size.
				status = CngEcdsaKey.NCryptDeriveKey(zero2, aa, ref buffers, null, 0, out num2, 0);
				flag = (status != 0u);
				if (flag)
				{
					this.CheckStatus(status);
				}
				result = new byte[num2];
				status = CngEcdsaKey.NCryptDeriveKey(zero2, aa, ref buffers, result, result.Length, out num2, 0);
				flag = (status != 0u);
				if (flag)
				{
					this.CheckStatus(status);
				}
			}
			finally
			{
				// Every unmanaged buffer and handle is freed even when a native call throws;
				// FreeHandle resets each handle to zero, so it is never freed twice.
				bool flag12 = !zero7.Equals(IntPtr.Zero);
				if (flag12)
				{
					Marshal.FreeHGlobal(zero7);
				}
				bool flag13 = zero5 != IntPtr.Zero;
				if (flag13)
				{
					Marshal.FreeHGlobal(zero5);
				}
				bool flag14 = zero6 != IntPtr.Zero;
				if (flag14)
				{
					Marshal.FreeHGlobal(zero6);
				}
				if (zero8 != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(zero8);
				}
				if (arrayHandle.IsAllocated)
				{
					arrayHandle.Free();
				}
				this.FreeHandle(ref zero3);
				this.FreeHandle(ref zero);
				this.FreeHandle(ref zero2);
				this.FreeHandle(ref zero4);
			}
			return result;
		}

		/// <summary>
		/// Reads a blob with an 8-byte header followed by X, Y and, when byte 3 is even, the
		/// private scalar. The component size comes from the remaining length. For example, a
		/// 104-byte blob with an even byte 3 gives 96 / 3 = 32, which selects P-256. A size other
		/// than 32, 48 or 66 leaves the curve id unchanged.
		/// </summary>
		public void ImportCngKeyBlob(byte[] z)
		{
			bool flag = z[3] % 2 == 0;
			int num = flag ? 3 : 2;
			int num2 = (z.Length - 8) / num;
			bool flag2 = num2 < 32;
			if (flag2)
			{
				throw new ConnectionException("Invalid CNGKey");
			}
			this.parameters.x = num2 == 32 ? 0 : (num2 == 48 ? 1 : (num2 == 66 ? 2 : this.parameters.x));
			this.publicKeyX = new byte[num2];
			this.parameters.A = new byte[num2];
			int num3 = 8;
			Array.Copy(z, num3, this.publicKeyX, 0, this.publicKeyX.Length);
			num3 += num2;
			Array.Copy(z, num3, this.parameters.A, 0, this.parameters.A.Length);
			flag2 = flag;
			if (flag2)
			{
				base.q = new byte[num2];
				num3 += num2;
				Array.Copy(z, num3, base.q, 0, base.q.Length);
			}
			else
			{
				base.q = null;
			}
		}

		/// <summary>
		/// Returns an empty array rather than throwing when no key is loaded.
		/// </summary>
		public byte[] ExportKeyBlob(bool z, bool aa)
		{
			bool flag = this.publicKeyX != null && this.publicKeyX.Length > 0;
			byte[] result;
			if (flag)
			{
				result = this.BuildKeyBlob(this.publicKeyX, this.parameters.A, base.q, z, aa);
			}
			else
			{
				result = new byte[0];
			}
			return result;
		}

		/// <summary>
		/// Only drops the references; the curve id is kept.
		/// </summary>
		public void ClearKey()
		{
			this.publicKeyX = null;
			this.parameters.A = null;
			base.q = null;
		}

		/// <summary>
		/// Writes a header made of a 2-char prefix, one char set by ae, a 2-char curve tag and
		/// three zero bytes, then X, Y and, when ad is true, the private scalar. Including the
		/// private part adds one to the char at index 3; that is the byte ImportCngKeyBlob checks
		/// for parity.
		/// </summary>
		private byte[] BuildKeyBlob(byte[] z, byte[] aa, byte[] ac, bool ad, bool ae)
		{
			TextBuffer3 buffer = new TextBuffer3();
			bool flag = false;
			bool flag2 = false;
			bool flag3 = false;
			buffer.AppendString("EC");
			bool flag4 = ae;
			if (flag4)
			{
				buffer.AppendChar('K');
			}
			else
			{
				buffer.AppendChar('S');
			}
			bool flag5 = this.parameters.x == 0;
			if (flag5)
			{
				buffer.AppendString("1 ");
			}
			else
			{
				bool flag6 = this.parameters.x == 1;
				if (flag6)
				{
					buffer.AppendString("30");
				}
				else
				{
					bool flag7 = this.parameters.x == 2;
					if (flag7)
					{
						buffer.AppendString("5B");
						// For the 66-byte curve, a shorter component gets one zero byte in front;
						// for example, a 65-byte X becomes 0x00 plus 65 bytes, which is 66.
						bool flag8 = z.Length != 66;
						if (flag8)
						{
							flag = true;
						}
						bool flag9 = aa.Length != 66;
						if (flag9)
						{
							flag2 = true;
						}
						bool flag10 = ac != null && ac.Length != 66;
						if (flag10)
						{
							flag3 = true;
						}
					}
				}
			}
			byte[] obj = new byte[1];
			byte[] obj2 = new byte[3];
			buffer.AppendBytes(obj2);
			bool flag11 = flag;
			if (flag11)
			{
				buffer.AppendBytes(obj);
			}
			buffer.AppendBytes(z);
			bool flag12 = flag2;
			if (flag12)
			{
				buffer.AppendBytes(obj);
			}
			buffer.AppendBytes(aa);
			bool flag13 = ad;
			if (flag13)
			{
				buffer.SetCharAt(3, (char)(buffer.CharAt(3) + '\u0001'));
				bool flag14 = flag3;
				if (flag14)
				{
					buffer.AppendBytes(obj);
				}
				buffer.AppendBytes(ac);
			}
			return buffer.ToBytes();
		}

		/// <summary>
		/// An unknown curve id gives an empty name, which GenerateKey passes unchanged to
		/// NCryptCreatePersistedKey.
		/// </summary>
		private string GetCngAlgorithmName()
		{
			bool flag = this.parameters.x == 0;
			string result;
			if (flag)
			{
				result = CngEcdsaKey.P256AlgorithmName;
			}
			else
			{
				bool flag2 = this.parameters.x == 1;
				if (flag2)
				{
					result = CngEcdsaKey.P384AlgorithmName;
				}
				else
				{
					bool flag3 = this.parameters.x == 2;
					if (flag3)
					{
						result = CngEcdsaKey.P521AlgorithmName;
					}
					else
					{
						result = "";
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Opens the storage provider only when the handle is still zero, so several imports in one
		/// operation can share one handle.
		/// </summary>
		private void OpenProvider(ref IntPtr z)
		{
			uint num = 0u;
			bool flag = !z.Equals(IntPtr.Zero);
			if (!flag)
			{
				num = CngEcdsaKey.NCryptOpenStorageProvider(out z, CngEcdsaKey.KeyStorageProviderName, 0);
				flag = (num != 0u);
				if (flag)
				{
					this.CheckStatus(num);
				}
			}
		}

		/// <summary>
		/// Returns silently on zero. A few known statuses get readable messages, and any other
		/// status throws with its value in hex.
		/// </summary>
		private void CheckStatus(uint z)
		{
			bool flag = z == 0u;
			if (flag)
			{
			}
			else
			{
				bool flag2 = z == 2148073510u;
				if (flag2)
				{
					throw new ConnectionException("Inner Error: The supplied handle is invalid.");
				}
				bool flag3 = z == 2148073512u || z == 2148073513u;
				if (flag3)
				{
					throw new ConnectionException("Inner Error: The buffer supplied to a function was too small.");
				}
				bool flag4 = z == 2148073511u;
				if (flag4)
				{
					throw new ConnectionException("Inner Error: The parameter is incorrect.");
				}
				throw new ConnectionException("Inner Error: 0x" + z.ToString("X"));
			}
		}

		/// <summary>
		/// Creates a key with a null key name on the current curve, sets its export policy,
		/// finalizes it, exports it as a private blob with the usual size-then-fill calls, and
		/// loads the result through ImportCngKeyBlob. Native handles are freed afterwards, so only
		/// the byte arrays remain.
		/// </summary>
		private void GenerateKey()
		{
			uint num = 0u;
			IntPtr zero = IntPtr.Zero;
			IntPtr zero2 = IntPtr.Zero;
			try
			{
				this.OpenProvider(ref zero);
				num = CngEcdsaKey.NCryptCreatePersistedKey(zero, out zero2, this.GetCngAlgorithmName(), null, 0, 0);
				bool flag = num > 0u;
				if (flag)
				{
					this.CheckStatus(num);
				}
				byte[] array = BitConverter.GetBytes(CngEcdsaKey.ExportPolicyFlags);
				num = CngEcdsaKey.NCryptSetProperty(zero2, "Export Policy", array, array.Length, 2147483648u);
				flag = (num != 0u);
				if (flag)
				{
					this.CheckStatus(num);
				}
				num = CngEcdsaKey.NCryptFinalizeKey(zero2, 0);
				flag = (num != 0u);
				if (flag)
				{
					this.CheckStatus(num);
				}
				else
				{
					int num2 = 0;
					num = CngEcdsaKey.NCryptExportKey(zero2, IntPtr.Zero, "ECCPRIVATEBLOB", IntPtr.Zero, null, 0, out num2, 0);
					flag = (num != 0u);
					if (flag)
					{
						this.CheckStatus(num);
					}
					byte[] array2 = new byte[num2];
					num = CngEcdsaKey.NCryptExportKey(zero2, IntPtr.Zero, "ECCPRIVATEBLOB", IntPtr.Zero, array2, array2.Length, out num2, 0);
					flag = (num != 0u);
					if (flag)
					{
						this.CheckStatus(num);
					}
					this.ImportCngKeyBlob(array2);
				}
			}
			finally
			{
				this.FreeHandle(ref zero);
				this.FreeHandle(ref zero2);
			}
		}

		/// <summary>
		/// Frees any key already held in af before importing, so the caller can reuse the handle
		/// variable. ad chooses between the private and public blob type and must match whether ac
		/// was included in the blob.
		/// </summary>
		private void ImportKey(byte[] z, byte[] aa, byte[] ac, bool ad, bool ae, ref IntPtr af, ref IntPtr ag)
		{
			byte[] array = this.BuildKeyBlob(z, aa, ac, ad, ae);
			this.OpenProvider(ref ag);
			this.FreeHandle(ref af);
			uint num = CngEcdsaKey.NCryptImportKey(ag, IntPtr.Zero, ad ? "ECCPRIVATEBLOB" : "ECCPUBLICBLOB", IntPtr.Zero, out af, array, array.Length, 0);
			bool flag = num != 0u;
			if (flag)
			{
				this.CheckStatus(num);
			}
		}

		/// <summary>
		/// Resets the handle to zero after freeing it, so a second call on the same variable does
		/// nothing.
		/// </summary>
		private void FreeHandle(ref IntPtr z)
		{
			bool flag = !z.Equals(IntPtr.Zero);
			if (flag)
			{
				CngEcdsaKey.NCryptFreeObject(z);
				z = IntPtr.Zero;
			}
		}

		public override void FromXmlString(string z)
		{
		}

		public override string ToXmlString(bool z)
		{
			return "";
		}

		public override string AlgorithmName
		{
			get
			{
				return "ECDsa";
			}
		}

		public override string KeyExchangeName
		{
			get
			{
				return null;
			}
		}

		protected override void Dispose(bool z)
		{
		}
	}
}
