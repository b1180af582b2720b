/*
 * Builds and parses xmlns:prefix="uri" namespace declarations and keeps the last result in Prefix,
 * Uri and Declaration. Both BuildDeclaration and Parse clear the fields first, so a failed call
 * leaves all three null instead of mixing old and new values.
 */
namespace App.Metadata
{
	using System;
	using MelmeTro;

	internal sealed class XmlNamespaceDeclaration
	{
		internal string Prefix = null;
		internal string Declaration = null;
		internal string Uri = null;

		public XmlNamespaceDeclaration()
		{
		}

		public XmlNamespaceDeclaration(string declaration)
		{
			Parse(declaration);
		}

		/// <summary>
		/// Returns null when either part is null or empty; ("dc", "urn:x") gives xmlns:dc="urn:x".
		/// </summary>
		public string BuildDeclaration(string prefix, string uri)
		{
			Clear();

            bool valid = prefix != null && uri != null && !prefix.Equals("") && !uri.Equals("");
			if (valid == false)
            {
				return null;
            }

            Prefix = prefix;
            Uri = uri;
            Declaration = "xmlns:" + prefix + "=\"" + uri + "\"";

            return Declaration;
		}

		private void Clear()
		{
			Prefix = null;
			Uri = null;
			Declaration = null;
		}

		public void Parse(string declaration)
		{
			Clear();

            bool matches = declaration != null && !declaration.Equals("");

            if (matches == false)
            {
                return;
            }

            int length = declaration.Length;

            // Only text longer than six characters that starts with xmlns: is read; anything else
            // leaves all fields null.
            matches = length > 6 && StringHelper.Substring(declaration, 0, 6).Equals("xmlns:") == true;
            if (matches == true)
            {
                bool inPrefix = true;
				for (int index = 6; index < length; index++)
				{
					char ch = declaration[index];
                    matches = ch == '=';
					if (matches == true)
					{
                        // A quote right after = is skipped, and length shrinks by one so the final
                        // character, the closing quote, is left out: xmlns:a="u" yields prefix a
                        // and uri u. Without the opening quote, as in xmlns:a=u, the last
                        // character is kept.
                        matches = index + 1 < length && declaration[index + 1] == '\"';
                        if (matches == true)
                        {
                            index += 1;
                            length -= 1;
                        }

                        inPrefix = false;
					}
					else
					{
                        matches = inPrefix == true;
                        if (matches == true)
                        {
                            matches = Prefix == null;
                            if (matches == true)
                            {
                                Prefix = "";
                            }

                            // Prefix letters are lowercased by adding 32 to A-Z, so xmlns:DC=...
                            // gives dc. Any character other than a letter or digit ends the scan.
                            matches = ch >= 'A' && ch <= 'Z';
                            if (matches == true)
                            {
                                Prefix += (char)(ch + 32);
                            }
                            else
                            {
                                matches = (ch >= 'a' && ch <= 'z') || (ch >= '0' && ch <= '9');
                                if (matches == true)
                                {
                                    Prefix += ch;
                                }
                                else
                                {
                                    break;
                                }
                            }
                        } else
                        {
                            matches = Uri == null;
                            if (matches == true)
                            {
                                Uri = "";
                            }

                            Uri += ch;
						}
					}
				}

                // If no = was reached, the scan stopped inside the prefix or the prefix was empty,
                // everything is cleared. Otherwise Declaration is rebuilt from the normalised
                // parts, always with quotes.
                matches = Prefix == null || Uri == null;
                if (matches == true)
                {
                    Clear();
                }
                else
                {
                    Declaration = "xmlns:" + Prefix + "=\"" + Uri + "\"";
                }
			}
		}
	}
}
