/*
 * Reads and writes ASN.1 BER/DER data. A codec built over a byte array is a reader: ReadHeader
 * parses a tag and length at Position, and the Read methods each decode one element and step
 * Position past it. CreateSubReader walks into a constructed element, and ConsumeEndOfContents
 * hands the end position back to the parent. A codec built with no arguments is a writer: the
 * Write methods append tag-length-value triples to its AsnWriter, and BuildEncoding wraps them in
 * a header under identifier, using indefinite length when asked to or when nested content needs
 * it. IsWellFormed checks a whole buffer's structure without keeping decoded values.
 */
using System;
using System.IO;
using System.Text;

namespace SmtpOpsu
{
	internal sealed class Asn1Codec
	{
		/// <summary>
		/// Buffer, Position and Limit define the read window: Position is the next byte to read and
		/// Limit is the exclusive end, so a read at Limit throws code 447 even if Buffer is longer.
		/// </summary>
		protected internal byte[] Buffer = CodecBase.EmptyBytes;
		protected internal int Position = 0;
		/// <summary>
		/// elementIndex counts elements skipped by SkipElements, and elementCursor.attempts holds
		/// the byte position reached after them, so a later call with a larger index resumes there
		/// instead of rescanning from 0.
		/// </summary>
		private int elementIndex = 0;
		protected internal int Limit = 0;
		/// <summary>
		/// Tag, Length, IsIndefinite and IsEndOfContents describe the header most recently parsed
		/// by ReadHeader and are overwritten on each call.
		/// </summary>
		protected internal int Tag = 0;
		protected internal int Length = 0;
		protected internal bool IsIndefinite = false;
		/// <summary>
		/// Taken from the parent's IsIndefinite when CreateSubReader builds this codec for an
		/// indefinite-length element; ConsumeEndOfContents then steps over the two end-of-contents
		/// bytes.
		/// </summary>
		protected internal bool ParentIndefinite = false;
		protected internal bool IsEndOfContents = false;
		/// <summary>
		/// For a reader, the tag of the element it was cut from. For a writer, the tag written
		/// before its content, where 0 means no header is added.
		/// </summary>
		private int identifier = 0;
		private AsnWriter writer = null;
		protected internal Asn1Codec Parent = null;
		internal bool UseDefiniteLength = true;
		/// <summary>
		/// Set by WriteEncoded when an appended value carries ExtraLength; any positive value makes
		/// BuildEncoding use the indefinite form.
		/// </summary>
		internal int PendingLength = 0;
		private QueuedMessageFilter.RetryState elementCursor = new QueuedMessageFilter.RetryState();

		internal Asn1Codec(byte[] a, int f, Asn1Codec l) : this(a, f)
		{
			this.ParentIndefinite = l.IsIndefinite;
			this.Parent = l;
		}

		internal Asn1Codec(byte[] a, int f) : this(a)
		{
			this.identifier = f;
		}

		/// <summary>
		/// Reader constructor: the window covers the whole array and starts at 0.
		/// </summary>
		internal Asn1Codec(byte[] a)
		{
			this.elementCursor.attempts = 0;
			this.Buffer = a;
			this.Limit = a.Length;
		}

		/// <summary>
		/// Writer constructor: Buffer stays the shared empty array, so a read method called on a
		/// writer throws 447 at once.
		/// </summary>
		internal Asn1Codec()
		{
			this.elementCursor.attempts = 0;
			this.writer = new AsnWriter();
		}

		internal int GetIdentifier()
		{
			return this.identifier;
		}

		internal int GetTag()
		{
			return this.Tag;
		}

		internal bool IsAtEnd()
		{
			return !this.HasMoreElements();
		}

		/// <summary>
		/// Peeks at whether another element follows by parsing its header and then restoring
		/// Position, Length and Tag, so the caller's position is unchanged. Running out of bytes
		/// (code 447) counts as no more elements, while other decoding errors propagate. For a
		/// definite element the result also requires its content to end inside Buffer.
		/// </summary>
		protected internal bool HasMoreElements()
		{
			int savedPosition = this.Position;
			int savedLength = this.Length;
			int savedTag = this.Tag;
			bool result;
			try
			{
				if (this.Position >= this.Limit)
				{
					result = false;
				}
				else
				{
					this.ReadHeader();
					if (this.IsEndOfContents)
					{
						result = false;
					}
					else if (this.ParentIndefinite)
					{
						result = true;
					}
					else
					{
						result = this.Position + this.Length - 1 < this.Buffer.Length;
					}
				}
			}
			catch (SmtpException e)
			{
				if (e.GetErrorCode() != 447)
				{
					throw;
				}
				result = false;
			}
			this.Position = savedPosition;
			this.Length = savedLength;
			this.Tag = savedTag;
			return result;
		}

		/// <summary>
		/// Replaces Buffer with a copy of the next element's content and resets the window and the
		/// SkipElements cache to it, so later reads index within that content.
		/// </summary>
		internal void TrimToElement()
		{
			this.ReadHeader();
			if (this.Position + this.Length > this.Buffer.Length)
			{
				throw new SmtpException(447, "No more data.");
			}
			byte[] a = new byte[this.Length];
			SystemUtil.CopyArray(this.Buffer, this.Position, a, 0, this.Length);
			this.Buffer = a;
			this.Limit = this.Length;
			this.elementIndex = 0;
			this.elementCursor.attempts = 0;
			this.Position = 0;
		}

		/// <summary>
		/// Each component is masked with 4294967295L, so a negative int goes through as its
		/// unsigned 32-bit value; the '.' call is made between components but not after the last
		/// one.
		/// </summary>
		internal static string OidToString(int[] a)
		{
			StringBuilder f = new StringBuilder();
			int l = a.Length;
			for (int q = 0; q < l; q++)
			{
				SubjectAltNameListEncoder.W<StringBuilder>(f, 4294967295L & a[q], 145, '÷');
				if (q < l - 1)
				{
					CbcDecryptor.i<StringBuilder>(f, '.', 1023, 'ψ');
				}
			}
			return f.ToString();
		}

		/// <summary>
		/// The nested reader gets a copy of the element's content bytes and keeps the element's tag
		/// as its identifier.
		/// </summary>
		internal Asn1Codec ReadNested()
		{
			return new Asn1Codec(this.ReadBytes(), this.Tag);
		}

		internal Asn1Codec ReadNestedAt(int a)
		{
			return new Asn1Codec(this.ReadBytesAt(a), this.Tag);
		}

		/// <summary>
		/// Decodes a big-endian two's complement INTEGER into an int. Content longer than four
		/// bytes is accepted only if the extra leading bytes are all zero. The sign comes from the
		/// top bit of the first remaining byte: for content FF 7F, f starts at -1, stays -1 after
		/// FF and becomes -129 after 7F.
		/// </summary>
		internal int ReadInteger()
		{
			this.ReadHeader();
			int count = this.Length;
			if (this.Length > 4)
			{
				for (int a = 0; a < this.Length - 4; a++)
				{
					if (this.ReadByte() != 0)
					{
						throw new SmtpException(446, "Error decoding.");
					}
				}
				count = 4;
			}
			int f = (this.PeekByte() & 128) != 0 ? -1 : 0;
			for (int a = 0; a < count; a++)
			{
				f = f << 8 | this.ReadByte();
			}
			return f;
		}

		internal byte[] ReadBytesAt(int a)
		{
			this.SkipElements(a);
			return this.ReadBytes();
		}

		/// <summary>
		/// The child shares Buffer and starts at the element's content. For a definite length its
		/// Limit stops at the content end; for an indefinite length it keeps the full array and
		/// relies on reaching end-of-contents.
		/// </summary>
		protected internal Asn1Codec CreateSubReader()
		{
			this.ReadHeader();
			Asn1Codec a = new Asn1Codec(this.Buffer, this.Tag, this);
			a.Position = this.Position;
			if (!this.IsIndefinite)
			{
				a.Limit = this.Position + this.Length;
			}
			return a;
		}

		/// <summary>
		/// Must be called once the child reports IsAtEnd, otherwise it throws code 446. For an
		/// indefinite element it steps over the 00 00 end marker, then copies Position to Parent so
		/// the parent resumes after the element.
		/// </summary>
		protected internal void ConsumeEndOfContents()
		{
			if (!this.IsAtEnd())
			{
				throw new SmtpException(446, "Error decoding.");
			}
			if (this.ParentIndefinite)
			{
				this.Position += 2;
			}
			if (this.Parent != null)
			{
				this.Parent.Position = this.Position;
			}
		}

		internal byte[] ReadBytes()
		{
			this.ReadHeader();
			byte[] result;
			if (!this.IsIndefinite)
			{
				if (this.Position + this.Length > this.Buffer.Length)
				{
					throw new SmtpException(447, "No more data.");
				}
				byte[] a = new byte[this.Length];
				SystemUtil.CopyArray(this.Buffer, this.Position, a, 0, this.Length);
				this.Position += this.Length;
				result = a;
			}
			else
			{
				if ((this.Tag | 32) == 0)
				{
					throw new SmtpException(446, "Error decoding.");
				}
				// Rewinds over the two header bytes just read (the single-byte tag and 0x80) so
				// CreateSubReader parses the same header again. Each inner element is then read
				// and their contents are concatenated into one array.
				this.Position -= 2;
				Asn1Codec f = this.CreateSubReader();
				ByteBuffer l = new ByteBuffer();
				while (!f.IsAtEnd())
				{
					l.Append(f.ReadBytes());
				}
				f.ConsumeEndOfContents();
				result = l.ToArray();
			}
			return result;
		}

		/// <summary>
		/// The first content byte counts the unused bits in the last byte, so empty content or a
		/// first byte above 7 is rejected.
		/// </summary>
		internal byte[] ReadBitString()
		{
			byte[] a = this.ReadBytes();
			if (this.Length == 0 || a[0] > 7)
			{
				throw new SmtpException(446, "Error decoding.");
			}
			return a;
		}

		internal int[] ReadOidAt(int a)
		{
			this.SkipElements(a);
			return this.ReadOid();
		}

		internal string ReadOidText()
		{
			return OidToString(this.ReadOid());
		}

		/// <summary>
		/// Decodes an OBJECT IDENTIFIER into its arcs. parts[0] is left free because the first
		/// encoded subidentifier expands into two arcs, and at most 254 subidentifiers are
		/// accepted. Empty content yields {0}.
		/// </summary>
		internal int[] ReadOid()
		{
			int count = 1;
			int[] parts = new int[255];
			this.ReadHeader();
			if (this.Length == 0)
			{
				return new int[1];
			}
			int remaining = this.Length;
			while (remaining > 0)
			{
				int value = 0;
				int current;
				do
				{
					current = this.ReadByte();
					// Checked before the shift: if any of the top seven bits are set, shifting
					// left by 7 would overflow an int.
					if ((value & 0xFE000000L) != 0L)
					{
						throw new SmtpException(446, "Error decoding: subidentifier too long.");
					}
					value = (value << 7) + (current & -129);
					remaining--;
				}
				while ((current & 128) != 0);
				if (count == 255)
				{
					throw new SmtpException(446, SignedFieldSet.ConcatValues<object, object, object>("Error decoding: MaxObjID value (", (object)255, ") has been reached.", 'g', '\u000F'));
				}
				parts[count++] = value;
			}
			int[] w = new int[count];
			SystemUtil.CopyArray(parts, 0, w, 0, count);
			// Splits the first subidentifier: 42 gives 1.2 (42/40 and 42%40), and any value from
			// 80 up is arc 2, so 85 gives 2.5. With content 2A 86 48 the result is 1.2.840, since
			// 86 48 is 6*128+72.
			int first = w[1];
			w[0] = (first >= 80) ? 2 : first / 40;
			w[1] = (first >= 80) ? first - 80 : first % 40;
			return w;
		}

		internal string ReadOidStringAt(int a)
		{
			return OidToString(this.ReadOidAt(a));
		}

		internal void ReadNull()
		{
			this.ReadHeader();
			if (this.Length != 0)
			{
				throw new SmtpException(446, "Error decoding: malformed NULL.");
			}
		}

		internal void ReadHeader()
		{
			// A tag whose low five bits are all 1 uses the multi-byte tag form, which is refused
			// with code 305.
			this.Tag = this.ReadByte();
			if ((this.Tag & 31) == 31)
			{
				throw new SmtpException(305, "Unsupported version.");
			}
			this.ReadLength();
		}

		internal void ReadLength()
		{
			int a = this.ReadByte();
			// A zero tag with a zero length byte (bit 0x20 ignored in each) marks end-of-contents,
			// and no length is read for it.
			this.IsEndOfContents = (this.Tag & -33) == 0 && (a & -33) == 0;
			if (this.IsEndOfContents)
			{
				return;
			}
			// Long form: the low seven bits give how many length bytes follow, and 0 means
			// indefinite. At most four bytes are read, so 82 01 2C gives 300. A four-byte length
			// with its top bit set turns negative and is rejected below.
			if ((a & 128) > 0)
			{
				a = (byte)(a & -129);
				this.IsIndefinite = a == 0;
				if (this.IsIndefinite)
				{
					return;
				}
				if (a > 4)
				{
					throw new SmtpException(446, "Error decoding.");
				}
				this.Length = 0;
				for (int f = 0; f < a; f++)
				{
					this.Length = this.Length << 8 | this.ReadByte();
				}
			}
			else
			{
				this.IsIndefinite = false;
				this.Length = a;
			}
			if (this.Length < 0)
			{
				throw new SmtpException(446, "Error decoding.");
			}
		}

		protected internal int PeekByte()
		{
			if (this.Position >= this.Limit)
			{
				throw new SmtpException(447, "No more data.");
			}
			return this.Buffer[this.Position] & 255;
		}

		internal int ReadByte()
		{
			if (this.Position >= this.Limit)
			{
				throw new SmtpException(447, "No more data.");
			}
			return this.Buffer[this.Position++] & 255;
		}

		/// <summary>
		/// Positions the reader at zero-based element a, counted from byte 0 of Buffer, by skipping
		/// whole elements using their header lengths. Moving backwards restarts from 0; moving
		/// forward resumes from the cached position.
		/// </summary>
		internal void SkipElements(int a)
		{
			if (a < this.elementIndex)
			{
				this.elementCursor.attempts = 0;
				this.elementIndex = 0;
			}
			this.Position = this.elementCursor.attempts;
			while (this.elementIndex < a)
			{
				this.ReadHeader();
				this.Position += this.Length;
				this.elementIndex++;
			}
			this.elementCursor.attempts = this.Position;
		}

		/// <summary>
		/// Splits the text into runs of characters for which IsDigitChar holds, ignores everything
		/// between runs, and parses each run, so "1.2.840" gives {1,2,840}. At most 255 components
		/// fit the scratch array.
		/// </summary>
		internal static int[] ParseOid(string a)
		{
			int[] f = new int[255];
			int l = 0;
			int q = 0;
			int u = 0;
			int w = LimitedStream.GetStringLength<string>(a, 823, 830);
			while (u < w)
			{
				q = u;
				while (q < w && !DsaRawKey.IsDigitChar(BufferFrame.ReadCharAt<string>(a, q, 66, 100), 'ƨ', 455))
				{
					q++;
				}
				u = q;
				while (u < w && DsaRawKey.IsDigitChar(BufferFrame.ReadCharAt<string>(a, u, 539, 573), 'Ć', 361))
				{
					u++;
				}
				if (q != u)
				{
					f[l++] = (int)EncryptedRsaKey.ParseLong<string>(CertificateCodec.SubstringRange(a, q, u), 603, 589);
				}
			}
			int[] x = new int[l];
			SystemUtil.CopyArray(f, 0, x, 0, l);
			return x;
		}

		internal void SetIdentifier(int a)
		{
			this.identifier = a;
		}

		/// <summary>
		/// Appends an already built value. A positive ExtraLength sets PendingLength to that value
		/// plus writer.t(), so this codec's own BuildEncoding also takes the indefinite branch when
		/// the sum is positive.
		/// </summary>
		internal void WriteEncoded(EncodedValue a)
		{
			if (a.ExtraLength > 0)
			{
				this.PendingLength = a.ExtraLength + (int)this.writer.t();
			}
			try
			{
				this.writer.Write(a.Bytes);
			}
			catch (IOException e)
			{
				throw new SmtpException(e);
			}
		}

		internal void WriteRaw(byte[] a)
		{
			try
			{
				this.writer.Write(a);
			}
			catch (IOException e)
			{
				throw new SmtpException(e);
			}
		}

		internal void WriteInteger(int a)
		{
			this.WriteTaggedInteger(a, 2);
		}

		internal void WriteNull()
		{
			this.WriteTagOnly(5);
		}

		internal void WriteOidWithTag(string a, int f)
		{
			this.WriteOidComponents(ParseOid(a), f);
		}

		internal void WriteOid(string a)
		{
			this.WriteOidComponents(ParseOid(a), 6);
		}

		internal void SetSequenceTag()
		{
			this.identifier = 48;
		}

		/// <summary>
		/// Writes the shortest two's complement form by dropping leading bytes that only repeat the
		/// sign, always keeping at least one. For 127 the loop runs down to one byte (02 01 7F).
		/// For 128 it stops at two bytes, because 00 80 keeps the sign bit clear. Bytes are then
		/// emitted from the top of the shifted value.
		/// </summary>
		internal void WriteTaggedInteger(int a, int f)
		{
			int count = 4;
			while (((a & 0xFF800000L) == 0L || (a & 0xFF800000L) == 0xFF800000L) && count > 1)
			{
				count--;
				a <<= 8;
			}
			try
			{
				WriteHeader(this.writer, f, count);
			}
			catch (IOException e)
			{
				throw new SmtpException(e);
			}
			while (count > 0)
			{
				this.writer.Write((int)(byte)((uint)a >> 24));
				a <<= 8;
				count--;
			}
		}

		internal void WriteTaggedBytes(byte[] a, int f)
		{
			if (a == null)
			{
				throw new SmtpException(445, "Error encoding.");
			}
			try
			{
				WriteHeader(this.writer, f, a.Length);
				this.writer.Write(a);
			}
			catch (IOException e)
			{
				throw new SmtpException(e);
			}
		}

		internal void WriteBitString(byte[] a, int f)
		{
			if (a == null || a.Length == 0 || a[0] > 7)
			{
				throw new SmtpException(445, "Error encoding.");
			}
			this.WriteTaggedBytes(a, f);
		}

		internal void WriteTagOnly(int a)
		{
			try
			{
				WriteHeader(this.writer, a, 0);
			}
			catch (IOException e)
			{
				throw new SmtpException(e);
			}
		}

		/// <summary>
		/// Encodes OID arcs. The first two combine as 40*a[0]+a[1]; with fewer than two arcs a
		/// single 0 is written and one arc is consumed. Each later arc is written in base-128
		/// groups, high group first, with bit 0x80 set on every group but the last, so 840 becomes
		/// 86 48.
		/// </summary>
		private void WriteOidComponents(int[] a, int f)
		{
			int l = a.Length;
			int q = 0;
			AsnWriter body = new AsnWriter();
			if (l < 2)
			{
				body.Write(0);
				q++;
			}
			else
			{
				body.Write(40 * a[0] + a[1]);
				q += 2;
			}
			while (q < l)
			{
				uint u = (uint)a[q++];
				if (u < 127u)
				{
					body.Write((long)u);
				}
				else
				{
					uint mask = 127u;
					int shift = 0;
					uint probe = 127u;
					int probeShift = 0;
					// Finds the highest 7-bit group with any bit set; probe drops to 0 after the
					// group at bits 28-31, the last one that fits in a uint.
					while (probe != 0u)
					{
						if ((u & probe) != 0u)
						{
							mask = probe;
							shift = probeShift;
						}
						probe <<= 7;
						probeShift += 7;
					}
					while (mask != 127u)
					{
						// When the top mask 0xF0000000 is shifted right by 7 it covers only bits
						// 21-24, so it is widened to the full group at bits 21-27.
						if (mask == 31457280u)
						{
							mask = 266338304u;
						}
						body.Write((long)((u & mask) >> shift | 128u));
						mask >>= 7;
						shift -= 7;
					}
					body.Write((long)(u & mask));
				}
			}
			byte[] encoded = body.X();
			try
			{
				WriteHeader(this.writer, f, encoded.Length);
				this.writer.Write(encoded);
			}
			catch (IOException e)
			{
				throw new SmtpException(e);
			}
		}

		/// <summary>
		/// Embeds another writer codec: if it has a nonzero identifier its content is preceded by a
		/// header with that tag, otherwise the content is copied bare.
		/// </summary>
		internal void WriteReader(Asn1Codec a)
		{
			try
			{
				if (a.identifier != 0)
				{
					WriteHeader(this.writer, a.identifier, (int)a.writer.t());
				}
				this.writer.Write(a.writer.X());
			}
			catch (IOException e)
			{
				throw new SmtpException(e);
			}
		}

		private static void WriteHeader(StreamWrapper2 a, int f, int l)
		{
			a.Write(f);
			WriteLengthBytes(a, l);
		}

		private static void WriteIndefiniteHeader(StreamWrapper2 a, int f)
		{
			a.Write(f);
			a.Write(128);
		}

		/// <summary>
		/// Uses the short form below 128. Otherwise it writes 0x80 plus the count of significant
		/// bytes, then those bytes big-endian, so 300 becomes 82 01 2C.
		/// </summary>
		private static void WriteLengthBytes(StreamWrapper2 a, int f)
		{
			if (f < 128)
			{
				a.Write(f);
			}
			else
			{
				int l = 0;
				for (int q = 0; q < 4; q++)
				{
					if (f >> 8 * q != 0)
					{
						l = q + 1;
					}
				}
				a.Write(l | 128);
				for (int u = l; u > 0; u--)
				{
					a.Write((long)(uint)((f >> (8 * u - 8)) & 255));
				}
			}
		}

		internal void SetDefiniteLength(bool a)
		{
			this.UseDefiniteLength = a;
		}

		internal byte[] GetEncodedBytes()
		{
			return this.BuildEncoding().Bytes;
		}

		/// <summary>
		/// With an identifier, writes either the tag, 0x80, the content and a 00 00 end marker, or
		/// a definite header and the content. The indefinite form is chosen when PendingLength is
		/// positive or definite length is turned off. ExtraLength then grows by 2 for the end
		/// marker, so an enclosing codec stays indefinite too. Without an identifier the content is
		/// returned bare and PendingLength passes through.
		/// </summary>
		internal EncodedValue BuildEncoding()
		{
			EncodedValue a = new EncodedValue();
			if (this.identifier != 0)
			{
				AsnWriter f = new AsnWriter();
				try
				{
					if (this.PendingLength > 0 || !this.UseDefiniteLength)
					{
						WriteIndefiniteHeader(f, this.identifier);
						a.ExtraLength = this.PendingLength + 2;
					}
					else
					{
						WriteHeader(f, this.identifier, (int)this.writer.t());
					}
					f.Write(this.writer.X());
					if (a.ExtraLength != 0)
					{
						f.Write(new byte[2]);
					}
					a.Bytes = f.X();
				}
				catch (IOException e)
				{
					throw new SmtpException(e);
				}
			}
			else
			{
				a.Bytes = this.writer.X();
				a.ExtraLength = this.PendingLength;
			}
			return a;
		}

		/// <summary>
		/// Checks structure only. A queue holds byte ranges still to check; each range is parsed as
		/// one element, and its constructed content and any trailing bytes are queued in turn. Any
		/// exception, or any element running past its range, returns false; an emptied queue
		/// returns true.
		/// </summary>
		public static bool IsWellFormed(byte[] a)
		{
			ExtendedArrayList f = new ExtendedArrayList();
			ListHelper.AddItem<System.Collections.ArrayList, object>(f, a, 'v', '\u001E');
			while (f.GetSize() > 0)
			{
				byte[] l = (byte[])f.ItemAt(0);
				f.RemoveAtIndex(0);
				try
				{
					Asn1Codec q = new Asn1Codec(l);
					q.ReadHeader();
					int u = q.Length;
					byte[] w = null;
					byte[] x = null;
					if (q.IsIndefinite)
					{
						bool found = false;
						Asn1Codec scan = new Asn1Codec(q.Buffer);
						scan.Position = q.Position;
						// Scans forward, counting nested indefinite elements and skipping definite
						// ones, until the end marker that brings depth to 0. If no such marker is
						// found, the data is not well formed.
						int depth = 1;
						while (scan.Position < scan.Limit - 1)
						{
							int index = scan.Position;
							scan.ReadHeader();
							if (!scan.IsEndOfContents)
							{
								if (scan.IsIndefinite)
								{
									depth++;
								}
								else
								{
									scan.Position += scan.Length;
								}
								continue;
							}
							depth--;
							found = depth == 0;
							if (found)
							{
								if ((q.Tag & 32) == 32)
								{
									w = CertificateCodec.SafeSlice(q.Buffer, q.Position, index - q.Position);
								}
								if (index + 2 < q.Limit)
								{
									x = CertificateCodec.SafeSlice(q.Buffer, index + 2, q.Limit - index - 2);
								}
								break;
							}
						}
						if (!found)
						{
							return false;
						}
					}
					else
					{
						if (q.Position + u > q.Limit)
						{
							return false;
						}
						if ((q.Tag & 32) == 32)
						{
							w = CertificateCodec.SafeSlice(q.Buffer, q.Position, u);
						}
						if (q.Position + u < q.Limit)
						{
							x = CertificateCodec.SafeSlice(q.Buffer, q.Position + u, q.Limit - q.Position - u);
						}
					}
					if (w != null)
					{
						ListHelper.AddItem<System.Collections.ArrayList, object>(f, w, 'ɉ', 'ȡ');
					}
					if (x != null)
					{
						ListHelper.AddItem<System.Collections.ArrayList, object>(f, x, 'ƌ', 'Ǥ');
					}
				}
				catch (Exception)
				{
					return false;
				}
			}
			return true;
		}

		internal static void WriteMessageLine<T0, T1>(T0 a, T1 f, char l, int q) where T0 : TextWriter where T1 : class
		{
			a.WriteLine((string)(object)f);
		}

		internal sealed class Segment
		{
			internal ChaCha20Core Cipher;
			internal Poly1305Mac Mac;
			internal long Counter;
			internal byte[] Key;
			internal int BlockOffset;
			internal byte[] Nonce;
			internal byte[] Block;

			internal Segment()
			{
			}
		}
	}

	internal sealed class EncodedValue
	{
		internal byte[] Bytes;
		internal int ExtraLength = 0;

		public EncodedValue()
		{
		}

		/// <summary>
		/// Returns the certificate's NotAfter only when c XOR b minus 30 is zero, and
		/// default(DateTime) otherwise.
		/// </summary>
		internal static DateTime GetCertificateExpiry<T0>(T0 a, char b, short c) where T0 : System.Security.Cryptography.X509Certificates.X509Certificate2
		{
			if ((c ^ b) - 30 == 0)
			{
				return a.NotAfter;
			}
			return default(DateTime);
		}
	}
}
