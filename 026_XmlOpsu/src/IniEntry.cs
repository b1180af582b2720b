using System;

namespace XmlOpsu
{
	/**
	 * Support class for various internal purposes.
	 * Encapsulates attribute name/value pairs into a single 
	 * class instance, with support for type conversion.
	 */

	sealed class IniEntry
	{
		/**
		  Constructs a new instance given text of the form name=value.
		 */

		public IniEntry (string text) : this(text, false) {}

		/**
		  Constructs a new instance given text of the form name=value. If the
		  value is in a quoted form, the outer quotes are removed. If unescape
		  is set, the sequences \r, \n and \t in a quoted value are turned
		  into the matching characters, and a backslash before any other
		  character is dropped.
		 */

		private string name = "";
		private string value = "";

		private bool keyOnly = false;
		private int index = -1;
		private string arrayIndex = "";

		public IniEntry (string text, bool unescape) {
			// Null or empty text leaves the entry with an empty name and value, not key-only, and
			// no array index.
			if (text != null && CryptoProvider.GetStringLength(text, 940, 975) != 0) {

				// Split into name/value. If no "=", the entry holds only a key.

				int ab = StringFinder.IndexOf(text, "=", 709, 700);
				// With no "=", the whole trimmed text is the key and the value stays "".
				if (ab == -1) {
					this.keyOnly = true;
					this.name = AssemblyMetadataAttribute.TrimText(text, 838, 808);
				} else {
					this.name = AssemblyMetadataAttribute.TrimText(ArrayHelper.Substring(text, 0, ab), 1021, 915);
					// When "=" is the last character, as in "a=", the value stays "" instead of
					// taking an empty substring.
					if (ab < CryptoProvider.GetStringLength(text, 914, 1009) - 1) {
						this.value = AssemblyMetadataAttribute.TrimText(ArrayHelper.SubstringFrom(text, ab + 1), 274, 380);
					}

					// Strip off double quotes. A value such as:
					// attrib = "foo", will come out as the string foo.
					// Note that internal quotes, such as: 
					//
					// attrib = "this is a "crazy" value", will be preserved,
					// minus the most outer quotes.
					//

					if (StreamWrapper.StartsWithText(this.value, "\"", 4, 81)) {
						// Only the opening quote is required. A missing closing quote keeps the
						// rest, so "foo becomes foo, and "foo" (length 5, end 4) becomes foo.
						int end = CryptoProvider.GetStringLength(this.value, 574, 605);
						if (NoMoreElementsException.GetCharAt(this.value, end - 1, 940, 916) == '\"') {
							end--;
						}
						this.value = ArrayHelper.Substring(this.value, 1, end);
						// Escapes are handled only in quoted values. Unquoted values are kept as
						// they are.
						if (unescape) {
							CharBuffer buffer = new CharBuffer();
							for (int pos = 0; pos < CryptoProvider.GetStringLength(this.value, 426, 457); pos++) {
								// A backslash in the last position has nothing to escape, so it is
								// copied as it is.
								if (NoMoreElementsException.GetCharAt(this.value, pos, 659, 683) == '\\' && pos + 1 < CryptoProvider.GetStringLength(this.value, 558, 589)) {
									pos++;
									if (NoMoreElementsException.GetCharAt(this.value, pos, 210, 234) == 'r') {
										buffer.Append('\r');
									}
									else if (NoMoreElementsException.GetCharAt(this.value, 
										pos, 174, 150) == 'n') {
										buffer.Append('\n');
									}
									else if (NoMoreElementsException.GetCharAt(this.value, 
										pos, 757, 717) == 't') {
										buffer.Append('\t');
									}
									else {
										// For any other escaped character the backslash is
										// dropped, so \" becomes " and \\ becomes \.
										buffer.Append(NoMoreElementsException.GetCharAt(this.value, 
											pos, 559, 535));
									}
								}
								else {
									buffer.Append(NoMoreElementsException.GetCharAt(this.value, pos, 240, 200));
								}
							}
							this.value = buffer.GetText();
						}
					}
				}

				// If square brackets in name, use as array.
				
				ab = StringFinder.IndexOf(this.name, "[", 620, 533);
				if (ab != -1) {
					// A missing "]" makes the rest of the name the index, so "a[3" gives name a
					// and index 3.
					int pos = ObjectList2.IndexOfText(this.name, "]", ab, 985, 979);
					if (pos < 0) {
						pos = this.name.Length;
					}
					if (pos != ab) {
						this.arrayIndex = ArrayHelper.Substring(this.name, ab + 1, pos);
					}
					// Text after "]" is joined back onto the name, so "a[2]b" gives name ab and
					// index 2.
					this.name = ArrayHelper.Substring(this.name, 0, ab) + (pos == this.name.Length ? "" : ArrayHelper.SubstringFrom(this.name, pos + 1));
				}
			}
		}

		/**
		  Return true if the entry was given as a key without "=" and value.
		 */

		public bool IsKeyOnly () {
			return this.keyOnly;
		}

		/**
		  Return true if two attribute names are (case insensitively) equal.
		 */

		public bool MatchesKey (string key) {
			return ArrayHelper.EqualsIgnoreCase(this.name, key);
		}

		/**
		  Return the name of the attribute as a String.
		 */

		public string GetKey () {
			return this.name;
		}

		/**
		  Return the value of the attribute (value) as a String.
		 */

		public string GetValue () {
			return this.value;
		}

		/**
		  Return the value of the attribute (value) as a String.
		 */

		public string GetRawValue () {
			return this.value;
		}


		/**
		  Return the value of the attribute converted to boolean.
		 */

		public bool AsBool () {
			
			string a = AssemblyMetadataAttribute.TrimText(WideKeyCipher.NormalizeName(this.value, 48, 91), 933, 971);

		    bool result;
			// Only these six words are accepted. Any other value throws error 202 with the key and
			// the untrimmed value.
			if (HmacSha1.StringsEqual(a, "1", 211, 153) || HmacSha1.StringsEqual(a, "yes", 27, 81) || HmacSha1.StringsEqual(a, "true", 957, 1015)) {
				result = true;
			}
			else if (HmacSha1.StringsEqual(a, "0", 19, 89) || HmacSha1.StringsEqual(a, "no", 345, 275) || HmacSha1.StringsEqual(a, "false", 664, 722)) {
				result = false;
			}
			else {
				throw new AsnDecodeException(202, "Error parsing boolean value \"" + this.name + "\": [" + this.value + "]");
			}

			return result;
		}

		/**
		  Return the value of the attribute converted to int.
		 */

		public int AsInt () {

			string a = AssemblyMetadataAttribute.TrimText(WideKeyCipher.NormalizeName(this.value, 737, 650), 396, 482);

			int result;
			try {
				if (StreamWrapper.StartsWithText(a, "0x", 292, 369)) {
					// The "0x" prefix is removed before hex parsing.
					result = (int)ArrayHelper.ParseHex(ArrayHelper.SubstringFrom(a, 2));
				}
				else {
					result = Asn1Envelope.ParseInt(a, 914, 908);
				}
			}catch (Exception){
				throw new AsnDecodeException(202, "Error parsing integer value \"" + this.name + "\": [" + this.value + "]");
			}

			return result;
		}

		/**
		  Return the value of the attribute converted to long.
		 */

		public long AsLong () {

			string a = AssemblyMetadataAttribute.TrimText(WideKeyCipher.NormalizeName(this.value, 682, 705), 251, 149);

			long result;
			try {
				if (StreamWrapper.StartsWithText(a, "0x", 134, 211)) {
					result = ArrayHelper.ParseHexLong(ArrayHelper.SubstringFrom(a, 2));
				}
				else {
					result = NamespaceDeclaration.ParseInt64(a, 28, 76);
				}
			}catch (Exception){
				throw new AsnDecodeException(202, "Error parsing long value \"" + this.name + "\": [" + this.value + "]");
			}

			return result;
		}
	}
} // End namespace
