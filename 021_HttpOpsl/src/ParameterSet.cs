using System;
using System.Text;

namespace HttpOpsl
{
    internal sealed class ParameterSet
    {
        private String _Name;
        private bool _IsNameAtStart;
        private String _Units;
        private String _Value;
        /// <summary>
        /// Create an instance of this from a header value. The value
        /// must be non-NULL. Example header values:
        ///     Accept: text/html, application/xhtml+xml, */*
        ///     Accept-Language: en-US
        ///     Expires: Thu, 01 Dec 1994 16:00:00 GMT
        ///     ETag: W/"737060cd8c284d8af7ad3082f209582d"
        ///     Cache-Control: no-cache, must-revalidate (max-age=3599); must-revalidate
        /// </summary>
        /// <param name="val">The header line value to be parsed</param>
        public ParameterSet(String val)
            : this(val, false)
        {
        }

        // if the second parameter is 'true', we unwrap the quotes if the
        // string is quoted, and we unescape it too. If the value is not
        // quoted, the two modes give the same results.
        public ParameterSet(String val, bool bAutoUnquote)
        {
            _Name = "";
            _Value = "";
            int realLen = -1;
            int iSemic;
            _Units = "";

            // Null or empty input leaves name, value and units empty, and HasNoValue returns
            // false.
            if (val == null || val.Length == 0)
            {
                return;         // default values
            }

            // Only the first equal sign splits the text, so a=b=c gives name a and value b=c.
            int iEq = val.IndexOf("=");
            if (iEq == -1)
            {
                _IsNameAtStart = true;                    // must be just an attribute
                _Name = val.Trim();
            }
            else
            {
                _Name = val.Substring(0, iEq).Trim();

                // we need to check this because of headers that don't have values, like
                // Cache-Control: must-revalidate=
                if (iEq < val.Length - 1)
                {
                    string str = val.Substring(iEq + 1).Trim();
                    _Value = str;
                }

                // check for the "xxx"; conditions
                if (_Value.StartsWith("\""))
                {
                    int iVal;
                    iSemic = _Value.Length;

                    if (iSemic > 1 && _Value[iSemic - 1] == '\"')
                    {
                        iSemic--;
                    }
                    // Quotes are stripped in both modes; only the unescaping below depends on
                    // bAutoUnquote. The closing quote is optional: "abc" gives abc, and "abc gives
                    // abc as well.
                    _Value = _Value.Substring(1, iSemic - 1);

                    // unescape it too
                    if (bAutoUnquote)
                    {
                        StringBuilder s = new StringBuilder();
                        for (iVal = 0; iVal < _Value.Length; iVal++)
                        {
                            // A backslash that ends the value is kept literally. Before any other
                            // character the backslash is dropped and that character kept, so \q
                            // becomes q.
                            if (_Value[iVal] == '\\' && (iVal + 1 < _Value.Length))
                            {
                                iVal++;
                                if (_Value[iVal] == 'r')
                                {
                                    s.Append('\r');
                                    continue;
                                }
                                if (_Value[iVal] == 'n')
                                {
                                    s.Append('\n');
                                    continue;
                                }
                                if (_Value[iVal] == 't')
                                {
                                    s.Append('\t');
                                    continue;
                                }
                            }
                            s.Append(_Value[iVal]);
                        }
                        _Value = s.ToString();
                    }
                }
            }

            // check the [xxx] on the name
            iSemic = _Name.IndexOf("[");
            if (iSemic != -1)
            {
                realLen = _Name.IndexOf("]", iSemic);
                if (realLen < 0)
                {
                    realLen = _Name.Length;
                }

                if (realLen != iSemic)
                {
                    _Units = _Name.Substring(iSemic + 1, realLen - iSemic - 1).Trim();
                }
                // The bracketed part is cut out of the name, and any text after the closing
                // bracket is kept. For example, len[ms]x gives name lenx and units ms. With no
                // closing bracket the rest of the name becomes the unit, so len[ms gives len and
                // ms.
                _Name = _Name.Substring(0, iSemic) + (realLen == _Name.Length ? "" : _Name.Substring(realLen + 1));
            }
        }

        // true if the parsed text had no equal sign, so only a name is present
        public bool HasNoValue()
        {
            return _IsNameAtStart;
        }

        // true if the name of this instance matches the supplied one,
        // case-insensitive
        public bool NameMatches(String val)
        {
            return _Name.Equals(val, StringComparison.OrdinalIgnoreCase);
        }
        public String GetName()
        {
            return _Name;
        }

        // return the parsed value into the native type
        public String GetValue()
        {
            return _Value;
        }

        /// <summary>
        /// Returns the same processed value as GetValue, already unquoted at construction.
        /// </summary>
        public String GetRawValue()
        {
            return _Value;
        }

        public bool GetBool()
        {
            // Matching is case-insensitive after trimming: only 1, yes, true, 0, no and false are
            // accepted.
            string val = _Value.ToLower().Trim();

            if (val.Equals("1") || val.Equals("yes") || val.Equals("true"))
            {
                return true;
            }
            if (val.Equals("0") || val.Equals("no") || val.Equals("false"))
            {
                return false;
            }
            throw new HttpOpsException(202,
                "Error parsing boolean value \"" + _Name + "\": [" + _Value + "]");
        }

        public int GetInt()
        {
            String val = _Value.ToLower().Trim();
            int i;
            try
            {
                if (val.StartsWith("0x"))
                {
                    // The hex text is read as 64 bits and then cast, which keeps only the low 32
                    // bits, so 0xFFFFFFFF yields -1.
                    i = (int)Convert.ToInt64(val.Substring(2), 16);
                }
                else
                {
                    i = Int32.Parse(val);
                }
            }
            catch (Exception e)
            {
                // Every parse failure, including overflow, is reported with code 202.
                throw new HttpOpsException(202,
                    "Error parsing integer value \"" + _Name + "\": [" + _Value + "]");
            }
            return i;
        }

        public Int64 GetLong()
        {
            String val = _Value.ToLower().Trim();
            Int64 i;
            try
            {
                if (val.StartsWith("0x"))
                {
                    i = Convert.ToInt64(val.Substring(2), 16);
                }
                else
                {
                    i = Int64.Parse(val);
                }
            }
            catch (Exception e)
            {
                throw new HttpOpsException(202,
                    "Error parsing long value \"" + _Name + "\": [" + _Value + "]");
            }
            return i;
        }

        // the names the configuration handlers call these by
        public bool l(String val) { return NameMatches(val); }
        public bool Matches(String val) { return NameMatches(val); }
        public bool Is(String val) { return NameMatches(val); }
        public bool R() { return HasNoValue(); }
        public bool IsQuery() { return HasNoValue(); }
        public String l() { return GetValue(); }
        public String p() { return GetValue(); }
        public String GetString() { return GetValue(); }
        public bool k() { return GetBool(); }
        public int X() { return GetInt(); }
    }
}
