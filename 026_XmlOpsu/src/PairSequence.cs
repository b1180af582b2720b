/*
 * Encodes and decodes a composite element (base.x is 48) of two HttpSettingsBase fields, First
 * then Second. Decode passes First's ending offset to Second and returns without calling k when
 * either field's io is false.
 */
namespace XmlOpsu 
{
	internal sealed class PairSequence : AsnElement 
	{
		internal HttpSettingsBase First = new HttpSettingsBase();
		internal HttpSettingsBase Second = new HttpSettingsBase();
		public PairSequence() { base.x = 48; }
		public override void Encode(Asn1Writer writer) 
		{
			Asn1Writer content = new Asn1Writer();
			this.First.Encode(content);
			this.Second.Encode(content);
			content.f(base.x);
			writer.I(content.we());
		}
		protected internal override int Decode(byte[] data, int offset) 
		{
			offset = this.First.P(data, offset);
			int result;
			bool ok = this.First.io;
			if (!ok) { result = offset; }
			else 
			{
				offset = this.Second.P(data, offset);
				ok = this.Second.io;
				if (!ok) { result = offset; }
				else 
				{
					offset = this.k(data, offset);
					result = offset;
				}
			}
			return result;
		}
	}
}
