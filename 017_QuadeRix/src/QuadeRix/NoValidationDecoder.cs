/*
 * Element that accepts any tag on read because validation is off, and takes the tag found in the
 * header once it is decoded.
 */
using System.Runtime.CompilerServices;

namespace QuadeRix
{
	internal sealed class NoValidationDecoder : BerElement
	{
		public NoValidationDecoder()
		{
			this.validateOnRead = false;
		}

		/// <summary>The tag, as some callers name it.</summary>
		internal int q
		{
			get { return this.tag; }
			set { this.tag = value; }
		}

		protected internal override void OnDecoded()
		{
			this.CopyTagFromInput();
		}
	}
}
