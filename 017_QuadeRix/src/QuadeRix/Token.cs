using System;

namespace QuadeRix {
    /// <summary>
    /// Represents a simple expression element, such as a column name, function, table name, or operator.
    /// </summary>
    public class Token
    {
        /// <summary>Gets the empty token.</summary>
        public static Token Empty = new Token("", ConnectionState2.State0);
        /// <summary>Gets the null value token.</summary>
        public static Token Null = new Token("NULL", ConnectionState2.State7);
        /// <summary>Gets the parameter placeholder token.</summary>
        public static Token Placeholder = new Token("?", ConnectionState2.State0);
        /// <summary>Gets the expression left-brace token.</summary>
        public static Token OpenBrace = new Token("{", ConnectionState2.State0);
        /// <summary>Gets the expression right-brace token.</summary>
        public static Token CloseBrace = new Token("}", ConnectionState2.State0);
        /// <summary>Gets the type of the expression token.</summary>
        public ConnectionState2 Kind;
        /// <summary>Gets the text value of the expression token.</summary>
        public String Text;
        /// <summary>Gets the value indicating whether the expression token is a literal constant.</summary>
        public Boolean Quoted;

        /// <summary>Initializes a new instance of the <see cref="Token"/> class.</summary>
        /// <param name="value">The text value of the token.</param>
        /// <param name="type">The type of the token.</param>
        public Token(String value, ConnectionState2 type) : this(value, false, type) { }

        /// <summary>Initializes a new instance of the <see cref="Token"/> class.</summary>
        /// <param name="value">The text value of the token.</param>
        /// <param name="isLiteral">Determines whether the token is a literal constant.</param>
        /// <param name="type">The type of the token.</param>
        public Token(String value, Boolean isLiteral, ConnectionState2 type) {
            Kind = type;
            Text = value;
            Quoted = isLiteral;
        }

        /// <summary>Determines if the token is the empty token.</summary>
        /// <seealso cref="Empty"/>
        /// <returns>True if the token equals the empty token; otherwise False.</returns>
        public bool IsEmpty() {
            // Because Equals ignores Quoted, any token with empty text and the same kind as Empty
            // counts as empty, including a quoted empty literal.
            bool result = ConnectionFacade5.ValuesEqual<object, object>(this, Empty, 261, 348);
            return result;
        }

        /// <summary>Returns the value of the token.</summary>
        /// <returns>The value of the token.</returns>
        public override string ToString() {
            object result = Text;
            return (string)result;
        }

        /// <summary>Compares an unquoted identifier token to the specified value, ignoring case.</summary>
        /// <param name="value">The value to compare.</param>
        /// <returns>True if the token's value matches the supplied value; otherwise False.</returns>
        public Boolean MatchesIdentifier(String value) {
            // Only tokens of this kind that are not literals can match, so the quoted string
            // 'name' never matches the identifier name.
            if (Kind != ConnectionState2.State0) return false;
            if (Quoted) return false;
            return TextCodec.EqualsIgnoreCase(Text, value);
        }

        /// <summary>Compares an unquoted keyword or operator token to the specified value, ignoring case.</summary>
        /// <param name="value">The value to compare.</param>
        /// <returns>True if the token matches the specified value; otherwise False.</returns>
        public Boolean MatchesKeyword(String value) {
            // Keyword matching uses a separate kind, so an identifier that happens to spell a
            // keyword is not taken for that keyword.
            if (Kind != ConnectionState2.State5) return false;
            if (Quoted) return false;
            return TextCodec.EqualsIgnoreCase(Text, value);
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>A hash code for the current <see cref="T:System.Object" />.</returns>
        public override int GetHashCode() {
            int hash = 7;
            // Kind and Text both feed the hash, so a token's hash changes if either field is
            // reassigned after it is placed in a hashed collection.
            hash = 97 * hash + MelmeTro.help.mft.pg_RSBbreak_rst.ComputeHash<object>(Kind, 'ǝ', 462);
            hash = 97 * hash + MelmeTro.help.mft.pg_RSBbreak_rst.ComputeHash<object>(TransferEventsBase.EncodeValue<string>(Text, 'Ǆ', 479), 'Ɩ', 389);
            return hash;
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <returns>
        /// true if the specified object  is equal to the current object; otherwise, false.
        /// </returns>
        /// <param name="obj">The object to compare with the current object. </param><filterpriority>2</filterpriority>
        public override bool Equals(object obj) {
            if (obj is Token) {
                Token expressionToken = (Token) obj;
                // Text is compared ignoring case and Kind must match exactly; Quoted takes no
                // part, so a literal and an identifier with the same text and kind are equal.
                return (TextCodec.EqualsIgnoreCase(Text, expressionToken.Text) && expressionToken.Kind == Kind);
            } else if (obj is string) {
                // A token is equal to a plain string with the same text ignoring case, whatever
                // its kind. This is what lets callers test a token against "(", "," or "WHERE"
                // directly.
                string exprStr = (string)obj;
                return TextCodec.EqualsIgnoreCase(Text, exprStr);
            }

            return false;
        }

        /// <summary>Determines if the token is a parameter placeholder or a named parameter.</summary>
        /// <returns>True if the token is a parameter; otherwise False.</returns>
        public bool IsParameter() {
            // A token is a parameter if it equals the "?" placeholder, or if it is an
            // unquoted-kind token whose text passes the "@" check.
            return ConnectionFacade5.ValuesEqual<object, object>(this, Placeholder, 827, 866) || Kind == ConnectionState2.State0 && TextHelper2.Matches<string, string>(Text, "@", 939, 915);
        }

        /// <summary>Returns the text of the token, writing parameters with the quoter's parameter prefix.</summary>
        /// <param name="quoter">The quoter that supplies the parameter prefix.</param>
        /// <returns>The string value of the token.</returns>
        public string Resolve(IdentifierQuoter quoter) {
            object result = null;
            if (IsParameter()) {
                // The quoter's own prefix is placed in front of the parameter. Depending on the
                // check on Text, either the whole text is kept or its first character is dropped
                // with a slice from index 1, so "@3" can be written with a different prefix.
                result = PathAndCryptoSupport.JoinPaths<string, string>(quoter.GetParameterPrefix(), !ReadOnlyItemException.ParseBool<string>(Text, 157, 203) ? OpmlReader.SliceFrom<string>(Text, 1, 110, 96) : Text, 451, 484);
            } else result = Text;
            return (string)result;
        }

        /// <summary>Returns the value of the token, giving null for the NULL token and a boolean for boolean tokens.</summary>
        /// <returns>The value of the token.</returns>
        public object ToValue() {
            // The NULL token maps to a real null so callers can tell it apart from the text "NULL"
            // in other token kinds.
            if (ConnectionFacade5.ValuesEqual<object, object>(this, Null, 26, 67)) return null;

            if (Kind == ConnectionState2.State4) {
                // A boolean token with no text gives false rather than null. Only a trimmed
                // "true", in any case, gives true; every other text gives false.
                if (Text == null) return false;
                if (AreEqual("true", EnumParser.TrimText<string>(Text, 320, 330))) return true;
                return false;
            }
            return Text;
        }

        /// <summary>Compares two strings, using a case-insensitive comparison.</summary>
        /// <param name="a">The first value to compare.</param>
        /// <param name="b">The alternate value to compare with.</param>
        /// <returns>True if the values are the same; otherwise false.</returns>
        private static bool AreEqual(String a, String b) {
            return TextCodec.EqualsIgnoreCase(a, b);
        }
    }
}
