/*
 * Holds the parts of an XML-DSig Signature element and converts between those parts and the
 * signature XML text. ProcessSignature parses SignatureXml into the id, algorithm names, signature
 * value, References list and key info. BuildSignatureXml goes the other way and writes
 * SignatureXml from those fields. Algorithm attribute values are converted to a stored form on
 * parse and back on build. GetLocalName and BuildIndexedPath both return text from the shared
 * secondaryBuffer, so each result must be used before the next call to either.
 */
namespace QuadeRix;
internal sealed class SignatureBuilder : XmlCryptoAlgorithms
{
	public TextBuffer2 SignatureId = new TextBuffer2();

	public TextBuffer2 CanonicalizationMethod = new TextBuffer2();

	public TextBuffer2 SignatureMethod = new TextBuffer2();

	public TextBuffer2 SignatureValue = new TextBuffer2();

	public TextBuffer2 SignatureXml = new TextBuffer2();

	/// <summary>
	/// SignedInfoBuilder entries. Each one keeps its URI through SetNameValue, its digest through
	/// SetKeyInfoValue, its comma-joined transforms through SetCanonicalizationMethod and its
	/// comma-joined prefix lists through SetSignatureIdValue.
	/// </summary>
	public ElementList References = new ElementList();

	public KeyInfoBuilder Writer = new KeyInfoBuilder();

	public SignatureBuilder()
	{
		secondaryBuffer = new TextBuffer2();
		// Starts from the defaults C14nName and RsaSha1Name with no references.
		Reset();
	}

	public override void Reset()
	{
		ResetState(keepKeyInfo: false);
	}

	public void ResetState(bool keepKeyInfo)
	{
		SignatureId.Reset();
		CanonicalizationMethod.Set(C14nName);
		SignatureMethod.Set(RsaSha1Name);
		SignatureValue.Reset();
		SignatureXml.Reset();
		ListClearer.ClearList<System.Collections.ArrayList>(References, 'ĭ', 'ž');
		// With keepKeyInfo true the key info builder keeps its state; only Reset clears it through
		// FinalizeParser.
		if (keepKeyInfo)
		{
			return;
		}
		Writer.FinalizeParser();
	}

	public void ProcessSignature(TransformBase transform, CertificateRecord certificate)
	{
		XmlParser parser = new XmlParser(null, new object());
		SetDefaultNamespace("Parsing signature element:");
		SetDefaultNamespace(SignatureXml.GetText());
		// A DOM is built so the XPath lookups below can read the parsed signature.
		parser.SetBuildDom(true);
		parser.AppendXPath(SignatureXml.GetText());
		AppendOptionalValue(parser, "/Signature", "id", SignatureId);
		AppendOptionalValue(parser, "/Signature/SignedInfo/CanonicalizationMethod", "Algorithm", CanonicalizationMethod);
		AppendOptionalValue(parser, "/Signature/SignedInfo/SignatureMethod", "Algorithm", SignatureMethod);
		// Unlike the optional values above, the signature value is read through
		// AppendCheckedValue.
		AppendCheckedValue(parser, "/Signature/SignatureValue", SignatureValue);
		ParseReferences(parser);
		// The Algorithm attribute values are converted in place into the stored form that
		// BuildSignatureXml converts back when writing.
		AppendC14nVariantName(CanonicalizationMethod.GetText(), CanonicalizationMethod);
		AppendSignatureMethodName(SignatureMethod.GetText(), SignatureMethod);
		SetDefaultNamespace("Finished parsing signature element:");
		SetDefaultNamespace(FormatWithDelimiter("SignatureId            =", SignatureId.GetText()));
		SetDefaultNamespace(FormatWithDelimiter("CanonicalizationMethod =", CanonicalizationMethod.GetText()));
		SetDefaultNamespace(FormatWithDelimiter("SignatureMethod        =", SignatureMethod.GetText()));
		SetDefaultNamespace(FormatWithDelimiter("SignatureValue         =", SignatureValue.GetText()));
		ReportReferences();
		// The last argument is false when the signature method contains HmacSha1Name and true
		// otherwise.
		Writer.ParseKeyInfo(transform, parser, SignatureXml.GetText(), "/Signature", certificate, !ContainsText(SignatureMethod.GetText(), XmlCryptoAlgorithms.HmacSha1Name));
	}

	public void BuildSignatureXml()
	{
		TextBuffer2 xml = new TextBuffer2();
		TextBuffer2 idAttribute = new TextBuffer2();
		TextBuffer2 c14nUri = new TextBuffer2();
		TextBuffer2 signatureMethodUri = new TextBuffer2();
		TextBuffer2 keyInfo = new TextBuffer2();
		// The Id attribute is written only for a non-empty SignatureId.
		if (SignatureId.GetLength() > 0)
		{
			idAttribute.Set(FormatWithOneArg("Id=\"{0}\"", SignatureId.GetText()));
		}
		AppendC14nAlgorithmUri(CanonicalizationMethod.GetText(), c14nUri);
		AppendSignatureAlgorithmUri(SignatureMethod.GetText(), signatureMethodUri);
		// Key info is written with a flag telling whether a signature value is present.
		Writer.WriteKeyInfo(keyInfo, SignatureValue.GetLength() > 0);
		xml.Append(FormatWithTwoArgs("<ds:Signature {0}xmlns:ds=\"{1}\">", idAttribute.GetText(), "http://www.w3.org/2000/09/xmldsig#"));
		xml.Append("<ds:SignedInfo>");
		xml.Append(FormatWithOneArg("<ds:CanonicalizationMethod Algorithm=\"{0}\"></ds:CanonicalizationMethod>", c14nUri.GetText()));
		xml.Append(FormatWithOneArg("<ds:SignatureMethod Algorithm=\"{0}\"></ds:SignatureMethod>", signatureMethodUri.GetText()));
		for (int i = 0; i < References.GetCount(); i++)
		{
			SignedInfoBuilder reference = (SignedInfoBuilder)References.GetItem(i);
			StringList transforms = new StringList();
			StringList prefixLists = new StringList();
			TextBuffer2 digestUri = new TextBuffer2();
			// Transforms and prefix lists are split on commas, the same form ParseReferences joins
			// them in. Transform entries are then replaced in place by the values written as
			// Algorithm.
			CopyTokensUntilEnd(reference.GetCanonicalizationMethod(), ",", transforms);
			CopyTokensWithFlag(reference.GetSignatureIdValue(), ",", prefixLists);
			for (int j = 0; j < transforms.S(); j++)
			{
				TextBuffer2 transformName = new TextBuffer2();
				AppendTransformName(transforms.G(j), transformName);
				transforms.H(j, transformName.GetText());
			}
			AppendDigestUri(reference.GetDigestMethod(), digestUri);
			// When AddSignedElementId returns more than 0, an enabled reference writes its name as
			// the URI and any other reference writes '#' plus the name; otherwise the URI is
			// empty.
			if (AddSignedElementId(reference.GetNameValue()) > 0)
			{
				if (reference.IsEnabled())
				{
					xml.Append(FormatWithOneArg("<ds:Reference URI=\"{0}\">", reference.GetNameValue()));
				}
				else
				{
					xml.Append(FormatWithOneArg("<ds:Reference URI=\"#{0}\">", reference.GetNameValue()));
				}
			}
			else
			{
				xml.Append("<ds:Reference URI=\"\">");
			}
			xml.Append("<ds:Transforms>");
			// The enveloped-signature transform is always written first, and matching list entries
			// are skipped below so it is not repeated.
			xml.Append(FormatWithOneArg("<ds:Transform Algorithm=\"{0}\"></ds:Transform>", EnvelopedSignatureUri));
			for (int k = 0; k < transforms.S(); k++)
			{
				if (!ContainsText(transforms.G(k), EnvelopedSignatureUri))
				{
					xml.Append(FormatWithOneArg("<ds:Transform Algorithm=\"{0}\">", transforms.G(k)));
					// Prefix lists pair with transforms by position, so they are used only when
					// both lists have the same count. For example, two transforms with one prefix
					// entry write no InclusiveNamespaces element at all. A paired entry that still
					// has length after X adds the element.
					if (transforms.S() == prefixLists.S())
					{
						TextBuffer2 prefixList = new TextBuffer2();
						prefixList.Set(prefixLists.G(k));
						prefixList.X();
						if (prefixList.GetLength() > 0)
						{
							xml.Append(FormatWithOneArg("<ec:InclusiveNamespaces xmlns:ec=\"http://www.w3.org/2001/10/xml-exc-c14n#\" PrefixList=\"{0}\"/>", prefixLists.G(k)));
						}
					}
					xml.Append("</ds:Transform>");
				}
			}
			xml.Append("</ds:Transforms>");
			xml.Append(FormatWithOneArg("<ds:DigestMethod Algorithm=\"{0}\"></ds:DigestMethod>", digestUri.GetText()));
			// The digest written here is the value stored on the reference with SetKeyInfoValue.
			xml.Append(FormatWithOneArg("<ds:DigestValue>{0}</ds:DigestValue>", reference.GetKeyInfoValue()));
			xml.Append("</ds:Reference>");
		}
		xml.Append("</ds:SignedInfo>");
		xml.Append(FormatWithOneArg("<ds:SignatureValue>{0}</ds:SignatureValue>", SignatureValue.GetText()));
		xml.Append(keyInfo.GetText());
		xml.Append("</ds:Signature>");
		SignatureXml.Set(xml.GetText());
	}

	public void ReportReferences()
	{
		SetDefaultNamespace(FormatIntegerArg("{0} references in the signature:", References.GetCount()));
		for (int i = 0; i < References.GetCount(); i++)
		{
			SignedInfoBuilder reference = (SignedInfoBuilder)References.GetItem(i);
			SetDefaultNamespace(FormatIntegerArg("Reference {0}:", i));
			SetDefaultNamespace(FormatWithDelimiter("XMLElement      =", reference.GetBaseUri()));
			SetDefaultNamespace(FormatWithDelimiter("URI             =", reference.GetNameValue()));
			SetDefaultNamespace(FormatWithDelimiter("DigestAlgorithm =", reference.GetDigestMethod()));
			SetDefaultNamespace(FormatWithDelimiter("DigestValue     =", reference.GetKeyInfoValue()));
			SetDefaultNamespace(FormatWithDelimiter("Transforms      =", reference.GetCanonicalizationMethod()));
		}
	}

	private void ParseReferences(XmlParser parser)
	{
		string text = "/Signature/SignedInfo";
		// A signature without SignedInfo yields no references.
		if (!parser.ExistsNode(text))
		{
			return;
		}
		parser.ValidateXPath(text);
		// The child count of SignedInfo bounds the loop, and children whose local name is not
		// Reference are skipped.
		int count = parser.GetNodeIndex();
		for (int i = 0; i < count; i++)
		{
			// SignedInfo is selected again each round because the body selects other paths.
			parser.ValidateXPath(text);
			if (!ContainsText(GetLocalName(parser, i), "Reference"))
			{
				continue;
			}
			SignedInfoBuilder reference = new SignedInfoBuilder();
			TextBuffer2 referencePath = new TextBuffer2();
			TextBuffer2 uri = new TextBuffer2();
			TextBuffer2 digestMethod = new TextBuffer2();
			TextBuffer2 digestValue = new TextBuffer2();
			TextBuffer2 algorithm = new TextBuffer2();
			TextBuffer2 transforms = new TextBuffer2();
			TextBuffer2 prefixLists = new TextBuffer2();
			TextBuffer2 prefixList = new TextBuffer2();
			// The index counts all SignedInfo children, not only Reference ones, so the path
			// addresses the same child GetLocalName checked.
			referencePath.Set(BuildIndexedPath(text, "/", i));
			AppendOptionalValue(parser, referencePath.GetText(), "URI", uri);
			AppendOptionalValue(parser, FormatWithDelimiter(referencePath.GetText(), "/DigestMethod"), "Algorithm", digestMethod);
			AppendCheckedValue(parser, FormatWithDelimiter(referencePath.GetText(), "/DigestValue"), digestValue);
			AppendDigestMethodName(digestMethod.GetText(), digestMethod);
			string text2 = FormatWithDelimiter(referencePath.GetText(), "/Transforms");
			if (parser.ExistsNode(text2))
			{
				parser.ValidateXPath(text2);
				int transformCount = parser.GetNodeIndex();
				for (int j = 0; j < transformCount; j++)
				{
					parser.ValidateXPath(FormatWithDelimiter(referencePath.GetText(), "/Transforms"));
					if (!ContainsText(GetLocalName(parser, j), "Transform"))
					{
						continue;
					}
					TextBuffer2 transformPath = new TextBuffer2();
					transformPath.Set(BuildIndexedPath(referencePath.GetText(), "/Transforms/", j));
					parser.ValidateXPath(transformPath.GetText());
					AppendOptionalValue(parser, transformPath.GetText(), "Algorithm", algorithm);
					AppendCanonicalMethod(algorithm.GetText(), algorithm);
					// Separators go into both lists together, and each transform adds one prefix
					// entry, empty when none was read. This keeps the two comma lists aligned for
					// BuildSignatureXml. For example, two transforms with a PrefixList only on the
					// second give a comma followed by that list.
					if (j > 0)
					{
						transforms.Append(",");
						prefixLists.Append(",");
					}
					transforms.Append(algorithm.GetText());
					transformPath.Append("/InclusiveNamespaces");
					// Reset for each transform so one transform's PrefixList is not carried into
					// the next.
					prefixList.Reset();
					AppendOptionalValue(parser, transformPath.GetText(), "PrefixList", prefixList);
					prefixLists.Append(prefixList.GetText());
				}
			}
			reference.SetNameValue(uri.GetText());
			reference.SetDigestMethod(digestMethod.GetText());
			reference.SetKeyInfoValue(digestValue.GetText());
			reference.SetCanonicalizationMethod(transforms.GetText());
			reference.SetSignatureIdValue(prefixLists.GetText());
			SessionHandler.CollectState<System.Collections.ArrayList, object>(References, reference, 543, 634);
		}
	}

	private string GetLocalName(XmlParser parser, int index)
	{
		// Everything up to and including the first colon is dropped, so "ds:Reference" becomes
		// "Reference"; a name without a colon comes back whole.
		secondaryBuffer.Set(((XmlNode)parser.Ql().k(index)).GetPrefix());
		int colon = secondaryBuffer.IndexOf(":");
		if (colon >= 0)
		{
			secondaryBuffer.db(colon + 1);
		}
		return secondaryBuffer.GetText();
	}

	private string BuildIndexedPath(string path, string separator, int index)
	{
		secondaryBuffer.Set(path);
		secondaryBuffer.Append(separator);
		secondaryBuffer.Append("[");
		// The bracketed number is index + 1, which turns the zero-based loop index into the
		// one-based position used in the path.
		secondaryBuffer.v(index + 1);
		secondaryBuffer.Append("]");
		return secondaryBuffer.GetText();
	}
}
