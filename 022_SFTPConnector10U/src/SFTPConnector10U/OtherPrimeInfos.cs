/*
 * A tag-48 collection whose CreateChildElement returns a new AlgorithmIdentifier on each call.
 * WriteTo writes every child in index order into a fresh Asn1Reader and builds the result with
 * this element's tag.
 */
using System;
using SFTPConnector10U;

namespace SFTPConnector10U
{
    internal sealed class OtherPrimeInfos : AsnConstructedElement
	{
		public OtherPrimeInfos()
		{
			this.Tag = 48;
		}

		public override void WriteTo(Asn1Reader output)
		{
			Asn1Reader content = new Asn1Reader();
			for (int index = 0; index < this.Children.GetCount(); index++)
			{
				// Every child must be an AlgorithmIdentifier. The first one that is not stops
				// writing with SftpException2, before anything reaches output.
				bool valid = this.Children.GetElementAt(index) is AlgorithmIdentifier;
				if (!valid)
				{
					throw new SftpException2(222, "Type validation error in OtherPrimeInfos.");
				}
				((CipherFactory)this.Children.GetElementAt(index)).WriteTo(content);
			}
			content.SetOffset(this.Tag);
			output.WriteEncoded(content.BuildEncoded());
		}

		protected internal override AsnElement CreateChildElement()
		{
			AsnElement child = new AlgorithmIdentifier();
			return child;
		}

		internal static string FormatDateTime<T0>(ref DateTime value, T0 format, short key1, int key2) where T0 : class
		{
			return value.ToString((string)(object)format);
		}

		internal sealed class TimestampHolder
		{
			internal DateTime Timestamp;

			internal TimestampHolder()
			{
			}
		}
	}
}
