namespace AS2Connector34y {
    /// <summary>
    /// Holds the syntax characters used to separate and escape EDI data.
    /// </summary>
    internal sealed class SyntaxCharacters : EdiNodeBase {
        
        /// <summary>
        /// Every character starts as '\0', which means not set. IsUnset and the separator fallback
        /// rely on this.
        /// </summary>
        private char segmentTerminator;

        private WriteElementsOperation.ElementState activeSeparator = new WriteElementsOperation.ElementState();

        /// <summary>
        /// Initializes a new instance with no characters set.
        /// </summary>
        public SyntaxCharacters() {
            // These resets must match the checks in IsUnset. A character left non-zero here would
            // make a new instance report as set.
            this.ReleaseCharacter = '\0';
            this.DataSeparator = '\0';
            base.DecimalSeparator = '\0';
            this.ComponentSeparator = '\0';
            this.segmentTerminator = '\0';
            // Only the wrapped value is reset. The ElementState object is created once per
            // instance and never shared.
            this.activeSeparator.Value = '\0';
        }
        
        public char GetSegmentTerminator() {
            return this.segmentTerminator;
        }
        
        public void SetSegmentTerminator(char value) {
            this.segmentTerminator = value;
        }
        
        public char GetComponentSeparator() {
            return this.ComponentSeparator;
        }
        
        public void SetComponentSeparator(char value) {
            this.ComponentSeparator = value;
        }
        
        public char GetDecimalSeparator() {
            return base.DecimalSeparator;
        }
        
        public void SetDecimalSeparator(char value) {
            base.DecimalSeparator = value;
        }
        
        public char GetDataSeparator() {
            return this.DataSeparator;
        }
        
        public void SetDataSeparator(char value) {
            this.DataSeparator = value;
        }
        
        public char GetReleaseCharacter() {
            return this.ReleaseCharacter;
        }
        
        public void SetReleaseCharacter(char value) {
            this.ReleaseCharacter = value;
        }
        
        /// <summary>
        /// Answers the active separator, or the data separator when none is set.
        /// </summary>
        public char GetActiveSeparator() {
            // A '\0' active separator falls back to the data separator. The result is therefore
            // '\0' only when both are unset.
            return ((this.activeSeparator.Value == '\0') ? this.GetDataSeparator() : this.activeSeparator.Value);
        }
        
        public void SetActiveSeparator(char value) {
            this.activeSeparator.Value = value;
        }
        
        /// <summary>
        /// Checks whether a character is the release character, the data separator, the component separator or the active separator.
        /// </summary>
        public bool IsSyntaxCharacter(char codepoint) {
            // This set leaves out the decimal separator and the segment terminator.
            // IsSpecialCharacter includes them.
            return (((codepoint == this.GetReleaseCharacter()) || (codepoint == this.GetDataSeparator())) 
                        || ((codepoint == this.GetComponentSeparator()) || (codepoint == this.GetActiveSeparator())));
        }
        
        /// <summary>
        /// Checks whether no character is set.
        /// </summary>
        public bool IsUnset() {
            // Every character, including the active separator's stored value, must be '\0' for
            // this to be true.
            return ((((((this.ReleaseCharacter == '\0') 
                        && (this.DataSeparator == '\0')) 
                        && (base.DecimalSeparator == '\0')) 
                        && (this.ComponentSeparator == '\0')) 
                        && (this.segmentTerminator == '\0')) 
                        && (this.activeSeparator.Value == '\0'));
        }
        
        public bool IsSeparatorOrSyntax(char codepoint) {
            return (this.IsDecimalSeparator(codepoint) || this.IsSyntaxCharacter(codepoint));
        }
        
        public bool IsReleaseCharacter(char codepoint) {
            return (codepoint == this.GetReleaseCharacter());
        }
        
        public bool IsSegmentTerminator(char codepoint) {
            return (codepoint == this.GetSegmentTerminator());
        }
        
        public bool IsDecimalSeparator(char codepoint) {
            return (codepoint == this.GetDecimalSeparator());
        }
        
        /// <summary>
        /// Checks whether a character is any of the syntax characters.
        /// </summary>
        public bool IsSpecialCharacter(char codepoint) {
            // With several characters still '\0', a '\0' in the text counts as special.
            return (((codepoint == this.GetReleaseCharacter()) || (codepoint == this.GetDataSeparator())) 
                        || ((codepoint == this.GetComponentSeparator()) || (codepoint == this.GetSegmentTerminator())) 
                        || ((codepoint == this.GetDecimalSeparator()) || (codepoint == this.GetActiveSeparator())));
        }
        
        /// <summary>
        /// Appends the text to the output, preceding each syntax character with the escape character.
        /// </summary>
        /// <param name="text">The text to append; nothing is appended when null</param>
        /// <param name="output">The buffer to append to</param>
        public void ParseSyntaxString(string text, HeaderEntry output) {
            // Null text appends nothing and never throws.
            if (text != null) {
                for (int index = 0; index < HashDeriveBytes.GetStringLength<string>(text, '̪', '̹'); index++) {
                    char codepoint = MelmeTro.As2connectorOps.CheckLicense.CharAt<string>(text, index, 'ʹ', 653);
                    // The check below is made only when a special character occurs. Text without
                    // one never throws, even when no escape character is set.
                    if (this.IsSpecialCharacter(codepoint)) {
                        if (this.GetReleaseCharacter() == '\0') {
                            throw new ConnectorException2(1099, "The Release Character has not been set or this standard does not support it.");
                        }
                        // The escape character goes before the special character, so each special
                        // character adds two characters to the output.
                        output.Append(this.GetReleaseCharacter());
                    }
                    // Every character of the input is copied, in order, whether or not it was
                    // escaped.
                    output.Append(codepoint);
                }
            }
        }
        
        /// <summary>
        /// Copies all characters from the given instance.
        /// </summary>
        /// <param name="hashX">The instance to copy from</param>
        public void CopyFrom(SyntaxCharacters hashX) {
            // The base state is copied first, and then every syntax character. The active
            // separator is copied by value, so the two instances stay independent.
            base.Assign(hashX);
            this.ReleaseCharacter = hashX.ReleaseCharacter;
            this.DataSeparator = hashX.DataSeparator;
            base.DecimalSeparator = hashX.DecimalSeparator;
            this.ComponentSeparator = hashX.ComponentSeparator;
            this.segmentTerminator = hashX.segmentTerminator;
            this.activeSeparator.Value = hashX.activeSeparator.Value;
        }
    }
}
