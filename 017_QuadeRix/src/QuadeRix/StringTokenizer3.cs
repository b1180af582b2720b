/*
 * Splits a text into successive pieces at any character of a delimiter set. The end of the last
 * piece is kept in scan.ItemCount, so each NextToken call resumes just after it, and RemainingText
 * returns what lies beyond.
 */
namespace QuadeRix
{
    internal sealed class StringTokenizer3
    {
        public const string EmptyString = "";
        private string text;
        private string delimiters;
        private ScanContext scan;

        internal StringTokenizer3(string a, string b)
        {
            this.scan = new ScanContext();
            // Starting at -1 makes the first NextToken begin at index 0.
            this.scan.ItemCount = -1;
            this.text = a != null ? a : "";
            this.delimiters = b != null ? b : "";
        }

        internal string NextToken()
        {
            // If the delimiter search last reported position 1, this call starts at 2.
            this.scan.ItemIndex = this.scan.ItemCount + 1;
            if ((this.scan.ItemIndex < EncodeStream.GetStringLength<string>(this.text, 423, 400)))
            {
                this.scan.ItemCount = EventSinkBase6.FindIndexOf<string, string>(this.text, this.delimiters, this.scan.ItemIndex, 961, '\u03B9');
                // When no further delimiter is found, the piece runs to the end of the text.
                if ((this.scan.ItemCount == -1))
                {
                    this.scan.ItemCount = EncodeStream.GetStringLength<string>(this.text, 463, 504);
                }

                return EncodingHelper.Substring(this.text, this.scan.ItemIndex, this.scan.ItemCount);
            }
            else
            {
                return "";
            }
        }

        internal string RemainingText()
        {
            // Reads without advancing, so NextToken afterwards still returns the same next piece.
            if ((this.scan.ItemCount + 1 < EncodeStream.GetStringLength<string>(this.text, 398, 441)))
            {
                return EncodingHelper.SubstringFrom(this.text, this.scan.ItemCount + 1);
            }
            else
            {
                return "";
            }
        }
    }
}
