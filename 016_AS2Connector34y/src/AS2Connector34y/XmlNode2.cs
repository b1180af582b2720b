/*
 * Builds and queries a tree of named nodes. Each parent keeps its children in a doubly linked list
 * bounded by firstChild and lastChild, with previousSibling linking backward and record.j linking
 * forward. Each node's name parts sit in a ResourceAddress in record.C and are compared through
 * Matches. Select turns a "/" path into a PathQuery that ResolvePath walks step by step. The steps
 * handle ".", "..", prefixed names resolved through ancestors' declarations, and the [n],
 * [@name=value] and [last()-n] predicates.
 */
using System;
using System.Collections;
#nullable disable
namespace AS2Connector34y;

internal sealed class XmlNode2 : EdiNodeBase
{
	private XmlNode2 parent;

	private XmlNode2 previousSibling;

	private XmlNode2 firstChild;

	private XmlNode2 lastChild;

	/// <summary>
	/// Attributes holds the XmlNamespaceDeclaration entries that FindValue searches, and Children2
	/// holds the HeaderParameter2 entries that HasAttribute tests; the casts fail on other element
	/// types.
	/// </summary>
	internal SegmentArrayList Attributes;

	internal SegmentArrayList Children2;

	internal int Column;

	internal int Level;

	internal int Flags;

	internal int Index;

	private int childCount;

	private bool ownsAddress;

	/// <summary>
	/// record.C holds the node's name parts, and record.j holds the next sibling as set by
	/// InsertAfter and InsertFirst.
	/// </summary>
	private ContentSource.NodeRecord record;

	internal TextBuffer Text = new TextBuffer(16);

	public XmlNode2()
	{
		Attributes = new SegmentArrayList();
		Children2 = new SegmentArrayList();
		object address = new ResourceAddress();
		record.C = (ResourceAddress)address;
		ownsAddress = true;
	}

	public XmlNode2(XmlNode2 parentNode, string basePath, string target, string namespaceName, string prefix, SegmentArrayList children, SegmentArrayList attributes, int column, int flags)
	{
		parent = parentNode;
		object address = new ResourceAddress(namespaceName, prefix, basePath, target);
		record.C = address as ResourceAddress;
		ownsAddress = true;
		Children2 = children;
		Attributes = attributes;
		Column = column;
		Flags = flags;
	}

	/// <summary>
	/// The given ResourceAddress instance itself is kept, so nodes built from one address share its
	/// name parts.
	/// </summary>
	internal XmlNode2(XmlNode2 parentNode, ResourceAddress address, SegmentArrayList children, SegmentArrayList attributes, int column, int flags)
	{
		parent = parentNode;
		object value = address;
		record.C = value as ResourceAddress;
		ownsAddress = false;
		Children2 = children;
		Attributes = attributes;
		Column = column;
		Flags = flags;
	}

	/// <summary>
	/// GetKey returns Target, GetNamespace returns BasePath, GetPrefix returns the address
	/// Namespace and GetLocalName returns the address Prefix. With the nine-argument constructor,
	/// GetPrefix therefore returns namespaceName and GetLocalName returns prefix.
	/// </summary>
	public string GetKey()
	{
		object value = record.C.Target;
		return (string)value;
	}

	public string GetNamespace()
	{
		object value = record.C.BasePath;
		return value as string;
	}

	public string GetPrefix()
	{
		object value = record.C.Namespace;
		return value as string;
	}

	public string GetLocalName()
	{
		object value = record.C.Prefix;
		return value as string;
	}

	/// <summary>
	/// Recurses to the root and joins each ancestor's key with "/", so a root "a" with a child "b"
	/// gives "/a/b" for the child.
	/// </summary>
	public string GetPath()
	{
		string parentPath = "";
		if (parent != null)
		{
			parentPath = parent.GetPath();
		}
		return MatchReader.JoinOrReplace<string, string, string>(parentPath, "/", GetKey(), 223, 159) as string;
	}

	public XmlNode2 GetFirstChild()
	{
		EdiNodeBase node = firstChild;
		return (XmlNode2)(object)node;
	}

	public XmlNode2 GetNextNode()
	{
		object node = record.j;
		return (XmlNode2)node;
	}

	public XmlNode2 GetParent()
	{
		object node = parent;
		return (XmlNode2)node;
	}

	public int GetChildCount()
	{
		int count = childCount;
		return count;
	}

	public SegmentArrayList GetCharsetName()
	{
		SegmentArrayList list = new SegmentArrayList(childCount);
		XmlNode2 node = firstChild;
		while (node != null)
		{
			nsoftware.Sys.Internal.Public.AdapterInfo.w<object, ArrayList>(list, node, 715, 696);
			node = node.record.j as XmlNode2;
		}
		return list;
	}

	/// <summary>
	/// Returns the value of the first declaration on this node whose prefix name or value equals
	/// key, then tries each ancestor in turn; returns "" when nothing matches.
	/// </summary>
	public string FindValue(string key)
	{
		for (int i = 0; i < Attributes.CountItems(); i++)
		{
			XmlNamespaceDeclaration declaration = (XmlNamespaceDeclaration)Attributes.Get(i);
			if (ConnectorBase.AreEqual<string, string>(declaration.GetPrefixName(), key, 796, '̥') || ConnectorBase.AreEqual<string, string>(declaration.GetValue(), key, 62, '\u0007'))
			{
				return declaration.GetValue();
			}
		}
		return parent != null ? parent.FindValue(key) : "";
	}

	public XmlNode2 Select(string path)
	{
		EdiNodeBase node = SelectNode(new PathQuery(path, "/"));
		return (XmlNode2)(object)node;
	}

	public XmlNode2 SelectNode(PathQuery query)
	{
		EdiNodeBase node = ResolvePath(query, false);
		return (XmlNode2)(object)node;
	}

	/// <summary>
	/// Consumes one step from query. With selfOnly set, this node is tested against the step
	/// instead of its children being searched. The node found becomes the starting point for the
	/// next step.
	/// </summary>
	public XmlNode2 ResolvePath(PathQuery query, bool selfOnly)
	{
		XmlNode2 current = null;
		string step = query.C() as string;
		if (ConnectorBase.AreEqual<string, string>(step, ".", 284, 'ĥ'))
		{
			current = this;
		}
		else if (ConnectorBase.AreEqual<string, string>(step, "..", 907, 'β'))
		{
			current = parent;
		}
		else
		{
			int index = 0;
			int end = 0;
			string predicate = "";
			// Text inside "[...]" becomes the predicate, and the text before it becomes the step
			// name.
			if ((index = StringIndexer.b<string, string>(step, "[", 598, 625)) > -1)
			{
				end = SspiNative.IndexOfText<string, string>(step, "]", index, 'ª', 133);
				predicate = EdiElementNode2.NormalizeDirectory<string>(CertificateCodec.SliceString(step, index + 1, end), 938, 959);
				step = EdiElementNode2.NormalizeDirectory<string>(CertificateCodec.SliceString(step, 0, index), 615, 626);
			}
			// A "p:name" step is rewritten to the value declared for p, then "/", then name. That
			// is the shape ResourceAddress.BuildPath produces, so Matches can compare it. An
			// undeclared prefix yields null.
			if ((index = StringIndexer.b<string, string>(step, ":", 223, 248)) != -1)
			{
				string namespaceUri = FindValue(EdiElementNode2.NormalizeDirectory<string>(CertificateCodec.SliceString(step, 0, index), 247, 226));
				if (HashDeriveBytes.GetStringLength<string>(namespaceUri, 'ʁ', 'ʒ') == 0)
				{
					return null;
				}
				if (!As2Message.EndsWithToken<string, string>(namespaceUri, "/", 80, 1))
				{
					namespaceUri = ContextHelper.JoinStrings<string, string>(namespaceUri, "/", 'ã', 'ª');
				}
				step = ContextHelper.JoinStrings<string, string>(namespaceUri, EdiElementNode2.NormalizeDirectory<string>(CertificateCodec.SkipChars(step, index + 1), 325, 336), '}', '4');
			}
			if (HashDeriveBytes.GetStringLength<string>(step, '\u03A2', 'α') > 0 && selfOnly && !Matches(step))
			{
				return null;
			}
			// Predicates apply only when the node has children. With no children, control falls to
			// the plain search below, which finds nothing unless selfOnly is set.
			if (HashDeriveBytes.GetStringLength<string>(predicate, '͓', '̀') > 0 && firstChild != null)
			{
				// Numeric predicates are 1-based and count only children that match the step:
				// "item[2]" returns the second matching child. A value outside 1..childCount
				// returns null before any counting, and with selfOnly only [1] passes.
				if (IsNumber(predicate))
				{
					index = ParseNumber(predicate);
					if (index < 1 || index > childCount)
					{
						return null;
					}
					if (!selfOnly)
					{
						current = firstChild;
						while (current != null)
						{
							if (current.Matches(step))
							{
								index--;
							}
							if (index == 0)
							{
								break;
							}
							current = current.record.j as XmlNode2;
						}
					}
					else if (index != 1)
					{
						return null;
					}
				}
				else if (FlaggedEnvelope.StartsWithText<string, string>(predicate, "@", 122, '\u0004'))
				{
					string name = "";
					string value = "";
					// For @id="5" the name is "id" and the value starts after "=". Quote
					// characters equal to the last character are skipped at the front and trimmed
					// at the end, leaving 5. If no "=" is found past position 1, the whole rest is
					// the name and the value stays "", which HasAttribute then requires.
					if ((index = SspiNative.IndexOfText<string, string>(predicate, "=", 1, 'ʺ', 661)) > 1)
					{
						name = EdiElementNode2.NormalizeDirectory<string>(CertificateCodec.SliceString(predicate, 1, index), 727, 706);
						index++;
						end = HashDeriveBytes.GetStringLength<string>(predicate, 'Θ', '\u038B') - 1;
						char quote = MelmeTro.As2connectorOps.CheckLicense.CharAt<string>(predicate, end, '\u0085', 177);
						if (quote == '"' || quote == '\'')
						{
							while (MelmeTro.As2connectorOps.CheckLicense.CharAt<string>(predicate, index, '\u0018', 44) == quote)
							{
								index++;
							}
						}
						quote = MelmeTro.As2connectorOps.CheckLicense.CharAt<string>(predicate, end, '˻', 719);
						if (quote == '"' || quote == '\'')
						{
							while (MelmeTro.As2connectorOps.CheckLicense.CharAt<string>(predicate, end, 'ç', 211) == quote)
							{
								end--;
							}
						}
						value = EdiElementNode2.NormalizeDirectory<string>(CertificateCodec.SliceString(predicate, index, end + 1), 536, 525);
					}
					else
					{
						name = EdiElementNode2.NormalizeDirectory<string>(CertificateCodec.SkipChars(predicate, 1), 320, 341);
					}
					if (!selfOnly)
					{
						current = firstChild;
						while (current != null)
						{
							if (current.Matches(step) && current.HasAttribute(name, value))
							{
								break;
							}
							current = current.record.j as XmlNode2;
						}
					}
					else if (!HasAttribute(name, value))
					{
						return null;
					}
				}
				else if (FlaggedEnvelope.StartsWithText<string, string>(predicate, "last()", 673, '˟'))
				{
					// last() walks back from lastChild over matching children, and "last()-1"
					// selects the match before the last one. A non-numeric offset returns null,
					// and so does any other predicate form.
					end = 0;
					if ((index = StringIndexer.b<string, string>(predicate, "-", 288, 263)) > -1)
					{
						string offset = EdiElementNode2.NormalizeDirectory<string>(CertificateCodec.SkipChars(predicate, index + 1), 762, 751);
						if (!IsNumber(offset))
						{
							return null;
						}
						end = ParseNumber(offset);
					}
					current = lastChild;
					while (current != null)
					{
						if (current.Matches(step))
						{
							if (end == 0)
							{
								break;
							}
							end--;
						}
						current = current.previousSibling;
					}
				}
				else
				{
					return null;
				}
			}
			else if (!selfOnly)
			{
				current = firstChild;
				while (current != null)
				{
					if (current.Matches(step))
					{
						break;
					}
					current = current.record.j as XmlNode2;
				}
			}
		}
		// Once the checks above pass, selfOnly always yields this node, whatever a ".", ".." or
		// predicate branch found.
		if (selfOnly)
		{
			current = this;
		}
		// While query.j() is true and a node was found, resolution continues from that node with
		// selfOnly off; a null at any step ends the whole query with null.
		if (query.j() && current != null)
		{
			return current.ResolvePath(query, false);
		}
		return current;
	}

	/// <summary>
	/// An empty name or "*" acts as a wildcard. Other names go to ResourceAddress.MatchesTarget,
	/// which also accepts the BuildPath form produced by prefixed steps.
	/// </summary>
	public bool Matches(string name)
	{
		if (HashDeriveBytes.GetStringLength<string>(name, 'ͩ', 'ͺ') == 0 || ConnectorBase.AreEqual<string, string>(name, "*", 143, '¶'))
		{
			return true;
		}
		return record.C.MatchesTarget(name);
	}

	/// <summary>
	/// An empty string counts as a number, and ParseNumber turns it into 0.
	/// </summary>
	private static bool IsNumber(string text)
	{
		for (int i = 0; i < HashDeriveBytes.GetStringLength<string>(text, 'Ĭ', 'Ŀ'); i++)
		{
			if (!RootNode.IsDigitChar(MelmeTro.As2connectorOps.CheckLicense.CharAt<string>(text, i, 'Ǜ', 495), '˳', 'ʄ'))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Accumulates decimal digits from left to right: "12" gives 1, then 1*10+2 = 12.
	/// </summary>
	private static int ParseNumber(string text)
	{
		int result = 0;
		for (int i = 0; i < HashDeriveBytes.GetStringLength<string>(text, 'Ž', 'Ů'); i++)
		{
			result = result * 10 + (MelmeTro.As2connectorOps.CheckLicense.CharAt<string>(text, i, '˃', 759) - 48);
		}
		return result;
	}

	/// <summary>
	/// Splits an optional "p:" prefix off name, then searches Children2 for a parameter whose
	/// GetName and GetDnName equal name and value. The prefix must match only when one was given.
	/// </summary>
	public bool HasAttribute(string name, string value)
	{
		object prefix = "";
		int colon = StringIndexer.b<string, string>(name, ":", 276, 307);
		if (colon >= 0)
		{
			prefix = CertificateCodec.SliceString(name, 0, colon);
			name = CertificateCodec.SkipChars(name, colon + 1);
		}
		for (int i = 0; i < Children2.CountItems(); i++)
		{
			HeaderParameter2 parameter = (HeaderParameter2)Children2.GetAt(i);
			if (HashDeriveBytes.GetStringLength<string>(prefix as string, '¨', '»') > 0 && !ConnectorBase.AreEqual<string, string>(parameter.GetPrefix(), prefix as string, 108, 'U'))
			{
				continue;
			}
			if (ConnectorBase.AreEqual<string, string>(parameter.GetName(), name, 4, '=') && ConnectorBase.AreEqual<string, string>(parameter.GetDnName(), value, 469, 'Ǭ'))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Makes child the last child of this node and points its parent here.
	/// </summary>
	public void AppendTo(XmlNode2 child)
	{
		child.parent = this;
		InsertAfter(lastChild, child);
	}

	/// <summary>
	/// Increments childCount, then splices node in after previous and updates lastChild when
	/// previous was last. On an empty list or a null previous, the node goes to the front instead.
	/// </summary>
	private void InsertAfter(XmlNode2 previous, XmlNode2 node)
	{
		childCount++;
		if (firstChild != null && lastChild != null && previous != null)
		{
			object next = previous.record.j;
			previous.record.j = node;
			node.previousSibling = previous;
			node.record.j = next as XmlNode2;
			if ((next as XmlNode2) == null)
			{
				lastChild = node;
			}
		}
		else
		{
			InsertFirst(node);
		}
	}

	/// <summary>
	/// On an empty list the node becomes both first and last with no siblings; otherwise it is
	/// linked ahead of the current first child.
	/// </summary>
	private void InsertFirst(XmlNode2 node)
	{
		if (firstChild == null)
		{
			lastChild = node;
			firstChild = node;
			node.record.j = null;
			node.previousSibling = null;
		}
		else
		{
			node.record.j = firstChild;
			firstChild.previousSibling = node;
			firstChild = node;
		}
	}

	public XmlNode2 FindChild(string name)
	{
		XmlNode2 node = firstChild;
		while (node != null)
		{
			if (node.Matches(name))
			{
				return node;
			}
			node = node.record.j as XmlNode2;
		}
		return null;
	}

	/// <summary>
	/// Walks the sibling links from zero: position 2 returns the third child, a position past the
	/// end returns null, and zero or a negative position returns the first child.
	/// </summary>
	public XmlNode2 GetChildAt(int position)
	{
		EdiNodeBase node = firstChild;
		while (position-- > 0 && (node as XmlNode2) != null)
		{
			node = ((XmlNode2)node).record.j as XmlNode2;
		}
		return (XmlNode2)node;
	}

	public string GetText()
	{
		object text = Text.ToText();
		return text as string;
	}

	/// <summary>
	/// Shallow copy: the clone shares the attribute and parameter lists, the Text buffer, the
	/// parent and the sibling nodes with the original.
	/// </summary>
	public override object Clone()
	{
		object copy = MemberwiseClone();
		return copy;
	}
}
