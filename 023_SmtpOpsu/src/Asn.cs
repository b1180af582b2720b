/*
 * Decodes and encodes single ASN.1 tag-length-value elements in a BER-like form, with one element
 * per object. ReadFrom drives decoding: DecodeLength reads the tag and length header, CheckTag can
 * compare tags, Decode copies the content bytes, and the OnComplete hook lets each subclass turn
 * Content into an integer, an object identifier or text. The parse state is kept in fields, so
 * ReadFrom can be called again with more data after a short buffer, and it returns the offset just
 * past what it consumed. Encode writes the element back through an Asn1Codec using ExpectedTag.
 */
using System;
using System.Collections;

namespace SmtpOpsu
{
	#region Base classes
	internal class AsnElement
	{
		internal int ExpectedTag = 5; // Tag
		internal byte[] Content = new byte[0];
		internal bool CheckLength = true; // Tag processing required
		internal bool AllowEmpty = true;
		internal bool IsConstructed;
		internal bool IsTagged;
		internal bool IsFinal;
		internal bool IsNested;
		internal bool HasTrailer;
		internal bool HasMore;
		internal int HeaderLength = 0;
		internal int ActualTag = 0; // Tag being decoded.
		internal int ContentLength = 0; // Data length
		internal bool IsIndefinite = false; // Indefinite length
		internal bool IsHeaderParsed = false; // Length processing done
		internal bool IsComplete = false; // Tag & Length & Value processing done

		protected internal static void WriteName<T0, T1>(T0 a, T1 c, char d, char e) where T0 : nsoftware.Sys.Internal.Public.CAPIBlob where T1 : class
		{
			a.EncodeName(c as string);
		}

		public void SetTag(int a)
		{
			this.ExpectedTag = a;
		}

		public void SetCheckLength(bool a)
		{
			this.CheckLength = a;
		}

		public void SetAllowEmpty(bool a)
		{
			this.AllowEmpty = a;
		}

		public bool IsAllowEmpty()
		{
			bool a = this.AllowEmpty;
			return a;
		}

		public virtual void Encode(Asn1Codec a)
		{
			a.WriteTaggedBytes(this.Content, this.ExpectedTag);
		}

		/// <summary>
		/// Parses from offset 0 in one pass, so the buffer must already hold the whole element; a
		/// short header or short content leaves IsComplete false and raises error 447.
		/// </summary>
		public void DecodeExact(byte[] a)
		{
			this.ReadFrom(a, 0);
			if (!this.IsComplete)
			{
				throw new SmtpException(447, "No more data.");
			}
		}

		/// <summary>
		/// Resumable: a short header returns the offset unchanged, and short content returns the
		/// offset just after the header with IsHeaderParsed kept, so the caller calls again from
		/// the returned offset once more bytes arrive.
		/// </summary>
		public virtual int ReadFrom(byte[] a, int c)
		{
			if (this.IsComplete)
			{
				return c;
			}
			if (!this.IsHeaderParsed)
			{
				c = this.DecodeLength(a, c);
				if (!this.IsHeaderParsed)
				{
					return c;
				}
				if (!this.IsIndefinite)
				{
					// A definite zero length finishes the element here, before the tag check and
					// without OnComplete, so subclasses never interpret an empty Content.
					if (0 == this.ContentLength)
					{
						this.IsComplete = true;
						return c;
					}
				}
				if (this.CheckLength)
				{
					this.CheckTag();
				}
			}
			c = this.Decode(a, c);
			if (this.IsComplete)
			{
				this.OnComplete();
			}
			return c;
		}

		/// <summary>
		/// Copies the content only when all ContentLength bytes are present; otherwise it returns
		/// the offset unchanged and leaves IsComplete false. Indefinite lengths are rejected with
		/// error 702.
		/// </summary>
		protected internal virtual int Decode(byte[] a, int c)
		{
			if (this.IsIndefinite)
			{
				throw new SmtpException(702, "Not implemented.");
			}
			if (this.IsHeaderParsed && c + this.ContentLength <= a.Length)
			{
				this.Content = CertificateCodec.SafeSlice(a, c, this.ContentLength);
				c += this.ContentLength;
				this.IsComplete = true;
			}
			else
			{
				return c;
			}
			c = this.SkipEndOfContent(a, c);
			return c;
		}

		protected internal virtual void OnComplete()
		{
		}

		/// <summary>
		/// Needs at least two bytes, otherwise returns c unchanged. Example: 04 82 01 00 gives tag
		/// 4, long form with two length bytes, ContentLength (1 &lt;&lt; 8) | 0 = 256, HeaderLength
		/// 4, and returns c + 4.
		/// </summary>
		public int DecodeLength(byte[] a, int c)
		{
			int d, e, f;
			if (a.Length - c < 2)
			{
				return c;
			}
			this.ActualTag = this.ReadByte(a, c++);
			d = 1;
			if ((this.ActualTag & 31) == 31)
			{
				throw new SmtpException(305, "Unsupported version.");
			}
			e = this.ReadByte(a, c++);
			d++;
			// A tag and a length byte that are both zero, ignoring bit 0x20, form an
			// end-of-contents pair and complete the element without a parsed header.
			this.IsComplete = ((this.ActualTag & ~0x20) == 0 && (e & ~0x20) == 0);
			if (this.IsComplete)
			{
				return c;
			}
			if (0 < (e & 128))
			{
				e = (byte)(e & ~0x80);
				this.IsIndefinite = (0 == e);
				if (this.IsIndefinite)
				{
					this.IsHeaderParsed = true;
					return c;
				}
				if (4 < e)
				{
					throw new SmtpException(446, "Error decoding.");
				}
				this.ContentLength = 0;
				if (c + e > a.Length)
				{
					// Too few length bytes: the offset is rewound past the two bytes already read,
					// so the whole header is parsed again on the next call.
					return c - 2;
				}
				for (f = 0; f < e; f++)
				{
					this.ContentLength = (this.ContentLength << 8) | this.ReadByte(a, c++);
					d++;
				}
			}
			else
			{
				this.ContentLength = e;
			}
			this.IsHeaderParsed = true;
			this.HeaderLength = d;
			return c;
		}

		protected internal int ReadByte(byte[] a, int c)
		{
			int d = a[c] & 0xff;
			return d;
		}

		public byte[] GetContentBytes()
		{
			EncodedValue a = this.DecodeObject();
			return a.Bytes;
		}

		/// <summary>
		/// Re-encodes through a fresh Asn1Codec, so GetContentBytes returns the full encoding built
		/// from ExpectedTag and the current value, not the bytes as read.
		/// </summary>
		public EncodedValue DecodeObject()
		{
			Asn1Codec a = new Asn1Codec();
			this.Encode(a);
			return a.BuildEncoding() as EncodedValue;
		}

		protected internal void CheckTag()
		{
			// Bit 0x20 marks a constructed encoding and is masked off, so both forms of the same
			// tag match.
			if ((this.ActualTag & ~0x20) != (ExpectedTag & ~0x20))
			{
				int code = 222;
				object[] parts = new object[]
				{
					"ASN type mismatch. Expected: ",
					ExpectedTag,
					" Found: ",
					this.ActualTag
				};
				throw new SmtpException(code, ContextHelper.ConcatStrings(parts, 478, 451));
			}
		}

		public void CaptureTag()
		{
			this.ExpectedTag = this.ActualTag;
		}

		/// <summary>
		/// For definite lengths this only marks completion; indefinite ones need a 00 00 pair at c,
		/// returning c unchanged when under two bytes remain and raising error 446 for other bytes.
		/// </summary>
		public int SkipEndOfContent(byte[] a, int c)
		{
			if (this.IsIndefinite)
			{
				if (c + 1 >= a.Length)
				{
					return c;
				}
				if (0 == this.ReadByte(a, c) && 0 == this.ReadByte(a, c + 1))
				{
					c += 2;
				}
				else
				{
					throw new SmtpException(446, "Error decoding.");
				}
			}
			this.IsComplete = true;
			return c;
		}
	}

	/// <summary>
	/// Accepts any tag: the tag check is off and OnComplete copies the tag found into ExpectedTag,
	/// so encoding again writes that tag back.
	/// </summary>
	internal sealed class FlagField : AsnElement
	{
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
		internal struct MatchState
		{
			internal int Tag;
			internal int Length;
			internal bool IsPrimitive;
			internal string Description;
		}

		public FlagField()
		{
			this.CheckLength = false;
		}

		protected internal override void OnComplete()
		{
			this.CaptureTag();
		}
	}

	internal class BagEntry : AsnElement
	{
		internal bool IsNegative;

		public BagEntry()
		{
		}

		internal static string FormatValue<T0>(T0 a, short c, short d)
		{
			return ((object)a).ToString();
		}

		internal static void InsertItem<T0, T1>(T1 a, int c, T0 d, short e, short f) where T1 : System.Collections.ArrayList
		{
			a.Insert(c, (object)d);
		}
	}

	internal class IntegerField : AsnElement
	{
		internal int Value;
		public IntegerField()
		{
			this.ExpectedTag = 2;
		}

		public override void Encode(Asn1Codec a)
		{
			a.WriteTaggedInteger(this.Value, ExpectedTag);
		}

		/// <summary>
		/// Reads at most four bytes as big-endian two's complement, seeding Value with -1 when the
		/// first byte's high bit is set. Example: FF 7F gives (-1 &lt;&lt; 8) | 0xFF = -1, then (-1
		/// &lt;&lt; 8) | 0x7F = -129.
		/// </summary>
		protected internal override void OnComplete()
		{
			int a;
			if (this.ContentLength > 4)
			{
				throw new SmtpException(446, "Error decoding.");
			}
			this.Value = ((0 != (this.Content[0] & 0x80)) ? -1 : 0);
			for (a = 0; a < this.ContentLength; a++)
			{
				this.Value = (this.Value << 8) | (this.Content[a] & 0xff);
			}
		}

		internal sealed class ParseContext
		{
			internal int Id;
			internal int Size;
			internal string Title;
			internal string Description;
			internal byte[] Data;
			internal ByteBuffer Left;
			internal ByteBuffer Right;
			internal int Depth;
			internal bool IsEnabled;
			internal bool IsVisible;
			internal bool IsLocked;
			internal bool IsSigned;
			internal bool IsDirty;
			internal Certificate Kind;
			internal EntryCache Context;
			internal string Caption;
			internal bool IsActive;
			internal bool IsReady;
			internal object Metadata;
			internal int Priority;
			internal string Label;
			internal string Summary;

			internal ParseContext()
			{
			}
		}
	}

	internal class BuilderCharReader : AsnElement
	{
		public BuilderCharReader()
		{
			this.ExpectedTag = 2;
		}

		public override void Encode(Asn1Codec a)
		{
			a.WriteTaggedBytes(this.Content, this.ExpectedTag);
		}

		internal sealed class ObjectIdParts
		{
			internal uint[] Primary;
			internal uint[] Secondary;

			internal ObjectIdParts()
			{
			}
		}
	}

	internal class AsnBase : AsnElement
	{
		internal string Oid;

		public AsnBase()
		{
			this.ExpectedTag = 6;
		}

		public override void Encode(Asn1Codec a)
		{
			a.WriteOidWithTag(Oid, this.ExpectedTag);
		}

		protected internal override void OnComplete()
		{
			this.Oid = FormatOid(ParseSubidentifiers());
		}

		/// <summary>
		/// Each subidentifier is base-128 with the high bit marking continuation. Example: 2A 86 48
		/// gives 42, split into 1 and 2, then (6 &lt;&lt; 7) + 0x48 = 840, so FormatOid yields
		/// 1.2.840.
		/// </summary>
		private int[] ParseSubidentifiers()
		{
			int a;
			// Slot 0 stays free so the first decoded value can be split into the first two arcs in
			// place.
			int c = 1;
			int[] d = new int[255];
			int e, f, j;
			int[] l;
			if (0 == this.ContentLength)
			{
				throw new SmtpException(446, "Error decoding.");
			}
			e = 0;
			f = this.ContentLength;
			while (f > 0)
			{
				a = 0;
				do
				{
					j = this.Content[e++] & 0xff;
					if (0 != ((long)a & 0xFE000000L))
					{
						throw new SmtpException(446, "Error decoding: subidentifier too loong.");
					}
					a = (a << 7) + (j & ~0x80);
					f--;
				} while (0 != (j & 0x80));
				// Slot 0 is reserved, so at most 254 subidentifiers fit.
				if (c == 255)
				{
					throw new SmtpException(446, SignedFieldSet.ConcatValues<object, object, object>("Error decoding: MaxObjID value (", 255, ") has been reached.", 'ë', '\u0083'));
				}
				d[c++] = a;
			}
			l = new int[c];
			SystemUtil.CopyArray(d, 0, l, 0, c);
			a = l[1];
			// Values of 80 or more go under arc 2 with the remainder as second arc; smaller ones
			// split by 40.
			l[0] = (a >= 80) ? 2 : a / 40;
			l[1] = (a >= 80) ? a - 80 : a % 40;
			return l;
		}

		/// <summary>
		/// Each value is appended in unsigned 32-bit form, with the separator call made between
		/// values but not after the last.
		/// </summary>
		private static string FormatOid(int[] a)
		{
			System.Text.StringBuilder c = new System.Text.StringBuilder();
			int d = a.Length;
			int e = 0;
			while (e < d)
			{
				c.Append(4294967295L & a[e]);
				if (e < d - 1)
				{
					CbcDecryptor.i<System.Text.StringBuilder>(c, '.', 306, 'ą');
				}
				e++;
			}
			return c.ToString();
		}

		internal static System.Text.Encoding GetTextEncoding(short a, short c)
		{
			return System.Text.Encoding.Default;
		}
	}

	/// <summary>
	/// Text is converted with CertificateCodec's default routines; the tag check is off and
	/// OnComplete adopts the tag found, so 23 is only the tag used for a new value.
	/// </summary>
	internal sealed class ListHelper : AsnElement
	{
		internal static string DecodeBytes<T0>(T0 a, byte[] bytes, int index, int count, char c, char d) where T0 : System.Text.Encoding { return a.GetString(bytes, index, count); }
		internal static int F<T0, T1>(T0 a, T1 b, StringComparison comparison, char c, int d) where T0 : class where T1 : class { return string.Compare((string)(object)a, (string)(object)b, comparison); }

		internal string TimeText = "";

		public ListHelper()
		{
			this.ExpectedTag = 23;
			this.SetCheckLength(false);
		}

		public override void Encode(Asn1Codec a)
		{
			a.WriteTaggedBytes(CertificateCodec.EncodeDefault(this.TimeText), this.ExpectedTag);
		}

		protected internal override void OnComplete()
		{
			this.TimeText = CertificateCodec.DecodeDefault(this.Content);
			this.ExpectedTag = this.ActualTag;
		}

		internal static int CompareStrings<T0, T1>(T0 a, T1 c, System.StringComparison d, char e, short f) where T0 : class where T1 : class
		{
			return string.Compare(a as string,
									   c as string,
									   d);
		}

		internal static char[] DecodeChars<T0>(T0 a, byte[] c, int d, int e, char f, char j) where T0 : System.Text.Encoding
		{
			return a.GetChars(c, d, e);
		}

		internal static int AddItem<T0, T1>(T0 a, T1 c, char d, char e) where T0 : System.Collections.ArrayList
		{
			return a.Add((object)c);
		}
	}
	#endregion
}
