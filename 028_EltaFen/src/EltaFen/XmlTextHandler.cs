/*
 * Extracts the character data from an XML string. TransformXml wraps the input in an <xmlInput>
 * element and hands it to an SgmlMarkupReader, which reports parse events back to this same
 * object. Only FireCharacters keeps anything: it adds each text run to the shared holder, so
 * markup, comments, processing instructions and ignorable whitespace are left out of the returned
 * string. If parsing throws, the input is returned unchanged.
 */
using System;
using System.Web;
using nsoftware.Sys.Internal.Public;



	namespace EltaFen
	{
		//============================================================================
		// Module EltaFen
		//============================================================================


		//============================================================================
		// Class XmlTextHandler
		//============================================================================
		internal sealed partial class XmlTextHandler : IXmlEvents
		{
			private Utf8StringValue.ContentHolder holder;

			public XmlTextHandler()
			{
				holder = new Utf8StringValue.ContentHolder();
				// Starts as an empty string so the content is never null before the first
				// transform.
				holder.Content = "";
			}

			public string TransformXml(string xml)
			{
				// Cleared on every call so text gathered by an earlier transform does not carry
				// over into this one.
				holder.Content = "";
				try
				{
					// The handler is passed as both reader arguments, so every event the reader
					// raises lands in the Fire methods below.
					SgmlMarkupReader reader = new SgmlMarkupReader(this, this);
					// Wrapping the input in one outer element gives the reader a single root, even
					// when xml holds several top-level elements or bare text.
					reader.H(AttributeEncoder.JoinText<string, string, string>("<xmlInput>", xml, "</xmlInput>", 'ʎ', 728));
				}
				catch (Exception)
				{
					// On any failure the partial text gathered so far is discarded, so malformed
					// markup yields the original string.
					holder.Content = xml;
				}
				return holder.Content;
			}
			public void FireCharacters(string text)
			{
				// Each text event is joined onto the content gathered so far, so text runs come
				// out in the order the reader reports them.
				holder.Content = EventDispatcher.JoinPair<string, string>(holder.Content, text, 276, 336);
			}
			/// <summary>
			/// The remaining handlers are empty, which is what drops tags, comments, errors and
			/// ignorable whitespace from the result.
			/// </summary>
			public void FireComment(string text)
			{

			}
			public void FireEndElement(string namespaceUri, string localName, string qualifiedName, bool isEmpty)
			{

			}
			public void FireEndPrefixMapping(string prefix)
			{

			}
			public void FireError(int code, string description)
			{

			}
			public void FireEvalEntity(string entity, string[] values)
			{

			}
			public void FireIgnorableWhitespace(string text)
			{

			}
			public void FireMeta(string text)
			{

			}
			public void FirePI(string text)
			{

			}
			public void FireSpecialSection(string section, string text)
			{

			}
			public void FireStartElement(string namespaceUri, string localName, string qualifiedName, bool isEmpty)
			{

			}
			public void FireStartPrefixMapping(string prefix, string uri)
			{

			}

			internal static CERT_TRUST_STATUS GetCertTrustStatus(IntPtr certificate, short seed, int salt)
			{
				return CertMgrLib.GetTrustStatus(certificate);
			}

			/// <summary>
			/// A null type throws NullReferenceException when AssemblyQualifiedName is read.
			/// </summary>
			internal static string GetTypeName<T0>(T0 type, short seed, char salt) where T0 : Type
			{
				return type.AssemblyQualifiedName;
			}
		}
	}
