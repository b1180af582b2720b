using System;
using System.Web;

namespace shared30l
{
	/// <summary>
	/// Allows common access to key/value pairs
	/// </summary>
	internal sealed class HeaderAttribute
	{
		private const int StateName = 0;
		private const int StateValue = 1;

		private static string ExtractToken ( char[] chars, int start, int end, bool trim, bool unquote )
		{
			string result;
			if ( trim )
			{
				// Trimming skips characters of a class at both ends; the end bound stays at or
				// above start, so the token is never negative in length.
				while ( start < chars.Length && Pkcs12Importer.MatchCharClass ( chars [ start ], 944, 969 ) )
				{
					start++;
				}
				while ( end > start && Pkcs12Importer.MatchCharClass ( chars [ end - 1 ], 960, 953 ) )
				{
					end--;
				}
			}
			if ( unquote )
			{
				// Only one quote is removed at each end, and each end is checked on its own, so an
				// unbalanced quote at one end is still stripped.
				if ( start < end &&
					chars [ start ] == '"' )
				{
					start++;
				}
				if ( start < end &&
					chars [ end - 1 ] == '"' )
				{
					end--;
				}
			}
			result = new string ( chars, start, end - start );
			return result;
		}

		/// <summary>
		/// Parse an extension/parameter string into a list
		/// </summary>
		/// <param name="text">A string extension/parameter string</param>
		/// <returns>List of extensions/parameters</returns>
		public static StringList ParseAttributes ( string text )
		{
			StringList result = HeaderAttribute.ParseAttributesWithSeparator ( text, ';' );
			return result;
		}

		/// <summary>
		/// Parse an extension/parameter string into a list
		/// </summary>
		/// <param name="text">A string extension/parameter string</param>
		/// <param name="separator">A char parameter delimiter</param>
		/// <returns>List of extensions/parameters</returns>
		public static StringList ParseAttributesWithSeparator ( string text, char separator )
		{
			StringList list = new StringList();
			int state = 0;
			int start = 0;
			int position = 0;
			string name = "";
			string value = "";
			bool inQuotes = false;
			char[] chars = new char [ 0 ];
			char current;
			int index;
			HeaderAttribute attribute;
			int part, inner;
			HeaderAttribute candidate;
			int firstQuote, secondQuote;
			string charset, language;
			byte[] encoded;
			ByteBuffer buffer;
			byte currentByte;
			StringList result;
			if ( text != null && StringChecks.e ( text, 72, 43 ) > 0 )
			{
				chars = FeedOptions.ToChars ( text, 591, 556 );
			}
			start = position = 0;
			for ( ;position < chars.Length ; position++ )
			{
				current = chars [ position ];
				switch ( state )
				{
				case StateName:
					if ( current == '=' )
					{
						// Names are trimmed but never unquoted; values are both trimmed and
						// unquoted.
						name = HeaderAttribute.ExtractToken ( chars, start, position, true, false );
						start = position + 1;
						state = StateValue;
					}
					break;

				case StateValue:
					if ( current == '\"' )
					{
						// Separators inside double quotes do not end a value, so a quoted value
						// may contain the separator.
						inQuotes = !inQuotes;
					}
					else if ( current == separator && !inQuotes )
					{
						value = HeaderAttribute.ExtractToken ( chars, start, position, true, true );
						list.r ( new HeaderAttribute ( name, value ) );
						// Skip separator
						start = position + 1;
						state = StateName;
					}
					break;
				}
			}
			// The last value has no separator after it, so it is stored here once the loop ends; a
			// trailing name with no '=' is dropped.
			if ( state == StateValue )
			{
				value = HeaderAttribute.ExtractToken ( chars, start, position, true, true );
				list.r ( new HeaderAttribute ( name, value ) );
			}
			for ( index = 0 ; index < list.nU() ; index++ )
			{
				attribute = ( HeaderAttribute ) list.y ( index );
				// A name containing "*0*" marks the first part of a value split across several
				// parameters, such as "title*0*", "title*1*" and so on.
				if ( StringChecks.p ( attribute.GetName(), "*0*", 601, 573 ) )
				{
					name = attribute.GetName();
					// The last three characters, "*0*", are removed to leave the base name.
					name = AttributeNameMatcher.o ( name, 0, StringChecks.e ( name, 33, 66 ) - 3 );
					value = attribute.GetValue();
					for ( part = 1, inner = 0 ;inner < list.nU() ; inner++ )
					{
						candidate = ( HeaderAttribute ) list.y ( inner );
						// Parts are joined in numeric order; after each match part increases and the
						// scan starts again from the top.
						if ( candidate.MatchesName ( ObjectConcatenator.ConcatObjects ( new object [ 4 ]{name,"*",part,"*"}, 24, 110 ) ) )
						{
							value = CryptoParameters.ConcatStrings ( value, candidate.GetValue(), 28, 3 );
							AttributeCollection.M ( list, ( object ) inner, 741, 683 );
							// Removing an earlier entry shifts the outer item down by one, so
							// index is corrected to keep pointing at the same attribute.
							if ( inner < index )
							{
								index--;
							}
							part++;
							inner = -1;
						}
					}
					// The joined value has the form charset'language'data, so "utf-8'en'a%20b"
					// gives charset "utf-8", language "en" and data "a%20b".
					firstQuote = CharSearch.Y ( value, '\'', 0, 439, 448 );
					secondQuote = CharSearch.Y ( value, '\'', firstQuote + 1, 149, 226 );
					charset = AttributeNameMatcher.o ( value, 0, firstQuote );
					language = AttributeNameMatcher.o ( value, firstQuote + 1, secondQuote );
					encoded = ArraySlicer.rC ( AttributeNameMatcher.rm ( value, secondQuote + 1 ) );
					buffer = new ByteBuffer();
					buffer.WithEncoding ( charset );
					for ( firstQuote = 0 ;firstQuote < encoded.Length ; )
					{
						currentByte = encoded [ firstQuote++ ];
						// A '%' is followed by two characters that give one byte, so "%20" becomes
						// a single byte and the position moves past both.
						if ( currentByte == '%' )
						{
							currentByte = ContentCodec.l ( encoded, firstQuote );
							firstQuote += 2;
						}
						// Bytes are collected and decoded with the declared charset only at the
						// end, so multi-byte characters split across escapes are rebuilt
						// correctly.
						buffer.AppendInt ( ( int ) currentByte );
					}
					attribute.SetName ( name );
					attribute.SetValue ( buffer.ToEncodedText() );
				}
			}
			result = list;
			return result;
		}

		/// <summary>
		/// Check if parameter is in set
		/// </summary>
		/// <param name="list">A parameter list</param>
		/// <param name="name">A string parameter name</param>
		/// <returns>True if the parameter is found in the set</returns>
		public static bool ContainsName ( StringList list, string name )
		{
			int index = 0;
			bool found = false;
			for ( ;index < list.nU() ; index++ )
			{
				HeaderAttribute attribute = ( HeaderAttribute ) list.y ( index );
				if ( attribute.MatchesName ( name ) )
				{
					found = true;
					break;
				}
			}
			return found;
		}

		/// <summary>
		/// Grabs a parameter's value
		/// </summary>
		/// <param name="list">A parameter list</param>
		/// <param name="name">A string parameter name</param>
		/// <returns>String value of the parameter</returns>
		public static string GetValueByName ( StringList list, string name )
		{
			int index = 0;
			// An empty string is returned when no name matches, so a missing parameter cannot be
			// told apart from an empty value.
			string found = "";
			for ( ;index < list.nU() ; index++ )
			{
				HeaderAttribute attribute = ( HeaderAttribute ) list.y ( index ); bool matches = attribute.MatchesName ( name );
				if ( matches )
				{
					found = attribute.GetValue();
					break;
				}
			}
			return found;
		}
		private string attributeName = "";
		private string attributeValue = "";

		/// <summary>
		/// Instantiate the ParameterItem object
		/// </summary>
		/// <param name="name">A string name</param>
		/// <param name="value">A string value</param>
		public HeaderAttribute ( string name, string value )
		{
			attributeName = name;
			attributeValue = value;
		}

		/// <summary>
		/// Set the parameter name
		/// </summary>
		/// <param name="name">A string name</param>
		public void SetName ( string name )
		{
			attributeName = name;
		}

		/// <summary>
		/// Gets the parameter name
		/// </summary>
		/// <returns>The parameter name</returns>
		public string GetName()
		{
			string result = attributeName;
			return result;
		}

		/// <summary>
		/// Sets the parameter value
		/// </summary>
		/// <param name="value">A string value</param>
		public void SetValue ( string value )
		{
			attributeValue = value;
		}

		/// <summary>
		/// Gets the parameter value
		/// </summary>
		/// <returns>The parameter value</returns>
		public string GetValue()
		{
			string result = attributeValue;
			return result;
		}

		/// <summary>
		/// Compares the parameter name with the input and returns whether they match.
		/// </summary>
		/// <param name="name">A string extension name</param>
		/// <returns>True if the parameter name and input strings match</returns>
		public bool MatchesName ( string name )
		{
			bool result = AttributeNameMatcher.rr ( name, attributeName );
			return result;
		}

		/// <summary>
		/// Retrieves the ParameterItem in string format ( "name=value" )
		/// </summary>
		/// <returns>String of name=value.</returns>
		public override string ToString()
		{
			// The value is always quoted on output, and any quotes already inside it are not
			// escaped.
			string result = attributeName + "=\"" + attributeValue + "\"";
			return result;
		}

		internal static Delegate CombineDelegates ( Delegate first, Delegate second, int key1, int key2 )
		{
			return Delegate.Combine ( first, second );
		}
	}
}
