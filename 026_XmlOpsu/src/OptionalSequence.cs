/*
 * Encodes and decodes a composite element (base.x is 48) of Version, an optional Body and Trailer.
 * Whether Body is present is decided once per instance by DetectBody. It compares what N gives at
 * the current offset with 1, the same value the constructor passes to Body.A. Encode writes Body
 * only when Body.wN() is true. SequenceOfBlocks creates instances of this type.
 */
using System;

namespace XmlOpsu 
{
	internal sealed class OptionalSequence : AsnElement 
	{
		internal Asn1Identifier Version = new Asn1Identifier();
		internal AsnElement Body = new AsnElement();
		internal EncodableCrypto Trailer = new EncodableCrypto();
		private bool bodyDetected = false;
		public OptionalSequence() { base.x = 48; Body.A(1); }
		public override void Encode(Asn1Writer writer) 
		{
			Asn1Writer content = new Asn1Writer();
			Version.Encode(content);
			bool absent = !Body.wN();
			if (!absent) { Body.Encode(content); }
			Trailer.Encode(content);
			content.f(base.x);
			writer.I(content.we());
		}
		protected internal override int Decode(byte[] data, int offset) 
		{
			offset = Version.P(data, offset);
			int result;
			bool check = Version.io;
			if (!check) { result = offset; }
			else 
			{
				check = bodyDetected;
				if (!check) 
				{
					check = offset < data.Length;
					// When Version ends at data.Length, that offset is returned directly. Body is
					// not examined, Trailer is not read and k is not called.
					if (!check) { return offset; }
					this.DetectBody(data, offset);
				}
				check = !Body.wN();
				if (!check) { offset = Body.P(data, offset); }
				offset = Trailer.P(data, offset);
				check = Trailer.io;
				if (!check) { result = offset; }
				else 
				{
					offset = this.k(data, offset);
					result = offset;
				}
			}
			return result;
		}
		/// <summary>
		/// Unlike the padding check in ExtendedSequence, this sets Body's flag both ways, so a
		/// non-matching value explicitly marks Body absent.
		/// </summary>
		private void DetectBody(byte[] data, int offset) 
		{
			bool otherTag = !(this.N(data, offset) == 1);
			if (!otherTag) { Body.f(true); }
			else { Body.f(false); }
			bodyDetected = true;
		}
		internal static System.Type GetRuntimeType
			(System.RuntimeTypeHandle handle, int key1, int key2) 
		{
			return System.Type.GetTypeFromHandle(handle);
		}
	}
}
