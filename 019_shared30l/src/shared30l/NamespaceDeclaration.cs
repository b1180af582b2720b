/*
 * Builds and parses XML namespace declarations of the form xmlns:prefix="uri", keeping the prefix,
 * URI and full declaration text in three fields. CreateDeclaration and ParseDeclaration each start
 * by clearing all three. An instance therefore reflects only its most recent call, and a rejected
 * input leaves every field null. The string constructor simply runs ParseDeclaration.
 */
using sysnet30 = System.Net;
using sysio30 = System.IO;
using sys30 = System;
using sbscore30 = MelmeTro;
using sysRSBTML30 = MelmeTro.RSBTemplatePanel;
using sysc30 = System.Collections;
using sysu30 = System.Uri;

using System;

namespace shared30l
{


    internal sealed class NamespaceDeclaration
    {
        internal string Prefix = null;
        internal string Declaration = null;
        internal string Uri = null;

        public NamespaceDeclaration()
        {
        }

        public NamespaceDeclaration(string declaration)
        {
            this.ParseDeclaration(declaration);
        }

        public string CreateDeclaration(string prefix, string uri)
        {
            this.Clear();
            
            // A null or empty prefix or uri returns null and leaves all fields cleared.
            if (!(prefix != null & uri != null) || StringChecks.p(prefix, "", 394, 489) || StringChecks.p(uri, "", 779, 872))
            {
                return null;
            }
            else
            {
                // The prefix is stored exactly as given, while ParseDeclaration lower-cases
                // letters.
                this.Prefix = prefix;
                this.Uri = uri;
                NamespaceDeclaration target = this;
                string[] parts = new string[5];
                parts[0] = "xmlns:";
                parts[1] = prefix;
                parts[2] = "=\"";
                parts[3] = uri;
                parts[4] = "\"";
                target.Declaration = MetadataSection.ConcatStrings(parts, 44, 65);

                return this.Declaration;
            }
        }

        private void Clear()
        {
            this.Prefix = null;
            this.Uri = null;
            this.Declaration = null;
        }

        public void ParseDeclaration(string text)
        {
            this.Clear();
            
            if (!(text != null && !StringChecks.p(text, "", 665, 762)))
            {
                return;
            }
            else
            {
                int length = StringChecks.e(text, 116, 23);
                
                if (length > 6 && StringChecks.p(AttributeNameMatcher.o(text, 0, 6), "xmlns:", 837, 806))
                {
                    bool inPrefix = true;
                    // Scanning starts at index 6, immediately after the six characters of xmlns:
                    // tested above.
                    int index = 6;
                    
                    while (index < length)
                    {
                        char c = Asn1Object.GetCharAt(text, index, 106, 102);
                        
                        // At "=" the scan switches to the URI. If a quote follows, the index skips
                        // it and length shrinks by one, which drops the final character from the
                        // URI. For xmlns:a="u" (length 11), the quote at 8 is skipped, length
                        // becomes 10, and only "u" at index 9 is copied.
                        if (c == '=')
                        {
                            if (index + 1 < length && Asn1Object.GetCharAt(text, index + 1, 756, 760) == '"')
                            {
                                ++index;
                                --length;
                            }

                            inPrefix = false;
                        }
                        else if (inPrefix)
                        {
                            if (this.Prefix == null)
                            {
                                this.Prefix = "";
                            }

                            // Upper-case ASCII letters are lowered by adding 32. Any other
                            // character outside a-z and 0-9 ends the scan while Uri is still null,
                            // so the whole parse is cleared.
                            if (c >= 'A' && c <= 'Z')
                            {
                                this.Prefix = ODataQueryWriter.ConcatValues(this.Prefix, (object)(char)((int)c + 32), 957, 933);
                            }
                            else
                            {
                                if ((c < 'a' || c > 'z') && (c < '0' || c > '9'))
                                {
                                    break;
                                }

                                this.Prefix = ODataQueryWriter.ConcatValues(this.Prefix, (object)c, 590, 598);
                            }
                        }
                        else
                        {
                            if (this.Uri == null)
                            {
                                this.Uri = "";
                            }

                            this.Uri = ODataQueryWriter.ConcatValues(this.Uri, (object)c, 529, 521);
                        }

                        ++index;
                    }

                    // Input with no "=", no prefix characters or no URI characters leaves a field
                    // null and is rejected as a whole.
                    if (this.Prefix == null || this.Uri == null)
                    {
                        this.Clear();
                    }
                    else
                    {
                        NamespaceDeclaration target = this;
                        string[] parts = new string[5];
                        parts[0] = "xmlns:";
                        parts[1] = this.Prefix;
                        parts[2] = "=\"";
                        parts[3] = this.Uri;
                        parts[4] = "\"";
                        // The declaration is rebuilt from the normalised parts, so
                        // xmlns:AB="urn:x" yields xmlns:ab="urn:x".
                        target.Declaration = string.Concat(parts);
                    }
                }
            }
        }
    }
}
