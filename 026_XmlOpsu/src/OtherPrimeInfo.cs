/*
 * Encodes and decodes a composite element (base.x is 48) of three ErrorFormatter fields, Prime,
 * Exponent and Coefficient, always in that order. OtherPrimeInfoList's CreateElement returns new
 * instances of this type, and its Encode rejects items of any other type.
 */
namespace XmlOpsu 
{
	internal sealed class OtherPrimeInfo : AsnElement 
	{
		internal ErrorFormatter Prime = new ErrorFormatter();
		internal ErrorFormatter Exponent = new ErrorFormatter();
		internal ErrorFormatter Coefficient = new ErrorFormatter();
		public OtherPrimeInfo() { base.x = 48; }
		public override void Encode(Asn1Writer writer) 
		{
			Asn1Writer content = new Asn1Writer();
			this.Prime.Encode(content);
			this.Exponent.Encode(content);
			Coefficient.Encode(content);
			content.f(base.x);
			writer.I(content.we());
		}
		protected internal override int Decode(byte[] data, int offset) 
		{
			// Decode returns at the first field whose io is false. So a failed Exponent leaves
			// Coefficient unread and k uncalled.
			offset = this.Prime.P(data, offset);
			int result;
			bool ok = this.Prime.io;
			if (!ok) { result = offset; }
			else 
			{
				offset = this.Exponent.P(data, offset);
				ok = this.Exponent.io;
				if (!ok) { result = offset; }
				else 
				{
					offset = Coefficient.P(data, offset);
					ok = Coefficient.io;
					if (!ok) { result = offset; }
					else 
					{
						offset = this.k(data, offset);
						result = offset;
					}
				}
			}
			return result;
		}
	}
}
