/*
 * Turns one child element of a package property part into a flat record of strings, with accessors
 * and a Clone that copies every field. A "property" element in the custom-properties namespace
 * takes fmtid, pid and name from its attributes and its kind and text from its first child
 * element. Any other element keeps its own name, lookup text and namespace, takes its kind from a
 * "type" attribute and its text from itself.
 */
using System;

namespace QuadeRix
{
	internal sealed class DocumentProperty
	{
		private string kind;

		private string source;

		/// <summary>
		/// Holds five of the seven values; kind and source are separate fields, and each Get/Set
		/// pair below reads or writes exactly one value.
		/// </summary>
		private DotStuffedFileReader.ConnectionInfo info = new DotStuffedFileReader.ConnectionInfo();

		public DocumentProperty()
		{
		}

		internal DocumentProperty(XmlNode node)
		{
			info.H = node.GetValueText();
			info.q = node.GetLookupText();
			info.D = node.GetNamespace() as string;
			kind = "";
			info.f = "";
			source = "";
			if (TextHelper2.Matches<string, string>(info.H, "property", 187, 140) && TextHelper2.Matches<string, string>("http://schemas.openxmlformats.org/officeDocument/2006/custom-properties", info.D, 444, 395))
			{
				// The namespace is emptied for custom properties, so OpcPackage.FindProperty finds
				// them with an empty format.
				info.D = "";
				for (int i = 0; i < node.children.GetCount(); i++)
				{
					PropertyEntry attribute = (PropertyEntry)node.children.GetItem(i);
					if (TextHelper2.Matches<string, string>(attribute.GetKey(), "fmtid", 1020, 971))
					{
						source = attribute.GetContent();
					}
					else if (TextHelper2.Matches<string, string>(attribute.GetKey(), "pid", 263, 304))
					{
						info.f = attribute.GetContent();
					}
					else if (TextHelper2.Matches<string, string>(attribute.GetKey(), "name", 140, 187))
					{
						info.H = attribute.GetContent();
					}
				}
				// The first child carries the value: its element name becomes the kind and its
				// text the property text.
				XmlNode valueNode = (XmlNode)node.GetOsMajorVersion();
				kind = valueNode.GetValueText();
				info.S = ReadText(valueNode);
			}
			else
			{
				for (int i = 0; i < node.children.GetCount(); i++)
				{
					PropertyEntry attribute = (PropertyEntry)node.children.GetItem(i);
					if (TextHelper2.Matches<string, string>(attribute.GetKey(), "type", 743, 720))
					{
						kind = attribute.GetContent();
					}
				}
				info.S = ReadText(node);
			}
		}

		public string GetKind()
		{
			return kind;
		}

		public void SetKind(string value)
		{
			kind = value;
		}

		public string GetName()
		{
			return info.H;
		}

		public void SetName(string value)
		{
			info.H = value;
		}

		public string GetIdentifier()
		{
			return info.q;
		}

		public void SetIdentifier(string value)
		{
			info.q = value;
		}

		/// <summary>
		/// Holds the element namespace, or "" for a custom property.
		/// </summary>
		public string GetValue()
		{
			return info.D;
		}

		public void SetValue(string value)
		{
			info.D = value;
		}

		/// <summary>
		/// Holds the text ReadText produced in the constructor.
		/// </summary>
		public string GetLinkTarget()
		{
			return info.S;
		}

		public void SetLinkTarget(string value)
		{
			info.S = value;
		}

		public string GetSource()
		{
			return source;
		}

		public void SetSource(string value)
		{
			source = value;
		}

		/// <summary>
		/// Holds the pid attribute of a custom property, or "" for other elements.
		/// </summary>
		public string GetComment()
		{
			return info.f;
		}

		public void SetComment(string value)
		{
			info.f = value;
		}

		public object Clone()
		{
			DocumentProperty copy = new DocumentProperty();
			copy.SetKind(kind);
			copy.SetName(info.H);
			copy.SetIdentifier(info.q);
			copy.SetValue(info.D);
			copy.SetLinkTarget(info.S);
			copy.SetComment(info.f);
			copy.SetSource(source);
			return copy;
		}

		/// <summary>
		/// Falls back to the first child's text when the node's own text is null or empty; any
		/// exception in that fallback leaves the original text.
		/// </summary>
		private static string ReadText(XmlNode node)
		{
			string text = node.GetTextContent();
			if (text == null || EncodeStream.GetStringLength<string>(text, 958, 905) == 0)
			{
				try
				{
					text = node.GetOsMajorVersion().GetTextContent();
				}
				catch (Exception)
				{
				}
			}
			return text;
		}
		/// <summary>
		/// Forwards to CertLib.FindCert with subject cast to string through object, so a T0 other
		/// than string throws InvalidCastException.
		/// </summary>
		internal static nint FindCertHandle<T0>(nint store, T0 subject, byte[] encoded, bool preferPrivateKey, char key, char check) where T0 : class { return nsoftware.Sys.Internal.Public.CertLib.FindCert(store, (string)(object)subject, encoded, preferPrivateKey); }
	}
}
