namespace HttpOpsl
{
	/// <summary>
	/// A BER INTEGER small enough for an int (versions and counts), its value in b.
	/// </summary>
	internal class AsnVersion : AsnElement
	{
		/// <summary>The value.</summary>
		internal int b;

		public AsnVersion()
		{
			this.th = 2;
		}

		/// <summary>The value, under the name the key and certificate writers set it by.</summary>
		internal int Value
		{
			get { return this.b; }
			set { this.b = value; }
		}

		public override void Encode(BerReader output)
		{
			output.WriteIntegerValue(this.b, this.th);
		}

		public override int x(byte[] data, int offset)
		{
			bool complete = this.a;
			offset = base.x(data, offset);
			if (this.a && !complete)
			{
				// Up to four content bytes, sign-extended from the first.
				if (this.D > 4)
				{
					throw new HttpOpsException(446, "Error decoding.");
				}
				this.b = this.D > 0 && (this.g[0] & 0x80) != 0 ? -1 : 0;
				for (int i = 0; i < this.D; i++)
				{
					this.b = (this.b << 8) | (this.g[i] & 0xff);
				}
			}
			return offset;
		}
	}
}
