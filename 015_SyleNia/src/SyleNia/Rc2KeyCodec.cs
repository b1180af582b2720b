using System.Windows.Forms;

namespace SyleNia
{
	internal sealed class Rc2KeyCodec : AsnElementBase
	{
		public const int KeySizeErrorCode = 223;
		internal AsnLengthElement KeyState = new AsnLengthElement();
		internal BinaryValue Options = new BinaryValue();

		public Rc2KeyCodec()
		{
			Tag = 48;
		}

		public void SetKeySize(int keySize)
		{
			switch (keySize)
			{
				case 40:
					KeyState.length = 160;
					break;
				case 64:
					KeyState.length = 120;
					break;
				case 128:
					KeyState.length = 58;
					break;
				default:
					throw new SslChainException(KeySizeErrorCode, "Unsupported key size for RC2.");
			}
		}

		public int EncodeToBytes()
		{
			int keySize;
			switch (KeyState.length)
			{
				case 160:
					keySize = 40;
					break;
				case 120:
					keySize = 64;
					break;
				case 58:
					keySize = 128;
					break;
				default:
					throw new SslChainException(KeySizeErrorCode, "Unsupported key size for RC2.");
			}
			return keySize;
		}

		public override void Encode(BerStream stream)
		{
			BerStream inner = new BerStream();
			KeyState.Encode(inner);
			Options.Encode(inner);
			inner.SetTagValue(Tag);
			stream.WriteRaw(inner.FinishEncoding(), inner.IsDefiniteLength(), inner.GetBytesWritten(), inner.IsNoPadding());
		}

		public override void Decode(BerStream stream)
		{
			BerStream inner = stream.CreateChildReader();
			this.CheckTagStrict(inner);
			KeyState.Decode(inner);
			Options.Decode(inner);
			inner.SkipEndOfContents();
		}

		static Rc2KeyCodec()
		{
			AsnResolverElement.RegisterResolver();
		}

		internal static void SetTabStop<T>(T button, bool tabStop, char key1, short key2) where T : RadioButton
		{
			if ((key1 ^ key2) == 80)
			{
				((RadioButton)button).TabStop = tabStop;
			}
		}
	}
}
