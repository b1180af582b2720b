using System;

namespace SyleNia
{
	internal sealed class ReplaceWriter : AsnElementBase
	{
		internal DistinguishedName Store = new DistinguishedName();
		internal ControlHelper Controls = new ControlHelper();

		public ReplaceWriter()
		{
			Tag = 48;
		}

		public override void Encode(BerStream stream)
		{
			BerStream inner = new BerStream();
			Store.Encode(inner);
			Controls.Encode(inner);
			inner.SetTagValue(Tag);
			stream.WriteRaw(inner.FinishEncoding(), inner.IsDefiniteLength(), inner.GetBytesWritten(), inner.IsNoPadding());
		}

		public override void Decode(BerStream stream)
		{
			BerStream inner = stream.CreateChildReader();
			this.CheckTagStrict(inner);
			Store.Decode(inner);
			Controls.Decode(inner);
			inner.SkipEndOfContents();
		}

		static ReplaceWriter()
		{
			AsnResolverElement.RegisterResolver();
		}

		internal static string ReplaceText<T0, T1, T2>(T0 text, T2 oldValue, T1 newValue, short key1, short key2) where T0 : class where T1 : class where T2 : class
		{
			if ((key2 ^ key1) == 34)
			{
				return ((string)(object)text).Replace((string)(object)oldValue, (string)(object)newValue);
			}
			return null;
		}
	}
}
