using System.Text;

namespace HttpOpsl
{
	/// <summary>
	/// A BER OBJECT IDENTIFIER (tag 6), its dotted text in h.
	/// </summary>
	internal class CharBuffer : AsnElement
	{
		/// <summary>The identifier as dotted text.</summary>
		internal new string h = "";

		public CharBuffer()
		{
			this.th = 6;
		}

		/// <summary>The identifier, under the name the certificate writers set it by.</summary>
		internal string Id
		{
			get { return this.h; }
			set { this.h = value; }
		}

		/// <summary>Called before the value is read again.</summary>
		protected internal virtual void OnReset()
		{
		}

		public override void Encode(BerReader output)
		{
			output.WriteOid(this.h);
		}

		public override int x(byte[] data, int offset)
		{
			bool complete = this.a;
			offset = base.x(data, offset);
			if (this.a && !complete)
			{
				StringBuilder text = new StringBuilder();
				long arc = 0;
				for (int i = 0; i < this.g.Length; i++)
				{
					arc = (arc << 7) | (long)(this.g[i] & 0x7F);
					if ((this.g[i] & 0x80) == 0)
					{
						if (text.Length == 0)
						{
							long first = arc < 80 ? arc / 40 : 2;
							text.Append(first).Append('.').Append(arc - 40 * first);
						}
						else
						{
							text.Append('.').Append(arc);
						}
						arc = 0;
					}
				}
				this.h = text.ToString();
			}
			return offset;
		}
	}
}
