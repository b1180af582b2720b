/*
 * Holds one XML namespace declaration as Prefix, Uri and the text xmlns:prefix="uri". Declare
 * builds the declaration from its parts, and Parse reads it from text. Both clear the previous
 * state first, so a failed call leaves all three fields null.
 */
using System;

namespace FormulaEngine
{

    internal sealed class NamespaceDeclaration
    {

        internal string Prefix = null;
        internal string Declaration = null;
        internal string Uri = null;

        public NamespaceDeclaration()
        {
        }

        public NamespaceDeclaration(string exp)
        {
            Parse(exp);
        }

        public string Declare(string prefix, string ns)
        {

            clear();

            // A null or empty prefix or namespace returns null with every field already cleared.
            if ((prefix == null) || (ns == null) || prefix.Equals("") || ns.Equals(""))
            {
                return null;
            }

            this.Prefix = prefix;
            this.Uri = ns;

            this.Declaration = "xmlns:" + prefix + "=\"" + ns + "\"";

            return this.Declaration;

        }

        private void clear()
        {
            this.Prefix = null;
            this.Uri = null;
            this.Declaration = null;
        }

        /// <summary>
        /// Given xmlns:Ab="v", uppercase prefix letters are lowered, giving Prefix "ab". At '='
        /// followed by a quote, the quote is skipped and len shrinks by one, so the closing quote
        /// is excluded and Uri becomes "v". Any prefix character other than a letter or digit ends
        /// the scan with Uri still null, which clears everything. Text without a leading "xmlns:"
        /// and a non-empty remainder leaves all fields null.
        /// </summary>
        public void Parse(string exp)
        {

            clear();

            if ((exp == null) || exp.Equals(""))
            {
                return;
            }

            int len = exp.Length;
            if ((len > 6) && (TextHelper.Slice(exp, 0, 6).Equals("xmlns:")))
            {
                bool bPrefix = true;
                for (int i = 6; i < len; i++)
                {
                    char c = exp[i];

                    if (c == '=')
                    {
                        if ((i + 1 < len) && (exp[i + 1] == '"'))
                        {
                            i++;
                            len--;
                        }
                        bPrefix = false;
                        continue;
                    }

                    if (bPrefix) // Get prefix
                    {
                        if (this.Prefix == null)
                        {
                            this.Prefix = "";
                        }
                        if (c >= 'A' && c <= 'Z')
                        {
                            this.Prefix += (char)(c + 32);
                        }
                        else if ((c >= 'a' && c <= 'z') || (c >= '0' && c <= '9'))
                        {
                            this.Prefix += c;
                        }
                        else
                        {
                            break;
                        }
                    }
                    else // Get namespace
                    {
                        if (this.Uri == null)
                        {
                            this.Uri = "";
                        }
                        this.Uri += c;
                    }
                }

                if ((this.Prefix == null) || (this.Uri == null))
                {
                    clear();
                }
                else
                {
                    this.Declaration = "xmlns:" + this.Prefix + "=\"" + this.Uri + "\"";
                }
            }

        }

    }

}
