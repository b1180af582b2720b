using nsoftware.Sys.Internal.Public;
namespace SmtpOpsu
{
	internal sealed class PrimeInfo : AsnElement
	{
		
		internal IntegerField PrimeValue = new IntegerField();
		
		internal IntegerField ExponentValue = new IntegerField();
		
		internal IntegerField CoefficientValue = new IntegerField();
		public PrimeInfo()
		{
			ExpectedTag = 48;
		}
		public override void Encode(Asn1Codec codec)
		{
			Asn1Codec inner = new Asn1Codec();
			PrimeValue.Encode(inner);
			ExponentValue.Encode(inner);
			CoefficientValue.Encode(inner);
			inner.SetIdentifier(ExpectedTag);
			codec.WriteEncoded(inner.BuildEncoding());
		}
		protected internal override int Decode(byte[] data, int offset)
		{
			offset = PrimeValue.ReadFrom(data, offset);
			int result;
			bool ok = PrimeValue.IsComplete;
			if (!ok)
			{
				result = offset;
			}
			else
			{
				offset = ExponentValue.ReadFrom(data, offset);
				ok = ExponentValue.IsComplete;
				if (!ok)
				{
					result = offset;
				}
				else
				{
					offset = CoefficientValue.ReadFrom(data, offset);
					ok = CoefficientValue.IsComplete;
					if (!ok)
					{
						result = offset;
					}
					else
					{
						offset = this.SkipEndOfContent(data, offset);
						result = offset;
					}
				}
			}
			return result;
		}
		
		internal static int AcquireSecurityContext<T0>(byte[] token, SecBuffer[] inputBuffers, uint flags, T0 credential, bool initial, int data, int dataLength, ref SecBuffer output, ref SecHandle context, ref uint contextFlags, ref ulong expiry, short seed1, short seed2) where T0 : SecHandle
		{
			return SSLSockFilter.GetSecurityContext(token, inputBuffers, flags, credential, initial, data, dataLength, ref output, ref context, ref contextFlags, ref expiry);
		}
	}
}
