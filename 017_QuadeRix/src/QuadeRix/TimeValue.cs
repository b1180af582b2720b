/*
 * Time element that keeps its text in Value and uses tag 23 (UTCTime) or 24 (GeneralizedTime). Tag
 * validation is off, so either tag is accepted on read, and the header's tag is kept after
 * decoding. EncodeToBuffer wraps Encoding.GetBytes and returns the number of bytes written.
 */
using System;
using System.Text;
using System.Runtime.CompilerServices;
using System.Web;
using System.Globalization;

namespace QuadeRix
{
	internal sealed class TimeValue : BerElement
	{
		public TimeValue()
		{
			base.tag = 23;
			this.SetValidateOnRead(false);
		}

		public TimeValue(string value)
		{
			base.tag = 23;
			this.Value = value;
			this.SetValidateOnRead(false);
		}

		/// <summary>
		/// Sets Value to the current UTC time and picks the tag from its length. Thirteen
		/// characters (yyMMddHHmmss plus Z) keep tag 23, and the 15-character form with a
		/// four-digit year takes tag 24.
		/// </summary>
		public void ResolveTagByYear()
		{
			this.Value = TimeValue.FormatCurrentTime();
			if (this.Value.Length == 13)
			{
				base.tag = 23;
				return;
			}
			base.tag = 24;
		}

		private static string FormatCurrentTime()
		{
			string shortForm = DateTime.UtcNow.ToString("yyMMddHHmmss", CultureInfo.InvariantCulture) + "Z";
			string longForm = DateTime.UtcNow.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) + "Z";
			string chosen;
			if (DateTime.UtcNow.Year < 2050)
			{
				chosen = shortForm;
			}
			else
			{
				chosen = longForm;
			}
			return chosen;
		}

		public override void WriteTo(BerCodec encoder)
		{
			encoder.WriteBytesTagged(EncodingHelper.EncodeDefault(this.Value), base.tag);
		}

		protected internal override void OnDecoded()
		{
			this.Value = EncodingHelper.DecodeBytesToText(this.content);
			base.tag = this.headerTag;
		}

		internal string Value = "";

		internal static int EncodeToBuffer<T0>(T0 getBytesEncoder, char[] chars, int charIndex, int charCount, byte[] bytes, int byteIndex, short keyA, char keyB) where T0 : System.Text.Encoding
		{
			int result = getBytesEncoder.GetBytes(chars, charIndex, charCount, bytes, byteIndex);
			return result;
		}

		internal sealed class DefinitionCarrier
		{
			internal SmppClient Definition;

			internal DefinitionCarrier()
			{
			}
		}
	}
}
