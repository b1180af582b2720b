using System;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;

namespace SmtpOpsu
{
	/// <summary>
	/// The named elliptic curves the keys and the ECDH exchange use, by table id (0 secp256r1,
	/// 1 secp384r1, 2 secp521r1, 7-14 the 160- to 256-bit SEC prime curves, 19-32 the SEC binary
	/// curves, in the order of their TLS ids; EcdhKeyExchange maps TLS ids to these), with their
	/// parameters from BouncyCastle's curve table; and, as an instance, one ECDH key pair on a
	/// curve of the table.
	/// </summary>
	internal sealed class EcCurveTable : DsaAlgorithmBase
	{
		internal static string Secp256r1Oid = "1.2.840.10045.3.1.7";
		internal static string Secp384r1Oid = "1.3.132.0.34";
		internal static string Secp521r1Oid = "1.3.132.0.35";

		private static readonly string[] Names = {
			"secp256r1", "secp384r1", "secp521r1", null, null, null, null,
			"secp160k1", "secp160r1", "secp160r2", "secp192k1", "secp192r1", "secp224k1", "secp224r1", "secp256k1",
			null, null, null, null,
			"sect163k1", "sect163r1", "sect163r2", "sect193r1", "sect193r2", "sect233k1", "sect233r1",
			"sect239k1", "sect283k1", "sect283r1", "sect409k1", "sect409r1", "sect571k1", "sect571r1" };

		private int curve = -1;
		private BigInteger privateValue;
		private Org.BouncyCastle.Math.EC.ECPoint publicPoint;

		/// <summary>The table id of a curve given by name or OID; -1 when it is not in the table.</summary>
		internal static int GetCurveId(string curveName)
		{
			if (curveName == null)
			{
				return -1;
			}
			for (int id = 0; id < Names.Length; id++)
			{
				if (Names[id] != null && (CertificateCodec.EqualsIgnoreCase(Names[id], curveName) || GetOid(id) == curveName))
				{
					return id;
				}
			}
			return -1;
		}

		/// <summary>The OID of a table curve; null for an id not in the table.</summary>
		internal static string GetOid(int id)
		{
			X9ECParameters x9 = Parameters(id);
			return x9 == null ? null : ECNamedCurveTable.GetOid(Names[id]).Id;
		}

		/// <summary>The length in bytes of a coordinate on the curve; -1 for an id not in the table.</summary>
		internal static int GetCoordinateLength(int id)
		{
			X9ECParameters x9 = Parameters(id);
			return x9 == null ? -1 : (x9.Curve.FieldSize + 7) / 8;
		}

		/// <summary>The parameters of a table curve; null for an id not in the table.</summary>
		internal static EcCurveInfo GetCurveInfo(int id)
		{
			X9ECParameters x9 = Parameters(id);
			if (x9 == null)
			{
				return null;
			}
			return new EcCurveInfo(x9.Curve.Field.Characteristic.ToByteArrayUnsigned(), x9.Curve.A.ToBigInteger().ToByteArrayUnsigned(),
				x9.Curve.B.ToBigInteger().ToByteArrayUnsigned(), x9.G.AffineXCoord.ToBigInteger().ToByteArrayUnsigned(),
				x9.G.AffineYCoord.ToBigInteger().ToByteArrayUnsigned(), x9.N.ToByteArrayUnsigned(), x9.GetSeed(), Names[id], x9.H.IntValue);
		}

		/// <summary>The id of the table curve with the prime, coefficients, base point and order given; -1 when none has them.</summary>
		internal static int FindCurve(EcCurveInfo info)
		{
			for (int id = 0; id < Names.Length; id++)
			{
				EcCurveInfo entry = GetCurveInfo(id);
				if (entry != null && Same(entry.Prime, info.Prime) && Same(entry.A, info.A) && Same(entry.B, info.B)
					&& Same(entry.Gx, info.Gx) && Same(entry.Gy, info.Gy) && Same(entry.Order, info.Order))
				{
					return id;
				}
			}
			return -1;
		}

		/// <summary>The value as an unsigned number of length bytes: leading zeros added or dropped.</summary>
		internal static byte[] ToFixedLength(byte[] value, int length)
		{
			byte[] fixedLength = new BigInteger(1, value).ToByteArrayUnsigned();
			if (fixedLength.Length > length)
			{
				throw new SmtpException(280, "Value too long for the curve.");
			}
			byte[] result = new byte[length];
			Array.Copy(fixedLength, 0, result, length - fixedLength.Length, fixedLength.Length);
			return result;
		}

		/// <summary>Splits an uncompressed point (0x04, X, Y) into its coordinates, each as long as x and y are.</summary>
		internal static void SplitPoint(byte[] point, ref byte[] x, ref byte[] y)
		{
			Array.Copy(point, 1, x, 0, x.Length);
			Array.Copy(point, 1 + x.Length, y, 0, y.Length);
		}

		/// <summary>Encodes a point: 0x04, X, Y (or, compressed, 0x02/0x03 and X).</summary>
		internal static byte[] EncodePoint(bool compressed, byte[] x, byte[] y)
		{
			byte[] result = new byte[1 + x.Length + (compressed ? 0 : y.Length)];
			result[0] = (byte)(!compressed ? 4 : new BigInteger(1, y).TestBit(0) ? 3 : 2);
			Array.Copy(x, 0, result, 1, x.Length);
			if (!compressed)
			{
				Array.Copy(y, 0, result, 1 + x.Length, y.Length);
			}
			return result;
		}

		/// <summary>The ECDH secret of a private value and the peer's point (its X coordinate), on the peer's curve.</summary>
		internal static byte[] ComputeSharedSecret(byte[] privateSeed, KeyData peer, bool unused)
		{
			X9ECParameters x9 = Parameters(peer.version);
			Org.BouncyCastle.Math.EC.ECPoint point = x9.Curve.CreatePoint(new BigInteger(1, peer.generator), new BigInteger(1, peer.modulus));
			if (!point.IsValid())
			{
				throw new System.Security.Cryptography.CryptographicException("The peer's point is not on the curve.");
			}
			return ToFixedLength(point.Multiply(new BigInteger(1, privateSeed)).Normalize().AffineXCoord.ToBigInteger().ToByteArrayUnsigned(), GetCoordinateLength(peer.version));
		}

		/// <summary>Drops the key pair (a new one is made on the next export).</summary>
		internal void ResetKeyPair(bool keep)
		{
			if (!keep)
			{
				privateValue = null;
				publicPoint = null;
			}
		}

		/// <summary>Selects the curve by table id.</summary>
		internal void SelectCurve(int id)
		{
			if (Parameters(id) == null)
			{
				throw new SmtpException("Unknown ECC curve id.");
			}
			curve = id;
			ResetKeyPair(false);
		}

		/// <summary>The key pair: version the curve id, generator/modulus the X/Y of the public point, seed the private value.</summary>
		public override KeyData ExportKeyData(bool includePrivate)
		{
			if (publicPoint == null)
			{
				ECKeyPairGenerator generator = new ECKeyPairGenerator();
				generator.Init(new ECKeyGenerationParameters(new ECDomainParameters(Parameters(curve)), new SecureRandom()));
				Org.BouncyCastle.Crypto.AsymmetricCipherKeyPair pair = generator.GenerateKeyPair();
				privateValue = ((ECPrivateKeyParameters)pair.Private).D;
				publicPoint = ((ECPublicKeyParameters)pair.Public).Q.Normalize();
			}
			KeyData data = new KeyData();
			int length = GetCoordinateLength(curve);
			data.version = curve;
			data.generator = ToFixedLength(publicPoint.AffineXCoord.ToBigInteger().ToByteArrayUnsigned(), length);
			data.modulus = ToFixedLength(publicPoint.AffineYCoord.ToBigInteger().ToByteArrayUnsigned(), length);
			data.context = GetCurveInfo(curve);
			if (includePrivate)
			{
				data.seed = ToFixedLength(privateValue.ToByteArrayUnsigned(), length);
			}
			return data;
		}

		public override void ImportKeyData(KeyData data)
		{
			SelectCurve(data.version);
			X9ECParameters x9 = Parameters(curve);
			publicPoint = x9.Curve.CreatePoint(new BigInteger(1, data.generator), new BigInteger(1, data.modulus));
			privateValue = data.seed == null ? null : new BigInteger(1, data.seed);
		}

		private static X9ECParameters Parameters(int id)
		{
			return id >= 0 && id < Names.Length && Names[id] != null ? ECNamedCurveTable.GetByName(Names[id]) : null;
		}

		private static bool Same(byte[] first, byte[] second)
		{
			return first != null && second != null && new BigInteger(1, first).Equals(new BigInteger(1, second));
		}
	}

	/// <summary>
	/// The parameters of a curve over a prime field: prime, coefficients A and B, base
	/// point X (Gx) and Y (Gy), order and cofactor, with its seed and name.
	/// </summary>
	internal sealed class EcCurveInfo
	{
		internal byte[] Prime;
		internal byte[] A;
		internal byte[] B;
		internal byte[] Gx;
		internal byte[] Gy;
		internal byte[] Order;
		internal byte[] Seed;
		internal string Name;
		internal int Cofactor = 1;

		public EcCurveInfo(byte[] prime, byte[] a, byte[] b, byte[] gx, byte[] gy, byte[] order, byte[] seed, string name)
		{
			Prime = prime;
			A = a;
			B = b;
			Gx = gx;
			Gy = gy;
			Order = order;
			Seed = seed;
			Name = name;
		}

		internal EcCurveInfo(byte[] prime, byte[] a, byte[] b, byte[] gx, byte[] gy, byte[] order, byte[] seed, string name, int cofactor)
			: this(prime, a, b, gx, gy, order, seed, name)
		{
			Cofactor = cofactor;
		}
	}
}
