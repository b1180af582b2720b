/*
 * Splits one setting text of the form name[summary]=value into a trimmed name, an optional
 * bracketed part and a value, doing all parsing in the constructor and serving the results through
 * getters. The constructor works in order: it cuts at the first '=', strips quotes from the value
 * and optionally unescapes it, and only then takes the bracketed part out of the name, so brackets
 * after the '=' stay in the value. The typed getters parse the stored value text again on each
 * call and report bad text as ConnectionException code 202. GetIndex keeps its parsed number once
 * it gets one that is not negative.
 */
using System;
using System.Text;


namespace QuadeRix
{
    /// <summary>
    /// This class parses a single setting.
    /// A setting is in the form: name[summary]=value
    /// </summary>
    internal sealed class OptionSet
    {
        public OptionSet(string sSetting) : this(sSetting, false) { }

        /// <summary>
        /// When unescape is true, backslash escapes are expanded, but only in a value that contains
        /// a double quote; unquoted values are kept as written.
        /// </summary>
        public OptionSet(string sSetting, bool unescape)
        {
            m_sFriendlyName = "";
            m_sValue = "";
            m_bNull = false;
            m_sSummary = "";
            m_iValue = -1;

            int name_value_end;

            // Null or empty input leaves the name, value and bracket part empty, IsPresent false
            // and GetIndex at -1.
            if (sSetting == null || sSetting.Length == 0)
                return;

            // Value doesn't exist
            name_value_end = sSetting.IndexOf('=');
            // With no '=', the whole text becomes the name and the value stays empty, so "verbose"
            // gives name "verbose" and sets the flag that IsPresent returns.
            if (name_value_end == -1)
            {
                m_bNull = true;
                m_sFriendlyName = sSetting.Trim();
            }
            else
            {
                // Name
                m_sFriendlyName = sSetting.Substring(0, name_value_end).Trim();

                // Value
                if (name_value_end < (sSetting.Length - 1))
                    m_sValue = sSetting.Substring(name_value_end + 1).Trim();

                // Remove quotes?
                if (m_sValue.IndexOf("\"") != -1)
                {
                    // The first character is always dropped, and the last only when it is a quote:
                    // "\"abc\"" has length 5, the end index goes from 4 to 3, and Substring(1, 3)
                    // gives "abc".
                    name_value_end = m_sValue.Length - 1;
                    if (name_value_end > 0 && m_sValue[name_value_end] == '"')
                        name_value_end--;

                    m_sValue = m_sValue.Substring(1, name_value_end);

                    // Unescape?
                    if (unescape)
                    {
                        StringBuilder sbTemp = new StringBuilder();

                        for (int t = 0; t < m_sValue.Length; t++)
                        {
                            // A backslash makes the next character literal, except that r, n and t
                            // become CR, LF and tab, so a\tb gets a real tab and a doubled
                            // backslash becomes one; a backslash at the very end is kept as is.
                            if (m_sValue[t] == '\\' && t + 1 < m_sValue.Length)
                            {
                                t++;
                                if (m_sValue[t] == 'r')
                                    sbTemp.Append('\r');
                                else if (m_sValue[t] == 'n')
                                    sbTemp.Append('\n');
                                else if (m_sValue[t] == 't')
                                    sbTemp.Append('\t');
                                else
                                    sbTemp.Append(m_sValue[t]);
                            }
                            else
                                sbTemp.Append(m_sValue[t]);
                        }

                        m_sValue = sbTemp.ToString();
                    }
                }
            }


            // Parse out summary
            int nSumStart;
            nSumStart = m_sFriendlyName.IndexOf("[");
            if (nSumStart != -1)
            {
                // The search for ']' starts at '[', so a ']' before the '[' is ignored.
                int nSumEnd = m_sFriendlyName.IndexOf("]", nSumStart);

                // A missing ']' makes the rest of the name the bracket part: "x[3" gives summary
                // "3" and name "x".
                if (nSumEnd < 0)
                    nSumEnd = m_sFriendlyName.Length;

                if (nSumEnd != nSumStart)
                    m_sSummary = m_sFriendlyName.Substring(nSumStart + 1, nSumEnd - nSumStart - 1);

                // The name keeps the text on both sides of the brackets: "port[2]" becomes "port"
                // and "[2]port" also becomes "port".
                m_sFriendlyName = ((nSumStart == 0) ? "" : m_sFriendlyName.Substring(0, nSumStart)) + ((nSumEnd == m_sFriendlyName.Length) ? "" : m_sFriendlyName.Substring(nSumEnd + 1));
            }

        }

        // PUBLIC METHODS
        public int GetIndex()
        {
            // A negative value counts as not yet parsed, so a bracket part that is missing or not
            // a number is parsed again on each call and -1 is returned.
            if (m_iValue < 0)
            {
                try
                {
                    m_iValue = Int32.Parse(m_sSummary);
                }
                catch (Exception) { }
            }
            return m_iValue;
        }

        public string GetBracketContent()
        {
            return m_sSummary;
        }

        public bool IsPresent()
        {
            // True only when the text was not empty and had no '=' at all, not when a value is
            // present.
            return m_bNull;
        }

        public bool NameEquals(string sName)
        {
            // Compares against the name with its bracket part removed, ignoring case, so "Port[1]"
            // matches "port".
            return m_sFriendlyName.Equals(sName, StringComparison.OrdinalIgnoreCase);
        }

        public string GetName()
        {
            return m_sFriendlyName;
        }

        public string GetValue()
        {
            return m_sValue;
        }

        public string GetRawValue()
        {
            // Returns the same text as GetValue, already unquoted and, if asked, unescaped.
            return (string)m_sValue;
        }

        public bool GetBool()
        {
            // Case and surrounding spaces are ignored, so " YES " is true; an empty value fits no
            // form and throws.
            String sTest = m_sValue.ToLower().Trim();
            if (sTest.Equals("1") || sTest.Equals("yes") || sTest.Equals("true"))
                return true;
            else if (sTest.Equals("0") || sTest.Equals("no") || sTest.Equals("false"))
                return false;
            else
                throw new ConnectionException(202, "Error parsing boolean value \"" + m_sFriendlyName + "\": [" + m_sValue + "]");
        }

        public int GetInt()
        {
            try
            {
                String sInt = m_sValue.ToLower().Trim();
                // Hex text is read as 64 bits and then cast, so under the default unchecked
                // context "0xFFFFFFFF" gives -1; any parse failure, including an empty value,
                // becomes code 202.
                if (sInt.StartsWith("0x"))
                    return (int)Convert.ToInt64(sInt.Substring(2), 16);
                else
                    return Int32.Parse(sInt);
            }
            catch (Exception)
            {
                throw new ConnectionException(202, "Error parsing integer value \"" + m_sFriendlyName + "\": [" + m_sValue + "]");
            }
        }

        public long GetLong()
        {
            try
            {
                String sLong = m_sValue.ToLower().Trim();
                // Base-16 text fills all 64 bits, so "0xffffffffffffffff" gives -1.
                if (sLong.StartsWith("0x"))
                    return Convert.ToInt64(sLong.Substring(2), 16);
                else
                    return Int64.Parse(sLong);
            }
            catch (Exception)
            {
                throw new ConnectionException(202, "Error parsing long value \"" + m_sFriendlyName + "\": [" + m_sValue + "]");
            }
        }
        // Private variables
        private string m_sFriendlyName;
        private string m_sValue;
        /// <summary>
        /// Starts at -1 and holds the bracket number once GetIndex parses one.
        /// </summary>
        private int m_iValue;
        /// <summary>
        /// Set only when the setting had no '='.
        /// </summary>
        private bool m_bNull;
        private string m_sSummary;

        // The short and other names its callers use for the members above.

        public bool Is(string sName) { return NameEquals(sName); }
        public bool IsNamed(string sName) { return NameEquals(sName); }
        public bool IsName(string sName) { return NameEquals(sName); }
        public bool HasName(string sName) { return NameEquals(sName); }
        public bool NameIs(string sName) { return NameEquals(sName); }
        public bool CompareProperty(string sName) { return NameEquals(sName); }
        public bool HasProperty(string sName) { return NameEquals(sName); }
        /// <summary>
        /// All of these return the no-'=' flag from IsPresent.
        /// </summary>
        public bool IsValueRequest() { return IsPresent(); }
        public bool IsQuery() { return IsPresent(); }
        public bool IsGet() { return IsPresent(); }
        public bool IsRead() { return IsPresent(); }
        public bool IsGetter() { return IsPresent(); }
        public bool IsGetRequest() { return IsPresent(); }
        public bool IsSet() { return IsPresent(); }
        public bool AsBool() { return GetBool(); }
        public string AsText() { return GetValue(); }
        public string GetString() { return GetValue(); }
        public string GetStringValue() { return GetValue(); }
        public string GetText() { return GetValue(); }
        public string ToText() { return GetValue(); }
        public string NameText() { return GetName(); }
        public string AsString() { return GetValue(); }
        public bool GetBoolValue() { return GetBool(); }
        public bool ToBool() { return GetBool(); }
        public int AsInt() { return GetInt(); }
        public int GetIntValue() { return GetInt(); }
        public int ToInt() { return GetInt(); }
        public int GetInt32() { return GetInt(); }
        public string AsRawText() { return GetRawValue(); }
        public long AsLong() { return GetLong(); }
        public int AsIndex() { return GetIndex(); }
    }
}
