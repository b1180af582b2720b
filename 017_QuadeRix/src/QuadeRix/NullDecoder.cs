/*
 * NULL element (tag 5), written as an empty tag.
 */
using System.Runtime.CompilerServices;

namespace QuadeRix
{
	internal sealed class NullDecoder : BerElement
	{
		public NullDecoder()
		{
			this.tag = 5;
		}

		public override void WriteTo(BerCodec encoder)
		{
			encoder.WriteEmptyTag(this.tag);
		}

		/// <summary>
		/// Decode finishes a zero-length NULL before this runs, so reaching here with a nonzero
		/// length throws.
		/// </summary>
		protected internal override int DecodeContent(byte[] buf, int pos)
		{
			int result;
			if (this.contentLength != 0)
			{
				throw new ConnectionException(446, "Error decoding: malformed NULL.");
			}
			result = pos;
			return result;
		}
	}
}
