using System;
namespace SmtpOpsu
{
	
	internal sealed class SessionMessage : AsnElement
	{
		internal VersionNumber Version = new VersionNumber();
		
		internal BuilderCharReader Flags = new BuilderCharReader();
		
		internal BuilderCharReader Sender = new BuilderCharReader();
		
		internal BuilderCharReader Recipient = new BuilderCharReader();
		
		internal BuilderCharReader Subject = new BuilderCharReader();
		
		internal BuilderCharReader Body = new BuilderCharReader();
		
		internal BuilderCharReader Timestamp = new BuilderCharReader();
		
		internal BuilderCharReader Priority = new BuilderCharReader();
		
		internal BuilderCharReader Extension = new BuilderCharReader();
		
		internal PrimeInfoList Options = new PrimeInfoList();
		
		private bool optionsChecked = false;
		public SessionMessage()
		{
			base.ExpectedTag = 48;
		}
		public override void Encode(Asn1Codec codec)
		{
			Asn1Codec inner = new Asn1Codec();
			Version.Encode(inner);
			Flags.Encode(inner);
			Sender.Encode(inner);
			Recipient.Encode(inner);
			Subject.Encode(inner);
			Body.Encode(inner);
			Timestamp.Encode(inner);
			Priority.Encode(inner);
			Extension.Encode(inner);
			bool skip = !Options.IsAllowEmpty();
			if (!skip)
			{
				Options.SetTag(160);
				Options.Encode(inner);
			}
			inner.SetIdentifier(base.ExpectedTag);
			codec.WriteEncoded(inner.BuildEncoding());
		}
		protected internal override int Decode(byte[] data, int offset)
		{
			offset = Version.ReadFrom(data, offset);
			if (!Version.IsComplete)
			{
				return offset;
			}
			offset = Flags.ReadFrom(data, offset);
			if (!Flags.IsComplete)
			{
				return offset;
			}
			offset = Sender.ReadFrom(data, offset);
			if (!Sender.IsComplete)
			{
				return offset;
			}
			offset = Recipient.ReadFrom(data, offset);
			if (!Recipient.IsComplete)
			{
				return offset;
			}
			offset = Subject.ReadFrom(data, offset);
			if (!Subject.IsComplete)
			{
				return offset;
			}
			offset = Body.ReadFrom(data, offset);
			if (!Body.IsComplete)
			{
				return offset;
			}
			offset = Timestamp.ReadFrom(data, offset);
			if (!Timestamp.IsComplete)
			{
				return offset;
			}
			offset = Priority.ReadFrom(data, offset);
			if (!Priority.IsComplete)
			{
				return offset;
			}
			offset = Extension.ReadFrom(data, offset);
			if (!Extension.IsComplete)
			{
				return offset;
			}
			if (!optionsChecked)
			{
				if (offset >= data.Length)
				{
					return this.SkipEndOfContent(data, offset);
				}
				this.CheckOptions(data, offset);
			}
			if (Options.IsAllowEmpty())
			{
				offset = Options.ReadFrom(data, offset);
			}
			return this.SkipEndOfContent(data, offset);
		}
		private void CheckOptions(byte[] data, int offset)
		{
			if (ReadByte(data, offset) == 48)
			{
				Options.SetAllowEmpty(true);
			}
			optionsChecked = true;
		}
		internal static bool TryParseUri<T0>(T0 text, UriKind kind, ref Uri uri, short seed1, short seed2) where T0 : class
		{
			return Uri.TryCreate(text as string, kind, out uri);
		}
	}
}
