/*
 * Collects the text of every XML-DSig Signature element in a document as standalone strings.
 * FindSignatureElements clears the state, runs one pass and copies the collected strings into the
 * caller's list. During the pass HandleNode opens a capture at a Signature start tag and appends
 * the text of each following node. It stores the capture at the Signature end tag. isClosed is the
 * flag that marks an open capture.
 */
namespace QuadeRix;

internal sealed class SignatureFinder : XmlStackWriter
{
	private StringList signatures = new StringList();

	/// <summary>
	/// Text of the Signature element currently being captured.
	/// </summary>
	private TextBuffer2 current = new TextBuffer2();

	public SignatureFinder() : base(null, new object())
	{
	}

	public void FindSignatureElements(StringList result)
	{
		AppendXPath("Finding all signature elements.");
		current.Reset();
		signatures.w();
		isClosed = false;
		result.w();
		ResetRange(0, 0);
		GetSignatureAlgorithm();
		ResetRange(100, 0);
		AppendXPath(FormatIntegerArg("{0} signature elements found.", signatures.S()));
		for (int i = 0; i < signatures.S(); i++)
		{
			result.q(signatures.G(i));
			SetDefaultNamespace(FormatIntegerArg("Signarue {0}:", i));
			SetDefaultNamespace(signatures.G(i));
		}
		AppendXPath("Finished finding signature elements.");
	}

	protected internal override void HandleNode(int nodeType, string text, string localName, string qualifiedName, string namespaceUri)
	{
		AdvanceAndReset(EncodingHelper.EncodeAsciiText(text).Length, 0);
		// Type 1 opens a capture and type 2 ends it. The end check comes first, so a nested
		// Signature start inside a capture is only appended as text, and the first Signature end
		// stores the capture.
		if (nodeType == 2 && CheckNamespace(qualifiedName, "Signature", "http://www.w3.org/2000/09/xmldsig#"))
		{
			isClosed = false;
			current.Append(text);
			signatures.q(current.GetText());
			current.Reset();
		}
		else if (isClosed)
		{
			current.Append(text);
		}
		else
		{
			if (nodeType != 1 || !CheckNamespace(qualifiedName, "Signature", "http://www.w3.org/2000/09/xmldsig#"))
			{
				return;
			}
			// The element's own start-tag text is not appended; a rebuilt tag from BuildStartTag
			// takes its place.
			isClosed = true;
			TextBuffer2 startTag = new TextBuffer2();
			SetDefaultNamespace("Found Signature element, starting to normalize");
			BuildStartTag(qualifiedName, startTag);
			current.Append(startTag.GetText());
			SetDefaultNamespace("Normalize succeeded.");
			SetCulture(FormatWithOneArg("Signature value with ancestor namespace: {0}", startTag.GetText()));
		}
	}

	private void BuildStartTag(string elementName, TextBuffer2 output)
	{
		StringList valueNames = new StringList();
		StringList valueItems = new StringList();
		StringList keyNames = new StringList();
		StringList keyItems = new StringList();
		StringList attributeNames = new StringList();
		StringList attributeValues = new StringList();
		// The tag is built from the scope keys, the element's attributes and the scope values, in
		// that order. Each name list is matched by index with a value list of the same length, and
		// an empty value is used where TryGetValue or TryGetReverse finds nothing.
		StringPairMap scope = PeekElement();
		scope.CopyValues(valueNames);
		scope.CopyKeysTo(keyNames);
		ApplyAttributes(attributeNames);
		for (int i = 0; i < attributeNames.S(); i++)
		{
			attributeValues.q(GetAttributeValueNs(attributeNames.G(i), false));
		}
		TextBuffer2 value = new TextBuffer2();
		for (int j = 0; j < valueNames.S(); j++)
		{
			value.Reset();
			if (scope.TryGetReverse(valueNames.G(j), value))
			{
				valueItems.q(value.GetText());
			}
			else
			{
				valueItems.q("");
			}
		}
		for (int k = 0; k < keyNames.S(); k++)
		{
			value.Reset();
			if (scope.TryGetValue(keyNames.G(k), value))
			{
				keyItems.q(value.GetText());
			}
			else
			{
				keyItems.q("");
			}
		}
		output.Append("<");
		output.Append(elementName);
		AppendAttributes(keyNames, keyItems, output);
		AppendAttributes(attributeNames, attributeValues, output);
		AppendAttributes(valueNames, valueItems, output);
		output.Append(">");
	}

	private void AppendAttributes(StringList names, StringList values, TextBuffer2 output)
	{
		for (int i = 0; i < names.S(); i++)
		{
			if (!ContainsText(names.G(i), ""))
			{
				output.Append(" ");
				output.Append(names.G(i));
				output.Append("=\"");
				output.Append(values.G(i));
				output.Append("\"");
			}
		}
	}
}
