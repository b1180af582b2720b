using System;

namespace FenreNix
{

    /**
     * Wrapper class for a single configuration entry
     */
    internal class ConfigEntry {

        /// The value of the config setting
        private String value;
        /// The index, if given in brackets after the name: Name[Index]
        private int index;

        /// The container object
        NumberFormatter.ParseState prop = new NumberFormatter.ParseState();

        /**
         * Constructor
         *
         * Parses the name, value, and, if set, index
         * Format Name[Index]=Value
         *
         * @param s config name=value string
         */
        public ConfigEntry(String s) {

            // set init values
            prop.Name = "";
            // These defaults are what a null or empty input leaves behind: empty name and value,
            // not a flag, and index -1.
            this.value = "";
            prop.IsFlag = false;
            this.index = -1;

            // check for bad strings
            if (s == null || s.Length == 0) return;

            // see if there is a value
            int n = s.IndexOf('=');
            // A string with no '=' is a switch, and its value stays empty.
            if (n == -1) {
                // no value given, the whole string is the name
                this.prop.IsFlag = true;
                this.prop.Name = SignerInfoHandler.NormalizeText(s, 84, 15);

            } else {

                // The split is at the first '=', so the value may itself contain '=' characters.
                this.prop.Name = SignerInfoHandler.NormalizeText(s.Substring(0, n), 492, 439);

                // nothing after the '=' means an empty value
                if (n < s.Length - 1) {
                    // When '=' is the last character, this is skipped and the value stays empty
                    // rather than failing on Substring.
                    this.value = SignerInfoHandler.NormalizeText(s.Substring(n + 1), 104, 51);
                }

                // strip off surrounding quotes, if any
                if (this.value.StartsWith("\"")) {
                    // "\"abc\"" has length 5, so e becomes 4 and Substring(1, 3) gives abc. A
                    // missing closing quote, as in "\"abc", also gives abc, because only the
                    // opening quote is removed.
                    int e = this.value.Length;
                    if (e > 1 && this.value[e-1] == '"') {
                        e--;
                    }

                    this.value = this.value.Substring(1, e - 1);
                }
            }

            // parse the index if it was given
            n = this.prop.Name.IndexOf('[');
            // The index is taken from the name after it has been normalized, so brackets are
            // looked for in the already processed text.
            if (n != -1) {
                int e = this.prop.Name.IndexOf(']', n);
                // A missing ']' makes the index run to the end of the name.
                if (e < 0) {
                    e = this.prop.Name.Length;
                }

                if (e != n) {
                    // For "Port[3]", n is 4 and e is 6, so Substring(5, 1) gives "3". Empty or
                    // non-numeric brackets make Int32.Parse throw; that exception is not wrapped.
                    String range = this.prop.Name.Substring(n + 1, e - n - 1);
                    this.index = Int32.Parse(range);
                }

                // The bracketed part is cut out and the text around it is joined, so "A[2]B"
                // becomes the name "AB".
                this.prop.Name = this.prop.Name.Substring(0, n) + (e == this.prop.Name.Length ? "" : this.prop.Name.Substring(e + 1));
            }
        }

        /**
         * Return the index given in brackets, or -1
         *
         * @return index
         */
        public int GetIndex() {
            return this.index;
        }

        /**
         * Returns True if the entry is a name without a value
         *
         * @return bool
         */
        public bool GetFlag() {
            return this.prop.IsFlag;
        }

        /**
         * Checks the name of the entry, ignoring case
         *
         * @param name the name to compare with
         * @return bool
         */
        public bool Matches(string name) {
            // Matching ignores case and compares against the name with its bracketed index already
            // removed.
            return PemConverter.EqualsIgnoreCase(this.prop.Name, name);
        }

        /**
         * Returns the configured value
         *
         * @return String
         */
        public string GetValueChars() {
            return this.value;
        }

        /**
         * Returns the name of the configuration property
         *
         * @return String
         */
        public string GetKey() {
            return this.prop.Name;
        }

        /**
         * Gets the configured value
         *
         * @return Value for the config property
         */
        public string GetValueText() {
            return this.value;
        }

        /**
         * Is this property true? Throws if the value is not a boolean
         *
         * @return Indication of this property
         */
        public bool ParseBool() {

            String b = SignerInfoHandler.NormalizeText(SignerInfoHandler.NormalizeText(this.value, 248, 162), 856, 771);
            // The comparison is exact and applies to the normalized text, so only these six
            // spellings are accepted.
            if (b == "1" || b == "yes" || b == "true") {
                return true;
            } else if (b == "0" || b == "no" || b == "false") {
                return false;
            } else {
                throw new CodecException(202, "Error parsing boolean value \"" + this.prop.Name + "\": [" + this.value + "]");
            }
        }

        /**
         * Is this property an integer value? Throws if the value is not an integer
         *
         * @return Value of this property
         */
        public int ParseInt() {

            String b = SignerInfoHandler.NormalizeText(SignerInfoHandler.NormalizeText(this.value, 810, 880), 683, 752);
            try {
                // Only a literal "0x" prefix on the normalized text selects hex; everything else
                // goes to decimal parsing.
                if (b.StartsWith("0x")) {
                    // hex value
                    return (int)PemConverter.ParseHexLong(b.Substring(2));
                } else {
                    // otherwise decimal
                    return Int32.Parse(b);
                }
            } catch (Exception) {
                // Any parse failure, including overflow, is reported as the same CodecException
                // 202 and carries the entry name and raw value.
                throw new CodecException(202, "Error parsing integer value \"" + this.prop.Name + "\": [" + this.value + "]");
            }
        }

        /**
         * Is this property a long value? Throws if the value is not a long
         *
         * @return Type long
         */
        public long ParseLong() {

            String b = SignerInfoHandler.NormalizeText(SignerInfoHandler.NormalizeText(this.value, 294, 380), 383, 292);
            try {
                if (b.StartsWith("0x")) {
                    // hex value
                    return PemConverter.ParseHexLongSimple(b.Substring(2));
                } else {
                    // otherwise decimal
                    return Int64.Parse(b);
                }
            } catch (Exception) {
                // Long parsing follows the same rules as ParseInt, with the same error code and
                // message shape.
                throw new CodecException(202, "Error parsing long value \"" + this.prop.Name + "\": [" + this.value + "]");
            }
        }

        internal static bool CheckExists<T0>(T0 info, char key1, char key2) where T0 : System.IO.FileSystemInfo {
        	return info.Exists;
        }

        internal static System.Text.RegularExpressions.Match ReadMatch<T0>(T0 matches, int index, int key1, int key2) where T0 : System.Text.RegularExpressions.MatchCollection {
        	return matches[index];
        }
    }
}
