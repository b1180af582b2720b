/*
 * Models ASN.1 values that encode and decode themselves through BerCodec2. Asn1Element keeps a
 * tag, raw content bytes and flags. Encode2 runs the virtual Write against a fresh codec, returns
 * the built bytes and records the written count, while ReadFrom wraps a byte array in a codec and
 * calls the virtual Read. Each subclass sets its universal tag in its constructor (NULL 5, INTEGER
 * 2, OBJECT IDENTIFIER 6, PrintableString 19, UTCTime 23, OCTET STRING 4, UTF8String 12, BIT
 * STRING 3). Most Read overrides call CheckTag after decoding, so a value carrying another tag
 * throws ProtocolException 222.
 */
using System;
using System.Runtime.InteropServices;

namespace QuadeRix
{
	/// <summary>
	/// Tag defaults to 5 and Content to an empty array, so a bare Asn1Element writes an empty value
	/// under tag 5.
	/// </summary>
	internal class Asn1Element
	{
		public void SetTag(int tag)
		{
			this.Tag = tag;
		}

		public void SetCheckTag(bool value)
		{
			this.CheckTagOnRead = value;
		}

		public void SetDefiniteLength(bool value)
		{
			this.DefiniteLength = value;
		}

		public bool IsDefinite()
		{
			return this.DefiniteLength;
		}

		public virtual void Write(BerCodec2 d)
		{
			d.WriteBytesWithTag(this.Content, this.Tag);
		}

		public void ReadFrom(byte[] data)
		{
			this.Read(new BerCodec2(data));
		}

		public virtual void Read(BerCodec2 d)
		{
			// The base Read takes the raw content bytes and checks the tag only when
			// CheckTagOnRead is set.
			int tagSize = d.TryReadUnsignedByte();
			this.Content = d.ReadRawValue();
			bool flag = this.CheckTagOnRead;
			if (flag)
			{
				this.CheckTag(d);
			}
		}

		public byte[] Encode2()
		{
			BerCodec2 d = new BerCodec2();
			this.Write(d);
			byte[] result = d.BuildEncodedValue();
			// EncodedLength is read from the codec after BuildEncodedValue has run.
			this.EncodedLength = d.GetWrittenCount();
			return result;
		}

		protected internal void CheckTag(BerCodec2 d)
		{
			// Masking with -33 clears bit 0x20, the constructed flag, so the primitive and
			// constructed forms of one tag match: a found tag of 0x24 (36) compares equal to an
			// expected 4.
			int num = d.GetTag() & -33;
			bool flag = num == (this.Tag & -33);
			if (!flag)
			{
				string mMessage = string.Concat(new object[]
				{
					"ASN type mismatch. Expected: ",
					this.Tag,
					" Found: ",
					d.GetTagValue()
				});
				throw new ProtocolException(Asn1Element.TypeMismatchCode, mMessage);
			}
		}

		protected internal void CheckClass(BerCodec2 d)
		{
			// Unlike CheckTag, this compares GetTagValue to Tag exactly, with no bit masked.
			bool flag = d.GetTagValue() != this.Tag;
			if (flag)
			{
				string mMessage = string.Concat(new object[]
				{
					"ASN type mismatch. Expected: ",
					this.Tag,
					" Found: ",
					d.GetTagValue()
				});
				throw new ProtocolException(Asn1Element.TypeMismatchCode, mMessage);
			}
		}

		protected internal void ReadTag(BerCodec2 d)
		{
			this.Tag = d.GetTag();
		}

		public const int TypeMismatchCode = 222;

		/// <summary>
		/// These fields are set directly by subclasses; CheckTagOnRead and DefiniteLength both
		/// default to true.
		/// </summary>
		internal int Tag = 5;

		internal byte[] Content = new byte[0];

		internal bool CheckTagOnRead = true;

		internal int EncodedLength = 0;

		internal bool DefiniteLength = true;
	}

	internal sealed class Asn1ConstructedElement : Asn1Element
	{
		public Asn1ConstructedElement() : base()
		{
			// Tag checking is off because a constructed element accepts whatever tag it finds and
			// then copies it into Tag via ReadTag.
			this.CheckTagOnRead = false;
		}

		public override void Read(BerCodec2 d)
		{
			base.Read(d);
			this.ReadTag(d);
		}
	}

	internal class Asn1GenericElement : Asn1Element
	{
		public Asn1GenericElement() : base()
		{
		}
	}

	internal sealed class Asn1Null : Asn1Element
	{
		public Asn1Null() : base()
		{
			this.Tag = 5;
		}

		public override void Write(BerCodec2 d)
		{
			// NULL carries no content, so only the tag is written.
			d.WriteEmptyTag(this.Tag);
		}

		public override void Read(BerCodec2 d)
		{
			d.ReadNull();
			this.CheckTag(d);
		}
	}

	internal class Asn1Integer : Asn1Element
	{
		public Asn1Integer() : base()
		{
			this.Tag = 2;
		}

		public override void Write(BerCodec2 d)
		{
			// Writes the int Value under the current Tag, which differs from 2 if SetTag changed
			// it.
			d.WriteFixedInteger(this.Value, this.Tag);
		}

		public override void Read(BerCodec2 d)
		{
			this.Value = d.ReadInteger();
			this.CheckTag(d);
		}

		internal int Value;

		internal sealed class ReadState
		{
			internal UntypedList Source;

			internal long Start;

			internal long End;

			internal long Cursor;

			internal bool IsIndefinite;
		}
	}

	internal class Asn1BigInteger : Asn1Element
	{
		public Asn1BigInteger()
		{
			this.Tag = 2;
		}

		public override void Write(BerCodec2 d)
		{
			d.WriteBytesWithTag(this.Magnitude, this.Tag);
		}

		public BigIntegerValue ToBigInteger()
		{
			BigIntegerValue result = new BigIntegerValue(1, this.Magnitude);
			return result;
		}

		public override void Read(BerCodec2 d)
		{
			this.Magnitude = d.ReadRawValue();
			this.CheckTag(d);
		}

		internal byte[] Magnitude = null;
	}

	internal class Asn1ObjectIdentifier : Asn1Element
	{
		public Asn1ObjectIdentifier()
		{
			this.Tag = 6;
		}

		public override void Write(BerCodec2 d)
		{
			d.WriteObjectIdentifierWithTag(this.Oid, this.Tag);
		}

		public override void Read(BerCodec2 d)
		{
			// The identifier is kept in text form, as ReadObjectIdentifierText returns it, and it
			// is written back from that text.
			this.Oid = d.ReadObjectIdentifierText();
			this.CheckTag(d);
		}

		internal string Oid;
		/// <summary>The identifier, as some callers name it.</summary>
		internal string Value { get { return Oid; } set { Oid = value; } }
	}

	internal sealed class Asn1PrintableString : Asn1Element
	{
		public Asn1PrintableString() : base()
		{
			this.Tag = 19;
		}

		public Asn1PrintableString(string aValueParam) : base()
		{
			this.Tag = 19;
			this.Text = aValueParam;
		}

		public override void Write(BerCodec2 d)
		{
			// Text goes through DataCodec.EncodeDefault on write and through DecodeDefault on
			// read, so both directions share one text encoding.
			d.WriteBytesWithTag(DataCodec.EncodeDefault(this.Text), this.Tag);
		}

		public override void Read(BerCodec2 d)
		{
			this.Text = DataCodec.DecodeDefault(d.ReadRawValue());
			this.CheckTag(d);
		}

		internal string Text = "";
	}

	internal sealed class Asn1Time : Asn1Element
	{
		public Asn1Time() : base()
		{
			this.Tag = 23;
		}

		public Asn1Time(string aValueParam) : base()
		{
			this.Tag = 23;
			this.Text = aValueParam;
		}

		public void UpdateTag()
		{
			// Replaces Text with the current time and picks the tag by its length: 13 characters
			// (yyMMddHHmmss plus Z) means UTCTime 23, and the 15-character four-digit-year form
			// means GeneralizedTime 24.
			this.Text = Asn1Time.GetTimeString();
			bool flag = this.Text.Length == 13;
			if (flag)
			{
				this.Tag = 23;
			}
			else
			{
				this.Tag = 24;
			}
		}

		private static string GetTimeString()
		{
			// Both candidate strings use the invariant culture and end in Z, and each one reads
			// the timestamp separately.
			object text = PathAndCryptoSupport.JoinPaths<string, string>(OpmlReader.GetTimestamp(579, 580).ToString("yyMMddHHmmss", (IFormatProvider)CultureUtil.GetInvariantCulture(832, 795)), "Z", 877, 842);
			object text2 = PathAndCryptoSupport.JoinPaths<string, string>(OpmlReader.GetTimestamp(886, 881).ToString("yyyyMMddHHmmss", (IFormatProvider)CultureUtil.GetInvariantCulture(537, 578)), "Z", 346, 381);
			object result;
			// Years before 2050 get the two-digit-year form; from 2050 on the four-digit form is
			// chosen, which UpdateTag then tags as 24.
			if (OpmlReader.GetTimestamp(729, 734).Year < 2050)
			{
				result = text;
			}
			else
			{
				result = text2;
			}
			return (string)result;
		}

		public override void Write(BerCodec2 d)
		{
			d.WriteBytesWithTag(DataCodec.EncodeDefault(this.Text), this.Tag);
		}

		public override void Read(BerCodec2 d)
		{
			this.Text = DataCodec.DecodeDefault(d.ReadRawValue());
			// Read does not call CheckTag; it stores the tag it finds, so a GeneralizedTime value
			// is read as readily as a UTCTime one.
			this.Tag = d.GetTag();
		}

		internal string Text = "";

		internal sealed class ParseState
		{
			internal long Length;

			internal int Start;

			internal int Index;

			internal TagHeader Parent;

			internal LengthInfo Info;

			internal int Depth;
		}

		[StructLayout(LayoutKind.Auto)]
		internal struct Frame
		{
			internal ISchemaWriter Data;
		}
	}

	internal class Asn1OctetString : Asn1Element
	{
		public Asn1OctetString() : base()
		{
			this.Tag = 4;
		}

		public Asn1OctetString(byte[] aValueParam) : base()
		{
			this.Tag = 4;
			this.Bytes = aValueParam;
		}

		public override void Write(BerCodec2 d)
		{
			d.WriteBytesWithTag(this.Bytes, this.Tag);
		}

		public override void Read(BerCodec2 d)
		{
			this.Bytes = d.ReadRawValue();
			this.CheckTag(d);
		}

		internal byte[] Bytes = new byte[0];
	}

	internal sealed class Asn1Utf8String : Asn1Element
	{
		public Asn1Utf8String() : base()
		{
			this.Tag = 12;
		}

		public Asn1Utf8String(byte[] aValueParam) : base()
		{
			this.Tag = 12;
			this.Utf8Bytes = aValueParam;
		}

		public override void Write(BerCodec2 d)
		{
			d.WriteBytesWithTag(this.Utf8Bytes, this.Tag);
		}

		public override void Read(BerCodec2 d)
		{
			this.Utf8Bytes = d.ReadRawValue();
			this.CheckTag(d);
		}

		internal byte[] Utf8Bytes = new byte[0];
	}

	internal sealed class Asn1RawOctetString : Asn1Element
	{
		public Asn1RawOctetString() : base()
		{
			this.Tag = 4;
		}

		public Asn1RawOctetString(byte[] aValueParam) : base()
		{
			this.Tag = 4;
			this.Raw = aValueParam;
		}

		public override void Write(BerCodec2 d)
		{
			// Write only switches the codec to indefinite length; it writes no tag or content of
			// its own.
			d.SetUseDefiniteLength(false);
		}

		public override void Read(BerCodec2 d)
		{
			this.Raw = d.ReadRawValue();
			this.CheckTag(d);
		}

		internal byte[] Raw = new byte[0];
	}

	internal sealed class Asn1BitString : Asn1Element
	{
		public Asn1BitString() : base()
		{
			this.Tag = 3;
		}

		public Asn1BitString(byte[] aValueParam) : base()
		{
			this.Tag = 3;
			this.Bits = aValueParam;
		}

		public override void Write(BerCodec2 d)
		{
			// The codec's dedicated bit-string methods handle this type, and the Data and Value
			// properties both read and write Bits.
			d.WriteBitString(this.Bits, this.Tag);
		}

		public override void Read(BerCodec2 d)
		{
			this.Bits = d.ReadBitString();
			this.CheckTag(d);
		}

		internal byte[] Bits = new byte[0];
		/// <summary>The bits, as some callers name them.</summary>
		internal byte[] Data { get { return Bits; } set { Bits = value; } }
		internal byte[] Value { get { return Bits; } set { Bits = value; } }

		/// <summary>
		/// Joins the three values with string.Concat; key1 and key2 do not affect the result.
		/// </summary>
		internal static string JoinValues<T0, T1, T2>(T0 first, T1 second, T2 third, int key1, int key2)
		{
			return string.Concat(first, second, third);
		}
	}
}
