/*
 * INTEGER element (tag 2) that keeps its value in IntegerValue, writes it through the codec and
 * rebuilds it from up to four content bytes after decoding.
 */
using System.Runtime.CompilerServices;

namespace QuadeRix
{
	internal class IntegerDecoder : BerElement
	{
		public IntegerDecoder()
		{
			this.tag = 2;
		}

		public override void WriteTo(BerCodec encoder)
		{
			encoder.WriteIntegerWithTag(this.IntegerValue, this.tag);
		}

		/// <summary>
		/// Starts from -1 when the top bit of the first byte is set, so shifting the bytes in
		/// sign-extends the value. Example: FF 7F gives -129. Content longer than four bytes throws
		/// code 446.
		/// </summary>
		protected internal override void OnDecoded()
		{
			int index;
			if (this.contentLength <= 4)
			{
				this.IntegerValue = (((this.content[0] & 128) != 0) ? -1 : 0);
				for (index = 0; index < this.contentLength; index++)
				{
					this.IntegerValue = (this.IntegerValue << 8 | ((int)this.content[index] & 255));
				}
				return;
			}
			throw new ConnectionException(446, "Error decoding.");
		}

		internal int IntegerValue;

		/// <summary>IntegerValue, as some callers name it.</summary>
		internal int y
		{
			get { return this.IntegerValue; }
			set { this.IntegerValue = value; }
		}

		private const int MaxLength = 4;

		/// <summary>Whether the value is present and written (SetLengthKnown), as some callers name it.</summary>
		internal void H(bool present)
		{
			SetLengthKnown(present);
		}
	}
}
