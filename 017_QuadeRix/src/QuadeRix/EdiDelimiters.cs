/*
 * Stores the six delimiter characters of an interchange, using '\0' to mean unset, and answers
 * whether a given character is one of them. Three slots live in a CharSet2 instance, two in
 * private fields and one, Separator, comes from EdiNodeBase, so getter names do not match the
 * CharSet2 field names: CloseChar is the component separator, EscapeChar the segment terminator,
 * and OpenChar the SetReleaseChar value read back by GetLookupText. ParseString writes text with a
 * marker before each delimiter, and CopyFrom gives another instance the same values.
 */
using System.Security;
using MelmeTro;

namespace QuadeRix {
	/// <summary>Holds the delimiter characters of an interchange.</summary>
	/// <remarks>A 0 value means it has not been set.</remarks>
	internal sealed class EdiDelimiters : EdiNodeBase {
		private char elementSeparator;

		private char repetitionSeparator;

		/// <summary>
		/// This instance is only ever changed through its fields and is never replaced.
		/// </summary>
		private ResultSinkBase.CharSet2 charSet = new ResultSinkBase.CharSet2();

		/// <summary>
		/// Every slot starts at '\0', so IsEmpty is true until a setter stores a non-zero char;
		/// Reset returns the object to this same state.
		/// </summary>
		public EdiDelimiters() {
			charSet.OpenChar = '\0';
			charSet.CloseChar = '\0';
			elementSeparator = '\0';
			charSet.EscapeChar = '\0';
			repetitionSeparator = '\0';
			Separator = '\0';
		}

		/// <method>Reset</method>
		public void Reset() {
			charSet.OpenChar = '\0';
			charSet.CloseChar = '\0';
			elementSeparator = '\0';
			charSet.EscapeChar = '\0';
			repetitionSeparator = '\0';
			Separator = '\0';
		}

		public char GetRepetitionSeparator() {
			return repetitionSeparator;
		}

		public void SetRepetitionSeparator(char value) {
			repetitionSeparator = value;
		}

		public char GetSegmentTerminator() {
			return charSet.EscapeChar;
		}

		public void SetSegmentTerminator(char value) {
			charSet.EscapeChar = value;
		}

		public char GetElementSeparator() {
			return elementSeparator;
		}

		public void SetElementSeparator(char value) {
			elementSeparator = value;
		}

		public char GetComponentSeparator() {
			return charSet.CloseChar;
		}

		public void SetComponentSeparator(char value) {
			charSet.CloseChar = value;
		}

		public char GetLookupText() {
			return charSet.OpenChar;
		}

		public void SetReleaseChar(char value) {
			charSet.OpenChar = value;
		}

		/// <return>char the sub separator; if not set, the component separator</return>
		public char GetSubSeparator() {
			// Falls back to the component separator while Separator is 0: with ':' as component
			// separator and no sub separator set, ':' is returned.
			return Separator == 0 ? GetComponentSeparator() : Separator;
		}

		public void SetSubSeparator(char value) {
			Separator = value;
		}

		/// <summary>
		/// Element and repetition separators are not checked here; IsDelimiterOrSpecial adds the
		/// element separator. Because unset slots hold 0, a '\0' argument matches any unset
		/// delimiter.
		/// </summary>
		public bool IsSpecial(char value) {
			return IsRecordEnd(value) || value == GetComponentSeparator() || value == GetSegmentTerminator() || value == GetSubSeparator();
		}

		/// <method>isEmpty</method>
		/// <return>bool If no delimiters are defined returns true, else false.</return>
		public bool IsEmpty() {
			return charSet.OpenChar == 0 && charSet.CloseChar == 0 && elementSeparator == 0 && charSet.EscapeChar == 0 && repetitionSeparator == 0 && Separator == 0;
		}

		/// <return>bool if both chars are the component separator, then return true else false.</return>
		public bool BothAreComponentSeparators(char first, char second) {
			// With the component separator unset, two '\0' chars return true.
			return first == GetComponentSeparator() && second == GetComponentSeparator();
		}

		public bool IsDelimiterOrSpecial(char value) {
			return IsElementSeparator(value) || IsSpecial(value);
		}

		/// <desc>When no terminator is set, a carriage return or a line feed ends the record.</desc>
		public bool IsRecordEnd(char value) {
			// The check is against the char stored by SetReleaseChar; only while that is 0 do '\r'
			// and '\n' count, so setting it turns line breaks into ordinary data.
			return value == GetLookupText() || (GetLookupText() == 0 && (value == '\r' || value == '\n'));
		}

		public bool IsRepetition(char value) {
			return value == GetRepetitionSeparator();
		}

		public bool IsElementSeparator(char value) {
			return value == GetElementSeparator();
		}

		public bool IsAnyDelimiter(char value) {
			// Compares against GetLookupText directly rather than calling IsRecordEnd, so the
			// CR/LF fallback does not apply here.
			return value == GetLookupText() || value == GetComponentSeparator() || value == GetSegmentTerminator() || value == GetRepetitionSeparator() || value == GetElementSeparator() || value == GetSubSeparator();
		}

		/// <desc>Writes the text to the output, placing the release character before each delimiter.</desc>
		public void ParseString(string text, TextBuffer2 output) {
			// A null text writes nothing and does not throw, even when the repetition separator is
			// unset.
			if (text == null) {
				return;
			}
			// The bound comes from EncodeStream.GetStringLength and is evaluated again on each
			// pass.
			for (int index = 0; index < EncodeStream.GetStringLength<string>(text, 64, 119); index++) {
				char current = DotStuffedReader.CharAt<string>(text, index, 'ͬ', 892);
				if (this.IsAnyDelimiter(current)) {
					// The check runs only when a delimiter is met, so text without delimiters
					// passes even with no repetition separator; when it throws, the chars before
					// the delimiter are already in output.
					if (this.GetRepetitionSeparator() == '\0') {
						throw new ConnectionException(1099, "The Release Character has not been set or this standard does not support it.");
					}
					// The marker is the repetition separator: with '*' as element separator and
					// '^' as repetition separator, '*' is written as "^*" and '^' itself as "^^".
					output.Append(this.GetRepetitionSeparator());
				}
				output.Append(current);
			}
		}

		public void CopyFrom(EdiDelimiters other) {
			// The base part is copied first, then all six slots, so the target ends with exactly
			// the source's delimiters, unset zeros included.
			base.CopyFrom(other);
			charSet.OpenChar = other.charSet.OpenChar;
			charSet.CloseChar = other.charSet.CloseChar;
			elementSeparator = other.elementSeparator;
			charSet.EscapeChar = other.charSet.EscapeChar;
			repetitionSeparator = other.repetitionSeparator;
			Separator = other.Separator;
		}
	} // class.EdiDelimiters

} // namespace.QuadeRix
