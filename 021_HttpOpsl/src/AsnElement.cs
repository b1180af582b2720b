namespace HttpOpsl
{
	/// <summary>
	/// Base of the BER-encoded values of the certificate, PKCS#7 and PKCS#12 code. Decoding can
	/// take the data in pieces: x reads the header (tag and length), then Decode the contents once
	/// they have all arrived; a is set when the value is complete.
	/// </summary>
	internal class AsnElement
	{
		/// <summary>The tag the value is written with and expected under (5, NULL, unless set).</summary>
		internal int th = 5;

		/// <summary>The contents.</summary>
		internal byte[] g = new byte[0];

		/// <summary>Whether a decoded tag must match th.</summary>
		internal bool CheckTagOnDecode = true;

		/// <summary>The contents, under the name the key and certificate writers set them by.</summary>
		internal byte[] Bytes
		{
			get { return this.g; }
			set { this.g = value; }
		}

		/// <summary>Whether an optional value is present (written and read).</summary>
		internal bool Present = true;

		/// <summary>Set by derived values while they decode their fields.</summary>
		internal bool E;

		/// <summary>Set by derived values while they decode their fields.</summary>
		internal bool tw;

		/// <summary>The length of the decoded header (tag and length bytes).</summary>
		internal int tk = 0;

		/// <summary>The tag read by the last header.</summary>
		internal int tn = 0;

		/// <summary>The contents length read by the last header.</summary>
		internal int D = 0;

		/// <summary>Whether the length is indefinite (contents end with two zero bytes).</summary>
		internal bool tq = false;

		/// <summary>Whether the header has been read.</summary>
		internal bool N = false;

		/// <summary>Whether the value has been read completely.</summary>
		internal bool a = false;

		public void SetTag(int tag)
		{
			this.th = tag;
		}

		/// <summary>SetTag under the name some callers write.</summary>
		public void G(int tag)
		{
			this.th = tag;
		}

		/// <summary>Whether a decoded tag must match th.</summary>
		public void k(bool check)
		{
			this.CheckTagOnDecode = check;
		}

		/// <summary>Marks an optional value present or absent.</summary>
		public void h(bool present)
		{
			this.Present = present;
		}

		/// <summary>Whether an optional value is present.</summary>
		public bool G()
		{
			return this.Present;
		}

		/// <summary>Takes the tag last decoded as the value's own.</summary>
		public void d()
		{
			this.th = this.tn;
		}

		/// <summary>Reads a whole value from the data; throws when the data ends before it.</summary>
		public void Decode(byte[] data)
		{
			this.x(data, 0);
			if (!this.a)
			{
				throw new HttpOpsException(447, "No more data.");
			}
		}

		/// <summary>Writes the value: the contents under th.</summary>
		public virtual void Encode(BerReader output)
		{
			output.WriteTaggedBytes(this.g, this.th);
		}

		/// <summary>Encode under the name some callers write.</summary>
		public void T(BerReader output)
		{
			this.Encode(output);
		}

		/// <summary>Reads what the data holds of the value from the offset on; returns the offset after it.</summary>
		public virtual int x(byte[] data, int offset)
		{
			if (this.a)
			{
				return offset;
			}
			if (!this.N)
			{
				offset = this.u(data, offset);
				if (!this.N)
				{
					return offset;
				}
				if (!this.tq && this.D == 0)
				{
					this.a = true;
					return offset;
				}
				if (this.CheckTagOnDecode && (this.tn & ~0x20) != (this.th & ~0x20))
				{
					throw new HttpOpsException(222, "ASN type mismatch. Expected: " + this.th + " Found: " + this.tn);
				}
			}
			return this.Decode(data, offset);
		}

		/// <summary>Reads the contents once they have all arrived.</summary>
		protected internal virtual int Decode(byte[] data, int offset)
		{
			if (this.tq)
			{
				throw new HttpOpsException(702, "Not implemented.");
			}
			if (offset + this.D > data.Length)
			{
				return offset;
			}
			this.g = new byte[this.D];
			System.Array.Copy(data, offset, this.g, 0, this.D);
			offset += this.D;
			this.a = true;
			return this.j(data, offset);
		}

		/// <summary>Reads a header (tag and length) at the offset; returns the offset after it, or the offset itself while the data is too short.</summary>
		protected internal int u(byte[] data, int offset)
		{
			if (data.Length - offset < 2)
			{
				return offset;
			}
			this.tn = this.k(data, offset++);
			int header = 1;
			if ((this.tn & 31) == 31)
			{
				throw new HttpOpsException(305, "Unsupported version.");
			}
			int length = this.k(data, offset++);
			header++;
			// Two zero bytes are an end-of-contents marker.
			this.a = (this.tn & ~0x20) == 0 && (length & ~0x20) == 0;
			if (this.a)
			{
				return offset;
			}
			if ((length & 128) != 0)
			{
				length &= 0x7F;
				this.tq = length == 0;
				if (this.tq)
				{
					this.N = true;
					return offset;
				}
				if (length > 4)
				{
					throw new HttpOpsException(446, "Error decoding.");
				}
				if (offset + length > data.Length)
				{
					return offset - 2;
				}
				this.D = 0;
				for (int i = 0; i < length; i++)
				{
					this.D = (this.D << 8) | this.k(data, offset++);
					header++;
				}
			}
			else
			{
				this.D = length;
			}
			this.N = true;
			this.tk = header;
			return offset;
		}

		/// <summary>The byte at the offset, 0 to 255.</summary>
		protected internal int k(byte[] data, int offset)
		{
			return data[offset] & 0xff;
		}

		/// <summary>Steps over the end-of-contents marker of an indefinite length.</summary>
		protected internal int j(byte[] data, int offset)
		{
			if (this.tq)
			{
				if (offset + 1 >= data.Length)
				{
					return offset;
				}
				if (this.k(data, offset) != 0 || this.k(data, offset + 1) != 0)
				{
					throw new HttpOpsException(446, "Error decoding.");
				}
				offset += 2;
			}
			return offset;
		}
	}
}
