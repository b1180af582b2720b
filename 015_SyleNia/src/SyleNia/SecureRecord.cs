using System;
using System.Security.Cryptography.X509Certificates;

namespace SyleNia
{
	internal class SecureRecord : AsnElementBase
	{
		internal AsnTextElement Leading = new AsnTextElement();
		public AsnElementBase Trailer = new AsnElementBase();

		public SecureRecord()
		{
			Tag = 48;
			Trailer.SetStrict(false);
			Trailer.SetImplicit(true);
		}

		public override void Encode(BerStream stream)
		{
			BerStream inner = new BerStream();
			Leading.Encode(inner);
			if (Trailer.IsImplicit())
			{
				Trailer.Encode(inner);
			}
			inner.SetTagValue(Tag);
			stream.WriteRaw(inner.FinishEncoding(), inner.IsDefiniteLength(), inner.GetBytesWritten(), inner.IsNoPadding());
		}

		public override void Decode(BerStream stream)
		{
			BerStream inner = stream.CreateChildReader();
			this.CheckTagStrict(inner);
			Leading.Decode(inner);
			Trailer.SetImplicit(!inner.AtEnd());
			if (Trailer.IsImplicit())
			{
				Trailer.Decode(inner);
				Trailer.ReadTag(inner);
			}
			inner.SkipEndOfContents();
		}

		static SecureRecord()
		{
			AsnResolverElement.RegisterResolver();
		}

		internal static int NextValue<T>(T random, int minValue, int maxValue, short key1, short key2) where T : Random
		{
			if ((key2 ^ key1) == 79)
			{
				return random.Next(minValue, maxValue);
			}
			return 3;
		}

		internal static DateTime GetNotBefore<T>(T certificate, int key1, char key2) where T : X509Certificate2
		{
			if ((key1 ^ key2) == 94)
			{
				return certificate.NotBefore;
			}
			return default(DateTime);
		}
	}
}
