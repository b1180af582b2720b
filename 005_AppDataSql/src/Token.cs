/*
 * Holds one lexical token: its text, its SqlValueKind, and whether it came from a quoted form.
 * Comparison ignores case. Against another token the kinds must also match, while against a string
 * only the text counts, which is how parsers test keywords and punctuation. The static Empty,
 * NullToken and Placeholder instances mark the end of input, NULL and "?".
 */
namespace App.Data.Sql
{
    using System;

    internal class Token
    {
        public Token(string text, SqlValueKind kind)
            : this(text, false, kind)
        {
        }

        public Token(string text, bool isQuoted, SqlValueKind kind)
        {
            this.Kind = kind;
            this.Text = text;
            this.IsQuoted = isQuoted;
        }

        public static Token Empty = new Token("", SqlValueKind.NONE);

        public static Token NullToken = new Token("NULL", SqlValueKind.NULL);

        public static Token Placeholder = new Token("?", SqlValueKind.NONE);

        public SqlValueKind Kind;

        public string Text;

        public bool IsQuoted;

        /// <summary>
        /// Any token with "" text and NONE kind counts as empty, not only the shared instance.
        /// </summary>
        public bool IsEmpty()
        {
            bool result = this.Equals(Empty);
            return result;
        }

        public override string ToString()
        {
            string result = this.Text;
            return result;
        }

        /// <summary>
        /// Quoted tokens and tokens of any kind other than NONE never match, so [WHERE] is not the
        /// keyword.
        /// </summary>
        public bool IsKeyword(string word)
        {
            bool result;
            if (this.Kind != SqlValueKind.NONE)
            {
                result = false;
            }
            else if (this.IsQuoted)
            {
                result = false;
            }
            else
            {
                result = EncodingHelper.EqualsIgnoreCase(this.Text, word);
            }

            return result;
        }

        /// <summary>
        /// Same rules as IsKeyword, but for unquoted OPERATOR tokens.
        /// </summary>
        public bool IsSymbol(string symbol)
        {
            bool result;
            if (this.Kind != SqlValueKind.OPERATOR)
            {
                result = false;
            }
            else if (this.IsQuoted)
            {
                result = false;
            }
            else
            {
                result = EncodingHelper.EqualsIgnoreCase(this.Text, symbol);
            }

            return result;
        }

        public override bool Equals(object obj)
        {
            bool result;
            if (obj is Token)
            {
                Token other = (Token)obj;
                result = EncodingHelper.EqualsIgnoreCase(this.Text, other.Text) & other.Kind == this.Kind;
            }
            else if (obj is string)
            {
                string text = (string)obj;
                result = EncodingHelper.EqualsIgnoreCase(this.Text, text);
            }
            else
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// True for "?" or for a NONE token whose text starts with '@'.
        /// </summary>
        public bool IsParameter()
        {
            bool result = this.Equals(Placeholder) || this.Kind == SqlValueKind.NONE && this.Text.StartsWith("@");
            return result;
        }

        public string Format(NameFormatter formatter)
        {
            string result;
            if (this.IsParameter())
            {
                // The first character is replaced with the formatter's prefix: "@id" becomes the
                // prefix plus "id", and "?" becomes the bare prefix.
                result = formatter.GetParameterPrefix() + ((!string.IsNullOrEmpty(this.Text)) ? this.Text.Substring(1) : this.Text);
            }
            else
            {
                result = this.Text;
            }

            return result;
        }

        /// <summary>
        /// A NULL token gives null. A BOOLEAN gives true only for text equal to "true" after
        /// trimming, ignoring case. Every other token gives its text.
        /// </summary>
        public object ToValue()
        {
            object value;
            if (this.Equals(NullToken))
            {
                value = null;
            }
            else if (this.Kind == SqlValueKind.BOOLEAN)
            {
                if (this.Text == null)
                {
                    value = false;
                }
                else if (EncodingHelper.EqualsIgnoreCase("true", this.Text.Trim()))
                {
                    value = true;
                }
                else
                {
                    value = false;
                }
            }
            else
            {
                value = this.Text;
            }

            return value;
        }
    }
}
