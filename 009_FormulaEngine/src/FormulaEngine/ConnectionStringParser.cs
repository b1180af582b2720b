/*
 * Splits a connection string into key/value settings, one per ReadNextSetting call. It uses a
 * character-level state machine whose read position and scratch buffer persist between calls. Each
 * call skips separators and whitespace, reads a key up to '=', then reads an unquoted,
 * double-quoted or single-quoted value. It stops at the ';' that ends the pair and steps past it,
 * so the next call starts on the following pair. Keys come back lowercased with trailing
 * whitespace removed, malformed input raises an Exception carrying the current index, and callers
 * loop until null is returned.
 */
using System;

namespace FormulaEngine
{
    /// <summary>
    /// Reads the key/value settings of a connection string. 
    /// </summary>
    internal sealed class ConnectionStringParser
    {
        /// <summary>
        /// A null string is rejected here, while an empty one is accepted and makes the first
        /// ReadNextSetting call return null.
        /// </summary>
        public ConnectionStringParser(string s)
        {
            if (s == null)
            {
                throw new Exception("Invalid connection string provided.");
            }
            this.text = s;
            this.position = 0;
            this.buffer = new TextBuilder();
        }

        /// <summary>
        /// Parse the next attr=value pair of the conn string.
        /// </summary>
        /// <returns>The pair, or null at the end of the string.</returns>
        public ConnectionSetting ReadNextSetting()
        {
            if (this.position >= this.text.Length)
            {
                return null;
            }

            ConnectionSetting setting = new ConnectionSetting();
            // The buffer is shared with earlier calls, so it is cleared before this pair's key is
            // collected.
            this.buffer.Truncate(0);
            // States: 1 skips leading ';' and whitespace, 2 collects the key, 3 has just seen '=',
            // 4 waits for the value to start, 5 collects an unquoted value, 6/7 and 8/9 are inside
            // and just after a double- or single-quoted value, 10 follows a closed quote and 11
            // follows a '\0'.
            int state = 1;
            int length = this.text.Length;
            // ch outlives the loop so the end-of-pair step can tell whether the loop stopped on a
            // ';' separator.
            char ch = '\0';
            while (this.position < length)
            {
                ch = this.text[this.position];
                switch (state)
                {
                    case 1:
                        // Separators and whitespace before a key are skipped, so "a=1;;  b=2"
                        // yields b as the second key with no empty pair in between.
                        if (';' == ch || char.IsWhiteSpace(ch))
                        {
                            break;
                        }
                        if ('\0' == ch)
                        {
                            state = 11;
                        }
                        else if ('=' == ch)
                        {
                            // An '=' with no key before it still goes to state 3, where the empty
                            // key is rejected; for "=x" the exception is thrown when 'x' is read.
                            state = 3;
                        }
                        else
                        {
                            state = 2;
                            this.buffer.Append(ch);
                        }
                        break;

                    case 2:
                        if ('=' == ch)
                        {
                            state = 3;
                        }
                        else
                        {
                            this.buffer.Append(ch);
                        }
                        break;

                    case 3:
                        // A second '=' straight after the first is an escaped literal: "a==b=1"
                        // gives key "a=b" and value "1".
                        if ('=' == ch)
                        {
                            state = 2;
                            this.buffer.Append('=');
                        }
                        else
                        {
                            // The first non-'=' character closes the key; it is not consumed here
                            // but handled by the state 4 block after the switch in the same pass,
                            // so in "k='x'" the quote itself selects quoted mode.
                            setting.Key = TrimKey(this.buffer);
                            if (setting.Key == null || setting.Key.Length == 0)
                            {
                                throw new Exception("Invalid connection string syntax, index: " + this.position + ".");
                            }
                            if (false == IsValidKey(setting.Key))
                            {
                                throw new Exception("Invalid connection string key name [" + setting.Key + "].");
                            }
                            this.buffer.Truncate(0);
                            state = 4;
                        }
                        break;

                    case 4:
                    case 5:
                    case 10:
                        break;

                    case 6:
                        if ('"' == ch)
                        {
                            state = 7;
                        }
                        else if ('\0' == ch)
                        {
                            throw new Exception("Invalid connection string syntax, index: " + this.position + ".");
                        }
                        else
                        {
                            this.buffer.Append(ch);
                        }
                        break;

                    // After a closing double quote, another '"' is a doubled quote and puts one
                    // literal '"' in the value, so k="a""b" yields a"b; any other character ends
                    // the value, which keeps its inner whitespace untrimmed.
                    case 7:
                        if ('"' == ch)
                        {
                            state = 6;
                            this.buffer.Append(ch);
                        }
                        else
                        {
                            setting.Value = TrimValue(this.buffer, false);
                            state = 10;
                        }
                        break;

                    case 8:
                        if ('\'' == ch)
                        {
                            state = 9;
                        }
                        else if ('\0' == ch)
                        {
                            throw new Exception("Invalid connection string syntax, index: " + this.position + ".");
                        }
                        else
                        {
                            this.buffer.Append(ch);
                        }
                        break;

                    // Single quotes follow the same doubling rule: k='it''s' yields it's.
                    case 9:
                        if ('\'' == ch)
                        {
                            state = 8;
                            this.buffer.Append(ch);
                        }
                        else
                        {
                            setting.Value = TrimValue(this.buffer, false);
                            state = 10;
                        }
                        break;

                    // After a '\0' only further '\0' or whitespace may follow; anything else is a
                    // syntax error.
                    case 11:
                        if (ch != '\0' && !char.IsWhiteSpace(ch))
                        {
                            throw new Exception("Invalid connection string syntax, index: " + this.position + ".");
                        }
                        break;

                    default:
                        throw new Exception("Invalid connection string syntax, index: " + this.position + ".");
                }

                // These blocks act on the state as it stands after the switch, including a change
                // made on this same character; a break here leaves position on the ';' so the
                // final step can skip it.
                if (state == 5)
                {
                    if (';' == ch)
                    {
                        break;
                    }
                    this.buffer.Append(ch);
                }
                else if (state == 4)
                {
                    // At the value start, a quote selects quoted mode without being stored, ';' or
                    // '\0' ends the pair with Value left null, whitespace is skipped, and anything
                    // else starts an unquoted value.
                    if ('\'' == ch)
                    {
                        state = 8;
                    }
                    else if ('"' == ch)
                    {
                        state = 6;
                    }
                    else if (';' == ch || '\0' == ch)
                    {
                        break;
                    }
                    else if (!char.IsWhiteSpace(ch))
                    {
                        state = 5;
                        this.buffer.Append(ch);
                    }
                }
                else if (state == 10 && !char.IsWhiteSpace(ch))
                {
                    if (';' == ch)
                    {
                        break;
                    }
                    if ('\0' != ch)
                    {
                        throw new Exception("Invalid connection string syntax, index: " + this.position + ".");
                    }
                    state = 11;
                }
                this.position++;
            }

            // States 1, 4 and 11 return the setting as it is (state 1 means only separators were
            // left, so Key is null), an unfinished key or an unterminated quote throws, and the
            // other states finish the key or value.
            switch (state)
            {
                case 1:
                case 4:
                case 11:
                    break;

                case 2:
                case 6:
                case 8:
                    throw new Exception("Invalid connection string syntax, index: " + this.position + ".");

                case 3:
                    // The text ended right after '=', as in "k=", so the key is finished here and
                    // Value stays null.
                    setting.Key = TrimKey(this.buffer);
                    if (setting.Key == null || setting.Key.Length <= 0)
                    {
                        throw new Exception("Invalid connection string syntax, index: " + this.position + ".");
                    }
                    break;

                case 5:
                    // Unquoted values are trimmed at both ends, and one that ends with a quote,
                    // such as k=ab', is rejected.
                    setting.Value = TrimValue(this.buffer, true);
                    if (setting.Value.Length > 0)
                    {
                        char last = setting.Value[setting.Value.Length - 1];
                        if ('\'' == last || '"' == last)
                        {
                            throw new Exception("Invalid connection string syntax, index: " + this.position + ".");
                        }
                    }
                    break;

                case 7:
                case 9:
                case 10:
                    // Quoted values are taken exactly as collected, without trimming.
                    setting.Value = TrimValue(this.buffer, false);
                    break;

                default:
                    throw new Exception("Invalid connection string syntax, index: " + this.position + ".");
            }

            // Steps past the ';' that stopped the loop; when the text was used up, position
            // already equals the length and nothing is skipped.
            if (';' == ch && this.position < this.text.Length)
            {
                this.position++;
            }
            return setting;
        }
        
        
        /// <summary>
        /// Trims the specified item string.
        /// </summary>
        /// <param name="itemString">the item string.</param>
        /// <returns>the trimmed item string.</returns>
        private static string TrimKey(TextBuilder itemString)
        {
            // Leading whitespace never reaches the buffer because state 1 skips it, so only
            // trailing whitespace is cut before lowercasing: "Data Source " becomes "data source".
            int num = itemString.GetLength();
            while (0 < num && char.IsWhiteSpace((char) itemString.GetCharAt(num - 1)))
            {
                num--;
            }
            return TextHelper.SubstringOf(itemString, 0, num).ToLower();
        }

        /// <summary>
        /// Trims the specified item string.
        /// </summary>
        /// <param name="itemString">the item string.</param>
        /// <param name="trim">true to trim both ends.</param>
        /// <returns>the trimmed item string.</returns>
        private static string TrimValue(TextBuilder itemString, bool trim)
        {
            // With trim false the whole buffer is returned; with trim true leading and trailing
            // whitespace is cut, so "  db1 " becomes "db1".
            int num = itemString.GetLength();
            int num2 = 0;
            if (trim)
            {
                while (num2 < num && char.IsWhiteSpace((char) itemString.GetCharAt(num2)))
                {
                    num2++;
                }
                while (0 < num && char.IsWhiteSpace((char) itemString.GetCharAt(num - 1)))
                {
                    num--;
                }
            }
            return TextHelper.SubstringOf(itemString, num2, num);
        }

        private static bool IsValidKey(string key)
        {
            // A key must be non-empty, must not start with ';' or whitespace and must not contain
            // '\0'; a '\0' collected in state 2 is caught here.
            bool b = !string.IsNullOrEmpty(key) && ';' != key[0] && !char.IsWhiteSpace(key[0]) &&
                     -1 == key.IndexOf('\0');
            return b;
        }

        private string text;

        /// <summary>
        /// Index of the next character to read; it carries over between ReadNextSetting calls and
        /// marks where the next pair begins.
        /// </summary>
        private int position;

        /// <summary>
        /// Scratch space reused for every key and value.
        /// </summary>
        private TextBuilder buffer;
    }
}
