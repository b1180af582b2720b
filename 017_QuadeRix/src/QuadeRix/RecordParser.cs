/*
 * Parses CRLF-separated "head:value" lines and passes each one to an IFileMover. ParseLines
 * removes every CRLF-plus-space sequence, which joins folded lines, then splits the text on CRLF
 * and trims each line. ParseLine splits a line at ':' and then splits the head on ';'. The first
 * head token goes with the value to ProcessProperty, and the rest become name=value outputs. A
 * single ArrayCopier in tokenizer is reused for both passes, so its separator is reset on every
 * line.
 */
using System;
using MelmeTro;
using QuadeRix;
namespace QuadeRix {
    internal sealed class RecordParser {
        private IFileMover handler;
        private RsaTokenKeyReader.RsaTokenContext tokenizer = new RsaTokenKeyReader.RsaTokenContext();

        public RecordParser(IFileMover handler) {
            this.handler = handler;
            this.tokenizer.Value = new ArrayCopier();
        }

        public void ParseLines(string text) {
            // Example: "NOTE:ab\r\n cd" becomes "NOTE:abcd", so a value that continues on a
            // following indented line arrives as one line.
            text = text.Replace("\r\n ", "");
            int start = 0;
            int end = 0;
            while (start < text.Length) {
                // A last line without CRLF runs to the end of the text. Advancing start to end + 2
                // skips the CRLF, and empty text never enters the loop.
                end = text.IndexOf("\r\n", start);
                if (end == -1) {
                    end = text.Length;
                }
                string line = TextCodec.Substring(text, start, end);
                line = line.Trim();
                this.ParseLine(line);
                start = end + 2;
            }
        }

        private void ParseLine(string line) {
            // The separator has to be set again each time, because the same tokenizer was switched
            // to ';' for the previous line's head.
            this.tokenizer.Value.SetSeparator(':');
            this.tokenizer.Value.SetInput(line);
            string head = this.tokenizer.Value.ReadField();
            string value = this.tokenizer.Value.ReadRest();
            this.tokenizer.Value.SetSeparator(';');
            this.tokenizer.Value.SetInput(head);
            if (this.handler != null) {
                // The first ';' token of the head goes to ProcessProperty with the value, and each token after
                // it goes to SetOutputValue as a name=value pair. Without a handler the line is tokenized and
                // then dropped.
                if (this.tokenizer.Value.HasMore()) {
                    this.handler.ProcessProperty(this.tokenizer.Value.ReadField(), value);
                }
                while (this.tokenizer.Value.HasMore()) {
                    NameValuePair4 pair = this.SplitPair(this.tokenizer.Value.ReadField(), '=');
                    this.handler.SetOutputValue(pair.Name, pair.UnescapeValue());
                }
            }
        }

        /// <summary>
        /// Example: "TYPE=work" gives Name "TYPE" and a Value of whatever ReadRest leaves after the
        /// first '=' token.
        /// </summary>
        private NameValuePair4 SplitPair(string text, char separator) {
            ArrayCopier tokens = new ArrayCopier();
            NameValuePair4 pair = new NameValuePair4();
            tokens.SetSeparator(separator);
            tokens.SetInput(text);
            // When the text has no token, Name keeps its default and only Value is set from b().
            if (tokens.HasMore()) {
                pair.Name = tokens.ReadField();
            }
            pair.Value = tokens.ReadRest();
            return pair;
        }

        internal sealed class ItemRecord {
            internal PrintElement Source;
            internal string Key;
            internal string Value;
            internal string Name;
            internal TextBuilder Flags;
            internal bool IsRequired;
            internal string Label;

            internal ItemRecord() {}
        }
    }
}
