/*
 * Models one BER-encoded value that can be encoded through a BerCodec and decoded step by step
 * from a byte buffer. Decode drives the reading: DecodeHeader reads the tag and length, CheckTag
 * may verify the tag, DecodeContent copies the content bytes, and OnDecoded lets subclasses
 * interpret them once the element is finished. Progress is kept in the headerRead and finished
 * fields. A call that runs short of bytes returns the position reached so far, and a later call
 * resumes from there. Subclasses set the tag in their constructors and override WriteTo,
 * DecodeContent or OnDecoded.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Remoting;

namespace QuadeRix
{
	internal class BerElement
	{
		public void SetTag(int tag)
		{
			this.tag = tag;
		}

		public void SetValidateOnRead(bool e)
		{
			this.validateOnRead = e;
		}

		public void SetLengthKnown(bool v)
		{
			this.lengthKnown = v;
		}

		public bool IsLengthKnown()
		{
			bool result = this.lengthKnown;
			return result;
		}

		/// <summary>IsLengthKnown, as some callers name it.</summary>
		internal bool o()
		{
			return IsLengthKnown();
		}

		/// <summary>Whether the element is present (lengthKnown), as some callers name it.</summary>
		internal bool u
		{
			get { return this.lengthKnown; }
			set { this.lengthKnown = value; }
		}

		/// <summary>The content bytes, as some callers name them.</summary>
		internal byte[] i
		{
			get { return this.content; }
			set { this.content = value; }
		}

		public virtual void WriteTo(BerCodec encoder)
		{
			encoder.WriteBytesTagged(this.content, this.tag);
		}

		/// <summary>
		/// Decodes a whole element from offset zero and throws code 447 if the buffer ends before
		/// the element is complete; the returned position is not used.
		/// </summary>
		public void DecodeExact(byte[] encoding)
		{
			this.Decode(encoding, 0);
			if (!this.finished)
			{
				throw new ConnectionException(447, "No more data.");
			}
		}

		/// <summary>
		/// Returns the position after the bytes consumed in this call, and a finished element
		/// consumes nothing. A definite length of zero finishes right after the header without
		/// running DecodeContent or OnDecoded. OnDecoded runs only in the call in which
		/// DecodeContent completes the element.
		/// </summary>
		public virtual int Decode(byte[] buf, int pos)
		{
			int result;
			if (this.finished)
			{
				result = pos;
			}
			else
			{
				if (!this.headerRead)
				{
					pos = this.DecodeHeader(buf, pos);
					// DecodeHeader leaves headerRead false when too few bytes were present. It
					// also does so when it met an end-of-contents marker, and in that case
					// finished is already true.
					if (!this.headerRead)
					{
						result = pos;
						return result;
					}
					if (!this.indefinite && this.contentLength == 0)
					{
						this.finished = true;
						result = pos;
						return result;
					}
					// The tag check runs once, right after the header, and only while
					// validateOnRead is set; ConstructedValue turns it off for its children.
					if (this.validateOnRead)
					{
						this.CheckTag();
					}
				}
				pos = this.DecodeContent(buf, pos);
				if (this.finished)
				{
					this.OnDecoded();
				}
				result = pos;
			}
			return result;
		}

		/// <summary>
		/// Copies the content only when all contentLength bytes are in the buffer; otherwise it
		/// returns pos unchanged so that a later call can retry. Indefinite-length content throws
		/// code 702 here; ConstructedValue overrides this method for nested content.
		/// </summary>
		protected internal virtual int DecodeContent(byte[] buf, int pos)
		{
			int result;
			if (this.indefinite)
			{
				throw new ConnectionException(702, "Not implemented.");
			}
			if (this.headerRead && this.contentLength >= 0 && this.contentLength <= buf.Length - pos)
			{
				this.content = EncodingHelper.SliceBytes(buf, pos, this.contentLength);
				pos += this.contentLength;
				this.finished = true;
			}
			else
			{
				result = pos;
				return result;
			}
			pos = this.SkipEndOfContents(buf, pos);
			result = pos;
			return result;
		}

		protected internal virtual void OnDecoded()
		{
		}

		/// <summary>
		/// Reads the identifier and length octets at pos and returns the position after them,
		/// setting headerTag, contentLength, indefinite and length (the header size in bytes). With
		/// fewer than two bytes left it returns pos untouched. Example: 04 82 01 F4 gives tag 0x04,
		/// two length bytes, contentLength 0x01F4 = 500 and length 4.
		/// </summary>
		public int DecodeHeader(byte[] buf, int pos)
		{
			int remaining = buf.Length - pos;
			int result;
			if (remaining < 2)
			{
				result = pos;
			}
			else
			{
				this.headerTag = this.ReadByte(buf, pos++);
				int headerLength = 1;
				// When the low five bits are all set, the tag number spans several bytes, and this
				// decoder rejects that with code 305.
				if ((this.headerTag & 31) == 31)
				{
					throw new ConnectionException(305, "Unsupported version.");
				}
				int lengthByte = this.ReadByte(buf, pos++);
				headerLength++;
				// Tag and length bytes that are both zero, apart from bit 0x20, are read as an
				// end-of-contents marker. The element is then finished and no length is parsed.
				this.finished = ((this.headerTag & -33) == 0 && (lengthByte & -33) == 0);
				if (this.finished)
				{
					result = pos;
				}
				else
				{
					if ((lengthByte & 128) > 0)
					{
						lengthByte = (byte)(lengthByte & -129);
						// A length byte of 0x80 on its own selects indefinite form.
						this.indefinite = (lengthByte == 0);
						if (this.indefinite)
						{
							this.headerRead = true;
							this.length = headerLength;
							result = pos;
							return result;
						}
						// At most four length bytes are accepted.
						if (lengthByte > 4)
						{
							throw new ConnectionException(446, "Error decoding.");
						}
						this.contentLength = 0;
						if (pos + lengthByte > buf.Length)
						{
							// Not all length bytes are here yet, so this rewinds to the start of
							// the header and the next call rereads it.
							result = pos - 2;
							return result;
						}
						for (int index = 0; index < lengthByte; index++)
						{
							this.contentLength = (this.contentLength << 8 | this.ReadByte(buf, pos++));
							headerLength++;
						}
						// Four length bytes with the top bit set overflow into a negative int and
						// are rejected.
						if (this.contentLength < 0)
						{
							throw new ConnectionException(446, "Error decoding.");
						}
					}
					else
					{
						this.contentLength = lengthByte;
					}
					this.headerRead = true;
					this.length = headerLength;
					result = pos;
				}
			}
			return result;
		}

		protected internal int ReadByte(byte[] buf, int pos)
		{
			int result = (int)buf[pos] & 255;
			return result;
		}

		public byte[] Encode()
		{
			object result = this.CreateEncoding().Contents;
			return (byte[])result;
		}

		/// <summary>
		/// Runs WriteTo against a new BerCodec and builds the result from it; Encode returns that
		/// result's bytes.
		/// </summary>
		public EncodedValue2 CreateEncoding()
		{
			object codec = new BerCodec();
			this.WriteTo((BerCodec)codec);
			return ((BerCodec)codec).BuildEncodedValue();
		}

		/// <summary>
		/// Compares the expected tag with the one read while ignoring bit 0x20, the constructed
		/// flag, so the primitive and constructed forms of one tag both pass.
		/// </summary>
		protected internal void CheckTag()
		{
			int foundTag = this.headerTag & -33;
			if (foundTag != (this.tag & -33))
			{
				int code = 222;
				object[] parts = new object[4];
				parts[0] = "ASN type mismatch. Expected: ";
				parts[1] = this.tag;
				parts[2] = " Found: ";
				parts[3] = this.headerTag;
				throw new ConnectionException(code, global::MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(parts, 484, 'Ƨ'));
			}
		}

		/// <summary>
		/// Replaces the expected tag with the tag read from the header.
		/// </summary>
		public void CopyTagFromInput()
		{
			this.tag = this.headerTag;
		}

		/// <summary>
		/// In indefinite form this consumes the closing 00 00 pair. It throws code 446 if other
		/// bytes are there, and returns pos with no changes if fewer than two bytes remain. In
		/// definite form it only marks the element finished.
		/// </summary>
		public int SkipEndOfContents(byte[] buf, int pos)
		{
			int result;
			if (this.indefinite)
			{
				if (pos + 1 >= buf.Length)
				{
					result = pos;
					return result;
				}
				if (this.ReadByte(buf, pos) != 0 || this.ReadByte(buf, pos + 1) != 0)
				{
					throw new ConnectionException(446, "Error decoding.");
				}
				pos += 2;
			}
			this.finished = true;
			result = pos;
			return result;
		}

		public BerElement()
		{
		}

		/// <summary>
		/// Expected tag: 5 until a subclass constructor or SetTag changes it. WriteTo and CheckTag
		/// use it.
		/// </summary>
		internal int tag = 5;

		internal byte[] content = new byte[0];

		internal bool validateOnRead = true;

		internal bool lengthKnown = true;

		/// <summary>
		/// Header size in bytes; ConstructedValue adds it to contentLength to get a child's total
		/// size.
		/// </summary>
		internal int length = 0;

		/// <summary>
		/// Raw first header byte as read, including the class and constructed bits.
		/// </summary>
		internal int headerTag = 0;

		internal int contentLength = 0;

		internal bool indefinite = false;

		internal bool headerRead = false;

		internal bool finished = false;

		internal bool IsIndefinite;

		internal bool IsLast;

		internal bool IsOptional;

		internal int consumedBytes;

		public const int DefaultTag = 222;

		internal bool IsDefinite;

		internal bool IsConstructed;

		internal bool IsTagged;

		internal bool IsExplicit;

		/// <summary>Whether the element is present and written (SetLengthKnown), as some callers name it.</summary>
		public void SetDefiniteLength(bool present)
		{
			SetLengthKnown(present);
		}

		/// <summary>The encoding (Encode), as some callers name it.</summary>
		internal byte[] b()
		{
			return Encode();
		}
	}
}
