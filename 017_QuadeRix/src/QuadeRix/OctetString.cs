namespace QuadeRix
{
	/// <summary>
	/// A certificate's name (its issuer or subject): one sequence of relative distinguished names,
	/// which the name writes and reads as it is, with no tag of its own.
	/// </summary>
	internal sealed class OctetString : BerElement
	{
		/// <summary>The name's sequence of relative distinguished names.</summary>
		internal RdnSetCodec q;

		public OctetString()
		{
			this.q = new RdnSetCodec();
			this.tag = 48;
		}

		/// <summary>The sequence of relative distinguished names, as some callers name it.</summary>
		internal RdnSetCodec Inner
		{
			get { return this.q; }
			set { this.q = value; }
		}

		public override void WriteTo(BerCodec encoder)
		{
			this.q.WriteTo(encoder);
		}

		public override int Decode(byte[] buf, int pos)
		{
			pos = this.q.Decode(buf, pos);
			this.finished = this.q.finished;
			this.length = this.q.length;
			this.contentLength = this.q.contentLength;
			return pos;
		}
	}
}
