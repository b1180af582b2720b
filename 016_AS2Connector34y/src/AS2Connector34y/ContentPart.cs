/*
 * Holds a text value, a byte array and a flag kept in a DateAdjuster.AdjustSettings instance. The
 * constructor sets all three, getters read them back, and SetData replaces the bytes.
 */
using System;
using System.Collections;

namespace AS2Connector34y
{
	internal sealed class ContentPart : EdiNodeBase
	{
		private string text;

		private byte[] data;

		private DateAdjuster.AdjustSettings settings;

		public ContentPart(string l, byte[] z, bool ae)
		{
			// The defaults set here are overwritten by the constructor arguments a few lines
			// later.
			this.settings = new DateAdjuster.AdjustSettings();
			this.text = "";
			this.data = new byte[0];
			this.settings.M = false;
			this.text = l;
			this.data = z;
			this.settings.M = ae;
		}

		public string GetText()
		{
			return this.text;
		}

		public byte[] GetData()
		{
			return this.data;
		}

		public bool GetFlag()
		{
			return this.settings.M;
		}

		public void SetData(byte[] l)
		{
			this.data = CertificateCodec.CopyBytes(l);
		}

		public override object Clone()
		{
			// The clone is shallow, so it refers to the same byte array as the original until
			// SetData is called on one of them.
			return MemberwiseClone();
		}

		internal static int ParseInt<T0>(T0 l, char z, char ae) where T0 : class
		{
			// A T0 that is not a string fails the cast, and a null argument gives 0.
			return Convert.ToInt32((string)(object)l);
		}

		internal sealed class HeaderTable
		{
			internal HeaderEntry Primary;

			internal HeaderEntry Secondary;

			internal Hashtable Entries;
		}
	}
}
