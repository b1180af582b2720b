/*
 * Decodes and encodes a SEQUENCE of two time values. The first is read fully before the second,
 * and the call returns early whenever either one needs more data. The class also carries a
 * credential helper that acts for only one key/check pair.
 */
using QuadeRix;
using System;
using nsoftware.Sys.Internal.Public;
namespace QuadeRix
{
	internal sealed class PairSequenceParser : BerElement
	{
		internal TimeValue FirstElement;
		internal TimeValue SecondElement;
		// The validity's start and end under the names its callers give them.
		internal TimeValue NotBefore { get { return FirstElement; } set { FirstElement = value; } }
		internal TimeValue H { get { return FirstElement; } set { FirstElement = value; } }
		internal TimeValue NotAfter { get { return SecondElement; } set { SecondElement = value; } }
		internal TimeValue y { get { return SecondElement; } set { SecondElement = value; } }
		public PairSequenceParser()
		{
			FirstElement = new TimeValue();
			SecondElement = new TimeValue();
			tag = 48;
		}
		public override void WriteTo(BerCodec writer)
		{
			BerCodec encoder = new BerCodec();
			FirstElement.WriteTo(encoder);
			SecondElement.WriteTo(encoder);
			encoder.SetDepth(tag);
			writer.WriteEncodedValue(encoder.BuildEncodedValue());
		}
		protected internal override int DecodeContent(byte[] buffer, int position)
		{
			position = FirstElement.Decode(buffer, position);
			bool done = FirstElement.finished;
			int result;
			if (!done)
			{
				result = position;
			}
			else
			{
				position = this.SecondElement.Decode(buffer, position);
				done = this.SecondElement.finished;
				if (!done)
				{
					result = position;
				}
				else
				{
					// Both times have finished, so the sequence is closed by skipping its end
					// marker.
					position = SkipEndOfContents(buffer, position);
					result = position;
				}
			}
			return result;
		}
		/// <summary>
		/// Calls CertLib.AcquireCredentials only when check XOR key equals 90, for example key 80
		/// with check 10. Otherwise the null object is cast and null is returned.
		/// </summary>
		internal static SecHandle AcquireCredentials<T0, T1, T2>(int mode, bool option1, bool option2, bool option3, int flags, T1 principal, T2 package, IntPtr authData, T0 handle, int key, char check) where T0 : SecHandle where T1 : class where T2 : class
		{
			object credentials = null;
			bool valid = ((check ^ key) - 90) == 0;
			if (valid)
			{
				credentials = CertLib.AcquireCredentials(mode, option1, option2, option3, flags, (string)(object)principal, (string)(object)package, authData, handle);
			}
			return (SecHandle)credentials;
		}
	}
}
