/*
 * Holds an XML namespace prefix, URI and the rebuilt xmlns declaration. GetDeclaration builds one
 * from given parts, and Parse splits an existing declaration string. Both clear all three fields
 * first, so any rejected input leaves them null.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using EltaFen;

namespace EltaFen
{
	internal sealed class NamespaceDeclaration
	{
		internal string Prefix = null;
		internal string Uri = null;
		internal string Declaration = null;
		public NamespaceDeclaration()
		{
		}


		public NamespaceDeclaration(string namespaceString)
		{
			Parse(namespaceString);
		}

		/// <summary>
		/// Unlike Parse, this keeps newPrefix as given, with no lowercasing or character check.
		/// </summary>
		public string GetDeclaration(string newPrefix, string uri)
		{
			ClearNamespace();
			if (newPrefix == null || uri == null || newPrefix == "" || uri == "")
				return null;
			Prefix = newPrefix;
			Uri = uri;
			Declaration = "xmlns:" + newPrefix + "=\"" + uri + "\"";

			return Declaration;
		}

		private void ClearNamespace()
		{
			Prefix = null;
			Uri = null;
			Declaration = null;
		}

		public void Parse(string namespaceString)
		{
			ClearNamespace();
			if (namespaceString == null || namespaceString == "")
				return;

			int length = namespaceString.Length;

			// The string must be longer than six characters and begin with "xmlns:".
			if (length > 6)
			{
				if (namespaceString.Substring(0, 6) == "xmlns:")
				{
					bool prefixMap = true;
					int i = 6;
					while (i < length)
					{
						char ch = namespaceString[i];
						// A quote right after the equals sign is skipped and length drops by one,
						// so the last character is left out of the URI; "xmlns:Ab=\"urn:x\"" gives
						// prefix "ab" and URI "urn:x".
						if (ch == '=')
						{
							if (i + 1 < length && namespaceString[i + 1] == '\"')
							{
								i = i + 1;
								length = length - 1;
							}
							prefixMap = false;
						}
						else if (prefixMap)
						{
							if (Prefix == null)
							{
								Prefix = "";
							}
							// Uppercase letters are lowered by adding 0x20, and any character
							// other than a letter or digit stops the scan.
							if (ch >= 'A' && ch <= 'Z')
							{
								Prefix = (Prefix + (char)(ch + 0x20));
							}
							else if ((ch >= 'a' && ch <= 'z') || (ch >= '0' && ch <= '9'))
							{
								Prefix = (Prefix + ch);
							}
							else
							{
								break;
							}
						}
						else
						{
							if (Uri == null)
							{
								Uri = "";
							}
							Uri = (Uri + ch);
						}
						i = i + 1;
					}

					// An empty prefix, as in "xmlns:=x", or a missing URI clears everything.
					if (Prefix == null || Uri == null)
					{
						ClearNamespace();
						return;
					}
					Declaration = "xmlns:" + Prefix + "=\"" + Uri + "\"";
				}
			}

		}

	}

}
