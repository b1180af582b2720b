/*
 * Inserts a signed Signature element into an XML stream, passing every other node through to a
 * parent writer. AppendSignature puts the writer, signature builder, certificate and options into
 * the shared base fields and then runs one pass over the document. During that pass HandleNode
 * watches each node until it reaches the target chosen by the XPath. At that point SignAndBuild
 * computes the signature value and rebuilds the signature XML, which is written next to the node.
 * hasPendingNewline serves as the "already inserted" flag, and a pass that never sets it ends in
 * error 608.
 */
using static MelmeTro.src.executeTemplate_rsb;

namespace QuadeRix;

internal sealed class AddressResolver3 : XmlStackWriter
{
	/// <summary>
	/// XPath of the element that receives the signature; an empty value, or one that dn matches
	/// with "/", takes the root branch in HandleNode.
	/// </summary>
	private TextBuffer2 targetPath = new TextBuffer2();

	/// <summary>
	/// Only two members are used: RetryCount holds the insert position (0 before the node, 1 after
	/// it), and IsActive holds the first option handed to the signature calculation.
	/// </summary>
	private TemplateState placement = new TemplateState();

	public AddressResolver3() : base(null, new object())
	{
	}

	public void AppendSignature(XmlOutputWriter output, string signatureXPath, int position, bool firstOption, bool secondOption, SignatureBuilder signature, CertificateRecord certificate, ByteBuffer data)
	{
		// The signature builder and certificate are kept in the base fields namespaceScope and
		// outputSettings, where SignAndBuild reads them.
		parentWriter = output;
		outputSettings = certificate;
		namespaceScope = signature;
		// Cleared so a reused instance starts with nothing inserted; HandleNode sets it once the
		// target is met.
		hasPendingNewline = false;
		placement.RetryCount = position;
		placement.IsActive = firstOption;
		isRunning = secondOption;
		encodingState.n(data.o(), data.r());
		ReadFile(signatureXPath);
		SetMode(2);
		targetPath.Set(signatureXPath);
		AppendXPath("Starting to append Signature XML element.");
		SetDefaultNamespace(FormatWithOneArg("XPath: {0}", signatureXPath));
		ResetRange(0, 0);
		// The pass that invokes HandleNode runs inside this call, so hasPendingNewline is only
		// meaningful after it returns.
		GetSignatureAlgorithm();
		ResetRange(100, 0);
		AppendXPath("Append of Signature XML element done.");
		// No node matched the XPath, so nothing was inserted; the call fails instead of leaving
		// the output unsigned.
		if (!hasPendingNewline)
		{
			throw new ConnectionException(608, "Invalid SignatureXPath value.");
		}
	}

	protected internal override void HandleNode(int nodeType, string text, string localName, string qualifiedName, string namespaceUri)
	{
		// Every node's ASCII byte length is reported through AdvanceAndReset first, including
		// nodes that come after the insertion.
		AdvanceAndReset(EncodingHelper.EncodeAsciiText(text).Length, 0);
		if (!hasPendingNewline)
		{
			// Root case: the signature goes in front of the first type 2 node for which
			// GetFirstBuffer returns 1, and the node itself is then written by the base call at
			// the end.
			if (targetPath.GetLength() == 0 || targetPath.dn("/"))
			{
				if (nodeType == 2 && GetFirstBuffer() == 1)
				{
					hasPendingNewline = true;
					SetDefaultNamespace("XPath found, appending signature element.");
					SignAndBuild();
					SetDefaultNamespace(FormatWithOneArg("Signature element: {0}", namespaceScope.SignatureXml.GetText()));
					WriteNodeText(0, namespaceScope.SignatureXml.GetText());
				}
			}
			else if (nodeType == 2)
			{
				StringPairMap scope = PeekElement();
				// Otherwise the top scope entry's GetFlag decides whether this node is the target.
				if (scope.GetFlag())
				{
					hasPendingNewline = true;
					SetDefaultNamespace("XPath found, appending signature element.");
					SignAndBuild();
					SetDefaultNamespace(FormatWithOneArg("Signature element: {0}", namespaceScope.SignatureXml.GetText()));
					// Position 0 writes the signature before the node and 1 after it. Both paths
					// return, so the node does not reach the base a second time.
					if (placement.RetryCount == 0)
					{
						WriteNodeText(0, namespaceScope.SignatureXml.GetText());
						base.HandleNode(nodeType, text, localName, qualifiedName, namespaceUri);
					}
					else if (placement.RetryCount == 1)
					{
						base.HandleNode(nodeType, text, localName, qualifiedName, namespaceUri);
						WriteNodeText(0, namespaceScope.SignatureXml.GetText());
					}
					return;
				}
			}
		}
		base.HandleNode(nodeType, text, localName, qualifiedName, namespaceUri);
	}

	private void SignAndBuild()
	{
		StringList attributeNames = new StringList();
		TextBuffer2 document = new TextBuffer2();
		// The signature text is wrapped in a doc element that carries every name from
		// ApplyAttributes and the scope keys, each with its value from GetAttributeValueNs. For
		// example, one name xmlns:a with value u gives <doc xmlns:a="u" >…</doc>. With no names
		// the signature text is used bare.
		StringPairMap scope = PeekElement();
		ResetRange(40, 0);
		ApplyAttributes(attributeNames);
		scope.CopyKeysTo(attributeNames);
		if (attributeNames.S() > 0)
		{
			document.Append("<doc ");
			for (int i = 0; i < attributeNames.S(); i++)
			{
				string name = attributeNames.G(i);
				string value = GetAttributeValueNs(name, true);
				document.Append(FormatWithTwoArgs("{0}=\"{1}\" ", name, value));
			}
			document.Append(">");
			document.Append(namespaceScope.SignatureXml.GetText());
			document.Append("</doc>");
		}
		else
		{
			document.Append(namespaceScope.SignatureXml.GetText());
		}
		TextBuffer2 signatureValue = new TextBuffer2();
		SignatureValueCalculator calculator = new SignatureValueCalculator();
		object target = GetTarget();
		bool wasInitialized = false;
		// The target's initialized flag is cleared for the calculation and restored from
		// wasInitialized afterwards, so the running pass gets back the flag it had.
		if (target is IStreamPosition)
		{
			wasInitialized = ((IStreamPosition)target).GetIsInitialized();
			((IStreamPosition)target).SetIsInitialized(false);
		}
		calculator.SetTarget((IStreamPosition)target);
		calculator.CalculateSignatureValue(document.GetText(), namespaceScope.CanonicalizationMethod.GetText(), placement.IsActive, isRunning, namespaceScope.SignatureMethod.GetText(), outputSettings, encodingState, signatureValue);
		// The value is stored before BuildSignatureXml so that the rebuilt XML, which HandleNode
		// then writes, carries it.
		namespaceScope.SignatureValue.Set(signatureValue.GetText());
		namespaceScope.BuildSignatureXml();
		ResetRange(80, 0);
		if (target is IStreamPosition)
		{
			((IStreamPosition)target).SetIsInitialized(wasInitialized);
		}
	}

	protected internal override void FinishDocument()
	{
		base.FinishDocument();
		// The parent writer is finished too, since all node text was sent there.
		parentWriter.FinishDocument();
	}

	protected internal override void WriteNodeText(int kind, string text)
	{
		// Node text goes to the writer given in AppendSignature rather than to this writer's own
		// output.
		parentWriter.WriteNodeText(kind, text);
	}
}
