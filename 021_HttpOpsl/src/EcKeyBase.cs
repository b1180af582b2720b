/*
 * Shared base for elliptic-curve keys. Subclasses fill the curve parameters and the public point
 * or private value, then call ValidateCurve to turn them into provider key objects. Static helpers
 * convert between curve names, registry IDs, domain parameters and encoded public points.
 */
using System;
using System.Net;
using nsoftware.Sys.Internal.Public;
using nsoftware.Sys;
namespace HttpOpsl
{
	internal abstract class EcKeyBase : KeyBase
	{
		protected internal AffinePoint PublicPoint = null;

		protected internal BigNumber PrivateValue = null;

		protected internal EcDomainParameters CurveParams = null;

		protected internal EcKeyBase()
		{
			this.KeyType = 3;
		}

		/// <summary>
		/// Requires curve parameters and at least a public point or a private value. Whichever
		/// parts exist are built by the "EC" key factory: the public point into Container, the
		/// private value into Key. Any factory failure is reported as code 280.
		/// </summary>
		protected internal void ValidateCurve(string provider)
		{
			string text;
			if (this.CurveParams == null)
			{
				text = "EC key data contained no EC parameter.";
				throw new HttpOpsException(280, text);
			}
			if (this.PublicPoint == null && this.PrivateValue == null)
			{
				text = "EC key data contained no public or private values.";
				throw new HttpOpsException(280, text);
			}
			try
			{
				KeyFactory factory = (KeyFactory)KeyBase.CreateProvider("EC", provider);
				if (this.PublicPoint != null)
				{
					this.Container = factory.GeneratePublic(new CryptoProvider(this.PublicPoint, this.CurveParams));
				}
				if (this.PrivateValue != null)
				{
					this.Key = factory.GeneratePrivate(new CharAccessor(this.PrivateValue, this.CurveParams));
				}
			}
			catch (Exception)
			{
				text = "Could not validate EC key data.";
				throw new HttpOpsException(280, text);
			}
		}

		/// <summary>
		/// Prefers the private value, falls back to the public point's X coordinate, and returns 0
		/// when neither is set.
		/// </summary>
		public override int KeySize()
		{
			int result;
			if (this.PrivateValue != null)
			{
				result = this.PrivateValue.m();
			}
			else if (this.PublicPoint != null)
			{
				result = this.PublicPoint.GetX().m();
			}
			else
			{
				result = 0;
			}
			return result;
		}

		public static byte[] EncodeSignatureValues(byte[] first, byte[] second, int curveId)
		{
			ByteBuffer buffer = new ByteBuffer();
			// Output is the byte 4 followed by both values, each passed through the registry with
			// the length looked up for curveId.
			buffer.AppendByte(4);
			buffer.AppendAll(CurveRegistry.r(first, CurveRegistry.f(curveId)));
			buffer.AppendAll(CurveRegistry.r(second, CurveRegistry.f(curveId)));
			return (byte[])buffer.ToArray();
		}

		/// <summary>
		/// Expects an uncompressed point: byte 4, then X and Y, each of the curve's coordinate
		/// length. For a length of 32 the data must be 65 bytes; X comes from bytes 1 to 32 and Y
		/// from bytes 33 to 64. Null input returns null.
		/// </summary>
		public static AffinePoint DecodePublicPoint(byte[] data, string curveName)
		{
			AffinePoint point;
			if (data == null)
			{
				point = null;
			}
			else
			{
				data = CryptoHelpers.u(data);
				int length = CurveRegistry.f(CurveRegistry.l(curveName));
				// A negative length means the registry does not know the curve name.
				if (length < 0)
				{
					throw new HttpOpsException(280, "Error decoding key: unknown curve information.");
				}
				if (data[0] != 4 || data.Length != 2 * length + 1)
				{
					throw new HttpOpsException(280, "Error decoding key: invalid EC public key.");
				}
				point = new AffinePoint(new BigNumber(1, CertificateCodec.Slice(data, 1, length)), new BigNumber(1, CertificateCodec.Slice(data, length + 1, length)));
			}
			return point;
		}

		protected internal static EcDomainParameters CreateCurveParams(string curveName)
		{
			// Unknown curve names yield no CurveInfo and are rejected with code 280.
			CurveInfo info = CurveRegistry.d(CurveRegistry.l(curveName)) as CurveInfo;
			if (info == null)
			{
				throw new HttpOpsException(280, "Error decoding key: unsupported EC curve.");
			}
			EcFieldParams field = new EcFieldParams(new CurveField(new BigNumber(1, info.R)), new BigNumber(1, info.jv), new BigNumber(1, info.jw), null);
			return new EcDomainParameters(field, new AffinePoint(new BigNumber(1, info.v), new BigNumber(1, info.g)), new BigNumber(1, info.m), info.c);
		}

		/// <summary>
		/// Case-insensitive: "NISTP256" also maps. Names other than the three listed, and null,
		/// return null.
		/// </summary>
		public static string MapCurveName(string name)
		{
			string result;
			if (name == null)
			{
				result = null;
			}
			else
			{
				string mapped = null;
				if (CertificateCodec.EqualsIgnoreCase(name, "nistp256"))
				{
					mapped = CurveRegistry.ht;
				}
				else if (CertificateCodec.EqualsIgnoreCase(name, "nistp384"))
				{
					mapped = CurveRegistry.hu;
				}
				else if (CertificateCodec.EqualsIgnoreCase(name, "nistp521"))
				{
					mapped = CurveRegistry.V;
				}
				result = mapped;
			}
			return result;
		}

		/// <summary>
		/// Rebuilds a registry record from the domain parameters and asks the registry for its ID.
		/// Null parameters give -1. The cast throws if the curve's field is not a CurveField.
		/// </summary>
		public static int GetCurveId(EcDomainParameters parameters)
		{
			int result;
			if (parameters == null)
			{
				result = -1;
			}
			else
			{
				CurveField field = (CurveField)parameters.GetCurve().h();
				CurveInfo info = new CurveInfo(EcKeyBase.ToByteArray(field.A()), EcKeyBase.ToByteArray(parameters.GetCurve().e()), EcKeyBase.ToByteArray(parameters.GetCurve().i()), EcKeyBase.ToByteArray(parameters.GetGenerator().GetX()), EcKeyBase.ToByteArray(parameters.GetGenerator().GetY()), EcKeyBase.ToByteArray(parameters.GetOrder()), parameters.GetCurve().v(), "");
				result = CurveRegistry.Q(info);
			}
			return result;
		}

		protected internal static byte[] ToByteArray(BigNumber value)
		{
			byte[] result;
			if (value == null)
			{
				result = null;
			}
			else
			{
				result = (byte[])value.d();
			}
			return result;
		}

		internal static void ReleaseLock<T0>(T0 target, char token1, int token2)
		{
			// Throws SynchronizationLockException unless the current thread holds the lock on
			// target.
			System.Threading.Monitor.Exit(target);
		}

		internal static int IndexOfChar<T0>(T0 text, char value, short token1, short token2) where T0 : class
		{
			// Returns -1 when the character does not occur.
			return ((string)(object)text).IndexOf(value);
		}

		internal static void SetPreAuthenticate<T0>(T0 request, bool enabled, char token1, int token2) where T0 : WebRequest
		{
			request.PreAuthenticate = enabled;
		}
	}
}
