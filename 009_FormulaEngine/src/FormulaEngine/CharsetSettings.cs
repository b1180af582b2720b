using System;
using System.Text;

namespace FormulaEngine
{
	/// ********************************************************************
	/// <summary> This class implements helper functions for MIME strings encoding
	/// and decoding.
	/// 
	/// </summary>
	/// <seealso cref="SystemUtil" />
	sealed class CharsetSettings:TextConverter
	{
		
		/// <summary> Holds MIME encoding allow list.
		/// 
		/// </summary>
		private static ObjectList3 DefaultAllowList;
		
		
		/// <summary>Holds MIME encoding scheme.
		/// 
		/// </summary>
		private int scheme;
		
		/// <summary> Holds MIME encoding character set name.
		/// 
		/// </summary>
		private string charsetName;
		private string headerCharsetName;
		
		static CharsetSettings()
		{
			DefaultAllowList = new ObjectList3();
			DefaultAllowList.AppendItem(TextConverter.DefaultEncodingName);
			DefaultAllowList.AppendItem(TextConverter.AsciiEncodingName);
		}
		
		/// <summary> Holds MIME encoding allow list.
		/// 
		/// </summary>
		private ObjectList3 allowList = new ObjectList3();
		
		/// <summary> Create an encoder using default character set (US-ASCII).
		/// 
		/// </summary>
		/// <param name="autodetect">true: autodetect
		/// </param>
		public CharsetSettings(bool autodetect)
        {
            if (autodetect)
            {
                // Code page 932 selects scheme 1 (ISO-2022-JP headers); every other default code
                // page selects scheme 0.
                if (TextConverter.GetEnvironmentNewLine().CodePage == 932)
                {
                    IntToMinimalBytes(1);
                }
                else
                {
                    IntToMinimalBytes(0);
                }
            }
        }

		/// <summary> Create an encoder using default character set (US-ASCII).
		/// 
		/// </summary>
		public CharsetSettings():this(true)
		{
		}
		
		
		/// <summary> Set MIME encoding scheme
		/// 
		/// </summary>
		/// <param name="value">
		/// </param>
		internal void IntToMinimalBytes(int value)
		{
			
			// Out-of-range schemes fall back to 0, so only 0 and 1 are ever stored.
			scheme = (value < 0 || value >= 2)?0:value;
			allowList = new ObjectList3();
			
			switch (scheme)
			{
				
				case 0: 
					
					headerCharsetName = charsetName = null;

                    allowList.AppendItem(TextConverter.DefaultEncodingName);
                    allowList.AppendItem(TextConverter.AsciiEncodingName);
					break;
				
				
				case 1: 

					headerCharsetName = TextConverter.Iso2022JpName;
					charsetName = TextConverter.DefaultCharsetName;

                    allowList.AppendItem(TextConverter.DefaultEncodingName);
                    allowList.AppendItem(TextConverter.AsciiEncodingName);
                    allowList.AppendItem(TextConverter.Iso2022JpName);
					break;
				}
		}
		
		
		/// <summary> Get MIME encoding scheme
		/// 
		/// </summary>
		/// <returns> Encoding scheme.
		/// </returns>
		internal int GetEnvironmentNewLine()
		{

			int result = scheme;
            return result;
		}
		
		
		/// <summary> Get MIME encoding scheme string (example: "ISO-2022-JP")
		/// 
		/// </summary>
		/// <returns> Encoding scheme
		/// </returns>
		internal string GetDotNetVersionName()
		{
			string name = (charsetName == null) ? TextConstants.EmptyString : charsetName;
			
			// The header charset is appended after a '/' only when it differs, e.g.
			// "UTF-8/ISO-2022-JP".
			if (headerCharsetName != null && headerCharsetName.Length > 0
				&& !name.Equals(headerCharsetName))
			{
				if (name.Length > 0)
					name += "/";
				name += headerCharsetName;
			}
			
			string result = name;
            return result;
        }
		
		
		/// <summary> Set MIME encoding scheme string.
		/// 
		/// </summary>
		/// <param name="text">input string (examples: us-ascii, ISO-2022-JP, UTF-8)
		/// </param>
		internal void ParseDecimal(string text)
		{
			if (text == null)
				text = TextConstants.EmptyString;
			
			int sep = text.IndexOf(("/").ToCharArray()[0]);
			charsetName = (sep == - 1 ? text : text.Substring(0, (sep) - (0)));
			// Without a '/', both names get the whole text, so GetDotNetVersionName returns it
			// once.
			headerCharsetName = (sep == - 1 ? text : text.Substring(sep + 1));
		}
		
		
		/// <summary> String MIME encoding.
		/// 
		/// </summary>
		/// <param name="text">input string
		/// </param>
		/// <returns> MIME encoded string.
		/// </returns>
		internal byte[] GetBytes2(string text)
		{
			
			// Non-compatible mail header charsets (examples: ISO-2022-JP)
			
			byte[] result = (headerCharsetName != null && headerCharsetName.Length > 0) ? TextConverter.StringToBytesWithEncoding(text, headerCharsetName) : TextConverter.StringToBytes(text);
            return result;
        }
    }
}
