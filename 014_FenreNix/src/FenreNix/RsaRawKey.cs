/*
 * Builds an RSA private key from a binary blob. A leading 32-bit value is read and discarded. Six
 * bit-field-encoded integers follow, in this order: public exponent, private exponent, modulus,
 * coefficient, first prime, second prime.
 */
namespace FenreNix
{
	internal sealed class RsaRawKey : RsaKeyBase
	{
		public RsaRawKey(byte[] data, string provider)
		{
			try
			{
				PacketBuffer buffer = new PacketBuffer(data);
				buffer.ReadInt32();
				PublicExponent = new BigIntegerWrapper(1, buffer.ReadBitFieldBytes());
				PrivateExponent = new BigIntegerWrapper(1, buffer.ReadBitFieldBytes());
				Modulus = new BigIntegerWrapper(1, buffer.ReadBitFieldBytes());
				Coefficient = new BigIntegerWrapper(1, buffer.ReadBitFieldBytes());
				Prime1 = new BigIntegerWrapper(1, buffer.ReadBitFieldBytes());
				Prime2 = new BigIntegerWrapper(1, buffer.ReadBitFieldBytes());
			}
			catch (System.Exception)
			{
				throw new CodecException(280, "Error decoding key: password was incorrect.");
			}
			// Exponent1 and Exponent2 are not in the blob, so InitializeKey derives them from
			// PrivateExponent and the two primes before it builds the CRT private key.
			InitializeKey(provider);
		}

		internal static bool IsVerboseEnabled<T0>(T0 traceSwitch, short check1, char check2) where T0 : System.Diagnostics.TraceSwitch
		{
			return traceSwitch.TraceVerbose;
		}

		internal static string ConcatStrings<T0, T1, T2>(T2 first, T0 second, T1 third, char check1, int check2) where T0 : class where T1 : class where T2 : class
		{
			return string.Concat((string)(object)first, (string)(object)second, (string)(object)third);
		}
	}
}
