namespace QuadeRix;
/// <summary>
/// Holds one XML signature: its Id, canonicalization and signature methods, signature value,
/// references and key info. ProcessSignature fills the fields from SignatureXml, and
/// BuildSignatureXml writes them back into it.
/// </summary>
internal sealed class SignatureBuilder : XmlCryptoAlgorithms
{
	public TextBuffer2 SignatureId = new TextBuffer2();

	public TextBuffer2 CanonicalizationMethod = new TextBuffer2();

	public TextBuffer2 SignatureMethod = new TextBuffer2();

	public TextBuffer2 SignatureValue = new TextBuffer2();

	public TextBuffer2 SignatureXml = new TextBuffer2();

	public ElementList References = new ElementList();

	public KeyInfoBuilder Writer = new KeyInfoBuilder();

	public SignatureBuilder()
	{
		secondaryBuffer = new TextBuffer2();
		Reset();
	}

	public override void Reset()
	{
		ResetState(keepKeyInfo: false);
	}

	/// <summary>
	/// With keepKeyInfo true, Writer keeps its key-info state and only the signature fields and
	/// references are reset. The two method fields fall back to C14nName and RsaSha1Name rather
	/// than staying blank.
	/// </summary>
	public void ResetState(bool keepKeyInfo)
	{
		SignatureId.L();
		CanonicalizationMethod.L(C14nName);
		SignatureMethod.L(RsaSha1Name);
		SignatureValue.L();
		SignatureXml.L();
		ListClearer.ClearList<System.Collections.ArrayList>(References, 'ĭ', 'ž');
		if (keepKeyInfo)
		{
			return;
		}
		Writer.FinalizeParser();
	}

	/// <summary>
	/// SignatureXml must already hold the signature markup, because it is the only input parsed
	/// here. Key info is parsed last, and its final flag is false when SignatureMethod contains
	/// HmacSha1Name.
	/// </summary>
	public void ProcessSignature(TransformBase transform, CertificateRecord certificate)
	{
		XmlParser parser = new XmlParser(null, new object());
		SetDefaultNamespace("Parsing signature element:");
		SetDefaultNamespace(SignatureXml.y());
		parser.SetBuildDom(true);
		parser.AppendXPath(SignatureXml.y());
		AppendOptionalValue(parser, "/Signature", "id", SignatureId);
		AppendOptionalValue(parser, "/Signature/SignedInfo/CanonicalizationMethod", "Algorithm", CanonicalizationMethod);
		AppendOptionalValue(parser, "/Signature/SignedInfo/SignatureMethod", "Algorithm", SignatureMethod);
		AppendCheckedValue(parser, "/Signature/SignatureValue", SignatureValue);
		ParseReferences(parser);
		// Each method name is normalized from its own buffer back into the same buffer, so this
		// has to follow the raw reads above.
		AppendC14nVariantName(CanonicalizationMethod.y(), CanonicalizationMethod);
		AppendSignatureMethodName(SignatureMethod.y(), SignatureMethod);
		SetDefaultNamespace("Finished parsing signature element:");
		SetDefaultNamespace(FormatWithDelimiter("SignatureId            =", SignatureId.y()));
		SetDefaultNamespace(FormatWithDelimiter("CanonicalizationMethod =", CanonicalizationMethod.y()));
		SetDefaultNamespace(FormatWithDelimiter("SignatureMethod        =", SignatureMethod.y()));
		SetDefaultNamespace(FormatWithDelimiter("SignatureValue         =", SignatureValue.y()));
		ReportReferences();
		Writer.ParseKeyInfo(transform, parser, SignatureXml.y(), "/Signature", certificate, !ContainsText(SignatureMethod.y(), XmlCryptoAlgorithms.HmacSha1Name));
	}

	/// <summary>
	/// Each call replaces SignatureXml with freshly built markup. Per-reference transforms and
	/// prefix lists come from the comma-joined strings ParseReferences stored, and their positions
	/// match.
	/// </summary>
	public void BuildSignatureXml()
	{
		TextBuffer2 xml = new TextBuffer2();
		TextBuffer2 idAttribute = new TextBuffer2();
		TextBuffer2 c14nUri = new TextBuffer2();
		TextBuffer2 signatureMethodUri = new TextBuffer2();
		TextBuffer2 keyInfo = new TextBuffer2();
		if (SignatureId.j() > 0)
		{
			idAttribute.L(FormatWithOneArg("Id=\"{0}\"", SignatureId.y()));
		}
		AppendC14nAlgorithmUri(CanonicalizationMethod.y(), c14nUri);
		AppendSignatureAlgorithmUri(SignatureMethod.y(), signatureMethodUri);
		Writer.WriteKeyInfo(keyInfo, SignatureValue.j() > 0);
		xml.o(FormatWithTwoArgs("<ds:Signature {0}xmlns:ds=\"{1}\">", idAttribute.y(), "http://www.w3.org/2000/09/xmldsig#"));
		xml.o("<ds:SignedInfo>");
		xml.o(FormatWithOneArg("<ds:CanonicalizationMethod Algorithm=\"{0}\"></ds:CanonicalizationMethod>", c14nUri.y()));
		xml.o(FormatWithOneArg("<ds:SignatureMethod Algorithm=\"{0}\"></ds:SignatureMethod>", signatureMethodUri.y()));
		for (int i = 0; i < References.GetCount(); i++)
		{
			SignedInfoBuilder reference = (SignedInfoBuilder)References.GetItem(i);
			StringList transforms = new StringList();
			StringList prefixLists = new StringList();
			TextBuffer2 digestUri = new TextBuffer2();
			CopyTokensUntilEnd(reference.GetCanonicalizationMethod(), ",", transforms);
			CopyTokensWithFlag(reference.GetSignatureIdValue(), ",", prefixLists);
			for (int j = 0; j < transforms.S(); j++)
			{
				TextBuffer2 transformName = new TextBuffer2();
				AppendTransformName(transforms.G(j), transformName);
				transforms.H(j, transformName.y());
			}
			AppendDigestUri(reference.GetDigestMethod(), digestUri);
			// When AddSignedElementId returns a positive result, the name becomes the URI, with a
			// '#' added unless the reference IsEnabled. Otherwise the URI is empty, which in
			// XML-DSig refers to the whole document.
			if (AddSignedElementId(reference.GetNameValue()) > 0)
			{
				if (reference.IsEnabled())
				{
					xml.o(FormatWithOneArg("<ds:Reference URI=\"{0}\">", reference.GetNameValue()));
				}
				else
				{
					xml.o(FormatWithOneArg("<ds:Reference URI=\"#{0}\">", reference.GetNameValue()));
				}
			}
			else
			{
				xml.o("<ds:Reference URI=\"\">");
			}
			xml.o("<ds:Transforms>");
			// The enveloped-signature transform is always written first. Any enveloped entry in
			// the reference's own list is skipped below so it does not appear twice.
			xml.o(FormatWithOneArg("<ds:Transform Algorithm=\"{0}\"></ds:Transform>", EnvelopedSignatureUri));
			for (int k = 0; k < transforms.S(); k++)
			{
				if (!ContainsText(transforms.G(k), EnvelopedSignatureUri))
				{
					xml.o(FormatWithOneArg("<ds:Transform Algorithm=\"{0}\">", transforms.G(k)));
					// Prefix list k only belongs to transform k when both lists have the same
					// count. Otherwise no InclusiveNamespaces element is written for any
					// transform.
					if (transforms.S() == prefixLists.S())
					{
						TextBuffer2 prefixList = new TextBuffer2();
						prefixList.L(prefixLists.G(k));
						prefixList.X();
						if (prefixList.j() > 0)
						{
							xml.o(FormatWithOneArg("<ec:InclusiveNamespaces xmlns:ec=\"http://www.w3.org/2001/10/xml-exc-c14n#\" PrefixList=\"{0}\"/>", prefixLists.G(k)));
						}
					}
					xml.o("</ds:Transform>");
				}
			}
			xml.o("</ds:Transforms>");
			xml.o(FormatWithOneArg("<ds:DigestMethod Algorithm=\"{0}\"></ds:DigestMethod>", digestUri.y()));
			xml.o(FormatWithOneArg("<ds:DigestValue>{0}</ds:DigestValue>", reference.GetKeyInfoValue()));
			xml.o("</ds:Reference>");
		}
		xml.o("</ds:SignedInfo>");
		xml.o(FormatWithOneArg("<ds:SignatureValue>{0}</ds:SignatureValue>", SignatureValue.y()));
		xml.o(keyInfo.y());
		xml.o("</ds:Signature>");
		SignatureXml.L(xml.y());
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

	/// <summary>
	/// Reads every Reference under SignedInfo, with its URI, digest method and value, transforms
	/// and PrefixLists. If SignedInfo is absent, References stays empty.
	/// </summary>
	private void ParseReferences(XmlParser parser)
	{
		string text = "/Signature/SignedInfo";
		if (!parser.ExistsNode(text))
		{
			return;
		}
		parser.ValidateXPath(text);
		int count = parser.GetNodeIndex();
		for (int i = 0; i < count; i++)
		{
			// The SignedInfo node is selected again on every pass, because the reads in the loop
			// body select other paths.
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
			// Index i counts all SignedInfo children, not only the Reference ones. With
			// CanonicalizationMethod and SignatureMethod first, the first Reference is i = 2,
			// giving "/Signature/SignedInfo/[3]".
			referencePath.L(BuildIndexedPath(text, "/", i));
			AppendOptionalValue(parser, referencePath.y(), "URI", uri);
			AppendOptionalValue(parser, FormatWithDelimiter(referencePath.y(), "/DigestMethod"), "Algorithm", digestMethod);
			AppendCheckedValue(parser, FormatWithDelimiter(referencePath.y(), "/DigestValue"), digestValue);
			// The digest method is normalized only after its raw Algorithm value has been read.
			AppendDigestMethodName(digestMethod.y(), digestMethod);
			string text2 = FormatWithDelimiter(referencePath.y(), "/Transforms");
			if (parser.ExistsNode(text2))
			{
				parser.ValidateXPath(text2);
				int transformCount = parser.GetNodeIndex();
				for (int j = 0; j < transformCount; j++)
				{
					parser.ValidateXPath(FormatWithDelimiter(referencePath.y(), "/Transforms"));
					if (!ContainsText(GetLocalName(parser, j), "Transform"))
					{
						continue;
					}
					TextBuffer2 transformPath = new TextBuffer2();
					transformPath.L(BuildIndexedPath(referencePath.y(), "/Transforms/", j));
					parser.ValidateXPath(transformPath.y());
					AppendOptionalValue(parser, transformPath.y(), "Algorithm", algorithm);
					AppendCanonicalMethod(algorithm.y(), algorithm);
					// Both strings get a comma together, so transform k and prefix list k keep the
					// same position. Every Transform appends to prefixLists, even one without a
					// PrefixList.
					if (j > 0)
					{
						transforms.o(",");
						prefixLists.o(",");
					}
					transforms.o(algorithm.y());
					// The PrefixList is read from the InclusiveNamespaces child of this Transform.
					transformPath.o("/InclusiveNamespaces");
					prefixList.L();
					AppendOptionalValue(parser, transformPath.y(), "PrefixList", prefixList);
					prefixLists.o(prefixList.y());
				}
			}
			reference.SetNameValue(uri.y());
			reference.SetDigestMethod(digestMethod.y());
			reference.SetKeyInfoValue(digestValue.y());
			reference.SetCanonicalizationMethod(transforms.y());
			reference.SetSignatureIdValue(prefixLists.y());
			SessionHandler.CollectState<System.Collections.ArrayList, object>(References, reference, 543, 634);
		}
	}

	private string GetLocalName(XmlParser parser, int index)
	{
		secondaryBuffer.L(((XmlNode)parser.Ql().k(index)).GetPrefix());
		int colon = secondaryBuffer.dq(":");
		if (colon >= 0)
		{
			secondaryBuffer.db(colon + 1);
		}
		return secondaryBuffer.y();
	}

	/// <summary>
	/// The index is zero-based and the path position is one-based. For example,
	/// ("/Signature/SignedInfo", "/", 0) gives "/Signature/SignedInfo/[1]".
	/// </summary>
	private string BuildIndexedPath(string path, string separator, int index)
	{
		secondaryBuffer.L(path);
		secondaryBuffer.o(separator);
		secondaryBuffer.o("[");
		secondaryBuffer.v(index + 1);
		secondaryBuffer.o("]");
		return secondaryBuffer.y();
	}
}
