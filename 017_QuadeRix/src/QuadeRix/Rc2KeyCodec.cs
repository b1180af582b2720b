namespace QuadeRix
{
	/// <summary>
	/// RC2 CBC parameters (RFC 2268): SEQUENCE { rc2ParameterVersion INTEGER OPTIONAL
	/// (VersionCodec), iv OCTET STRING (IvCodec) }.
	/// </summary>
	internal sealed class Rc2KeyCodec : BerElement
	{
		internal IntegerDecoder VersionCodec = new IntegerDecoder();
		internal OctetString2 IvCodec = new OctetString2();

		public Rc2KeyCodec()
		{
			this.tag = 48;
		}

		public override void WriteTo(BerCodec encoder)
		{
			BerCodec fields = new BerCodec();
			this.VersionCodec.WriteTo(fields);
			this.IvCodec.WriteTo(fields);
			fields.SetDepth(this.tag);
			encoder.WriteEncodedValue(fields.BuildEncodedValue());
		}

		protected internal override int DecodeContent(byte[] buf, int pos)
		{
			// The version may be left out; then the IV comes first.
			if (pos < buf.Length && buf[pos] == 2)
			{
				pos = this.VersionCodec.Decode(buf, pos);
				if (!this.VersionCodec.finished)
				{
					return pos;
				}
			}
			pos = this.IvCodec.Decode(buf, pos);
			if (!this.IvCodec.finished)
			{
				return pos;
			}
			return this.SkipEndOfContents(buf, pos);
		}

		/// <summary>SheetEngine's lookup state: its formula parser, the cells it collects and named expressions.</summary>
		internal sealed class KeyLookupState
		{
			internal FormulaParser Source;
			internal ElementList Options;
			internal SafeDictionary<string, Expression2> Lookup;
			internal TagHeader Target;
		}
	}
}
