/*
 * Parses one configuration line into a key, an optional value and an optional bracketed index, and
 * then offers typed views of the value. The constructor does all the splitting, quote stripping
 * and unescaping at once. Index parses the bracket text only when first asked, while AsBool, AsInt
 * and AsLong convert the value on every call and throw ZipException 202 when it can't be read.
 */
using System;

namespace ZipOpsc
{
	internal sealed class ConfigPropertyReader
	{
            /// <summary>
            /// Key text with any bracketed part cut out, or the whole trimmed line when there is no
            /// '='.
            /// </summary>
            private string content;
            private string textValue;
            private bool isText;
            /// <summary>
            /// Stays -1 until Index parses the bracket text successfully.
            /// </summary>
            private int lineNumber;
            private string lineNumberText;

            public ConfigPropertyReader(string nodestring) : this(nodestring, false) { }
            public ConfigPropertyReader(string nodestring, bool unescape)
            {
                content = "";
                textValue = "";
                isText = false;
                lineNumber = -1;
                lineNumberText = "";

                // Null or empty input keeps the defaults: empty key and value, not a flag, index
                // -1.
                if (nodestring == null || nodestring.Length == 0) 
		{ 
			return; 
		}

                // Only the first '=' splits the line, so "a=b=c" gives key "a" and value "b=c".
                int equalsPos = nodestring.IndexOf('=');
                if (equalsPos == -1)
                {
                    isText = true;
                    content = nodestring.Trim();
                }
                else
                {
                    content = nodestring.Substring(0, equalsPos).Trim();
                    // Guards "key=", which keeps the value empty instead of taking a substring
                    // past the end.
                    if (equalsPos < nodestring.Length - 1)
                    {
                        textValue = nodestring.Substring(equalsPos + 1).Trim();
                    }
                    if (textValue.StartsWith("\""))
                    {
                        // Drops the opening quote and a closing quote if one is there: "\"hi\""
                        // has length 4, so lastquote becomes 3 and Substring(1,2) gives hi. An
                        // unclosed "\"hi" also gives hi.
                        int lastquote = textValue.Length;
                        if (lastquote > 1 && textValue[lastquote - 1] == '"') { lastquote--; }
                        textValue = textValue.Substring(1, lastquote - 1);
                        if (unescape)
                        {
                            TextBuilder b = new TextBuilder();
                            for (int i = 0; i < textValue.Length; i++)
                            {
                                // Escapes are handled only in quoted values. \r, \n and \t become
                                // control characters, and any other escaped character is kept as
                                // is, so \\ gives \ and \" gives a quote. A lone trailing
                                // backslash stays.
                                if (textValue[i] == '\\' && i + 1 < textValue.Length)
                                {
                                    i++;
                                    if (textValue[i] == 'r')
                                        b.Append('\r');
                                    else if (textValue[i] == 'n')
                                        b.Append('\n');
                                    else if (textValue[i] == 't')
                                        b.Append('\t');
                                    else
                                        b.Append(textValue[i]);
                                }
                                else
                                    b.Append(textValue[i]);
                            }
                            textValue = b.ToText();
                        }
                    }
                }

                // "port[2]" gives key "port" and index text "2"; "a[1]b" gives key "ab". Without a
                // ']' the rest of the key is taken as the index text.
                int openBracket = content.IndexOf('[');
                if (openBracket != -1)
                {
                    int closeBracket = content.IndexOf(']',openBracket);
                    if (closeBracket < 0)
                    {
                        closeBracket = content.Length;
                    }
                    if (closeBracket != openBracket)
                    {
                        lineNumberText = content.Substring(1 + openBracket, closeBracket - openBracket - 1);
                    }
                    content = content.Substring(0, openBracket) + (closeBracket == content.Length ? "" : content.Substring(1 + closeBracket));
                }
            }

            public int Index()
            {
                // A failed parse is swallowed and leaves -1, so every later call tries again and
                // also returns -1.
                if (lineNumber < 0)
                {
                    try
                    {
                        lineNumber = System.Int32.Parse(lineNumberText);
                    }
                    catch (Exception e) { e.ToString(); }
                }
                return lineNumber;
            }

            /// <summary>
            /// True only for lines that had no '='.
            /// </summary>
            public bool IsFlag()
            {
                return isText;
            }

            public bool MatchesName(string name)
            {
                return PemEncoding.IsEqualIgnoreCase(content, name);
            }

            public string Key()
            {
                return content;
            }

            public string Value()
            {
                return textValue;
            }

            /// <summary>
            /// Returns the same string as Value.
            /// </summary>
            public string Text()
            {
                return textValue;
            }

            public bool AsBool()
            {
                string textLow = textValue.ToLower().Trim();
                // Only prefixes are checked, and the true prefixes come first, so "yesterday" is
                // true and "none" is false.
                if (textLow.StartsWith("1") ||
                    textLow.StartsWith("yes") ||
                    textLow.StartsWith("true"))
                    return true;
                if (textLow.StartsWith("0") || 
                    textLow.StartsWith("no") ||
                    textLow.StartsWith("false"))
                    return false;
                throw new ZipException(202, "Error parsing boolean value \"" + content + "\": [" + textValue + "]");
            }

            public int AsInt()
            {
                // A "0x" prefix selects hex parsing of the rest. Any failure is rethrown as
                // ZipException 202 carrying the key and the raw value.
                string textLow = textValue.ToLower().Trim();
                try
                {
                    if (textLow.StartsWith("0x"))
                        return (int)PemEncoding.ParseHex(textLow.Substring(2));
                    else
                        return System.Int32.Parse(textLow);
                } catch (System.Exception) {
                    throw new ZipException(202, "Error parsing integer value \"" + content + "\": [" + textValue + "]");
                }
            }

            public long AsLong()
            {
                // Works like AsInt but parses 64-bit values, using ParseHexChecked for hex.
                string textLow = textValue.ToLower().Trim();
                try
                {
                    if (textLow.StartsWith("0x"))
                        return PemEncoding.ParseHexChecked(textLow.Substring(2));
                    else
                        return System.Int64.Parse(textLow);
                }
                catch (System.Exception)
                {
                    throw new ZipException(202, "Error parsing long value \"" + content + "\": [" + textValue + "]");
                }
            }

            /// <summary>
            /// Nested holder that exposes only a Words array and has no logic of its own.
            /// </summary>
            internal sealed class DesKeyState
            {
                internal uint[] Words;

                internal DesKeyState()
                {
                }
            }
        }
}
