/*
 * Converts a byte count into short text with a binary unit, choosing GB, MB, KB or Bytes by the
 * largest power of 1024 the value reaches. The value is parsed with FormatterUtil.getDouble, which
 * falls back to 0. Any exception during parsing or formatting is rethrown as an RSBException. Info
 * returns a fixed descriptor string.
 */
using System;
using Formattersu;




namespace MelmeTro.Formatters
{
    //Usage: [rss:elem|readablesize(attr_bytes)]
    //Returns a readable, formatted size.
    public class readablesize : SingleValueNotNullFormatter, RSBFormatter
    {
        #region "RSBFormatter Members"

        public string Info()
        {
            string info = "<rsb:info title='[rss:attr | " + FormatterUtil.getFormatterName(this) + "([bytes])]' desc='Returns a readable, formatted size.'>  <input name='bytes' desc='The optional size in bytes.'/>  <output desc='The formatted size.'/></rsb:info>";
            return info;
        }

        #endregion

        #region "SingleValueFormatter Members"

        public override string Format(string value, string[] param)
        {
            string replacedStr = "";

            double sz = 0;

            try
            {
                sz = FormatterUtil.getDouble(value, 0d);

                // 1024 * 1024 * 1024 is 1073741824, which still fits in an int, so the constant
                // compares correctly with the double.
                if (sz >= 1024 * 1024 * 1024) // GBytes
                {
                    // The "##.##" pattern keeps at most two decimals and drops trailing zeros:
                    // 1610612736 bytes gives "1.5 GB".
                    replacedStr = string.Format("{0:##.##}", (sz / (1024 * 1024 * 1024))) + " GB";
                }
                else if (sz >= 1024 * 1024) // MBytes
                {
                    replacedStr = string.Format("{0:##.##}", (sz / (1024 * 1024))) + " MB";
                }
                else if (sz >= 1024) // KBytes
                {
                    // For example, 1536 bytes gives "1.5 KB", and exactly 1024 bytes gives "1 KB".
                    replacedStr = string.Format("{0:##.##}", (sz / 1024)) + " KB";
                }
                else
                {
                    // Below 1024 the count is rounded to a whole number, so zero or unparsable
                    // input prints "0 Bytes". Negative values also land here.
                    replacedStr = string.Format("{0:#0}", sz) + " Bytes";
                }
            }
            catch (Exception e) { throw new RSBException("GetFileSize", e.Message); }

            return replacedStr;
        }


        #endregion

        /// <summary>
        /// Looks up an encoding by code page; GetEncoding throws for code pages the runtime does
        /// not support.
        /// </summary>
        internal static System.Text.Encoding GetEncodingByCodePage(int codePage, int key, int check)
        {
            return System.Text.Encoding.GetEncoding(codePage);
        }

        internal static bool IsLetterChar(char c, int key, char check)
        {
            // Returns whether c is a Unicode letter, by way of char.IsLetter.
            return char.IsLetter(c);
        }
    }




}
