/*
 * A tree node used to resolve slash-separated paths. Children form a doubly linked list through
 * previous and next; links.primary is the parent, and links.backup and links.fallback are the
 * first and last child. Append keeps childCount and both ends in step. Navigate resolves a query
 * one step at a time, handling ., .., names, * and positional predicates. GetPath rebuilds a path
 * from the root using each node's name, or its bracketed index when it has none.
 */
namespace AS2Connector34y;

using System;
using System.Collections;

internal sealed class PathNode : EdiNodeBase
{
	private PathNode previous;

	private PathNode next;

	internal TextBuffer Builder;

	internal int Position;

	internal int Marker;

	private int childCount;

	/// <summary>
	/// Set by Navigate when a positional predicate selects this node. GetStepName shows it for an
	/// unnamed node; it starts at 0.
	/// </summary>
	private int index;

	private As2Session.Endpoints links = new As2Session.Endpoints();

	public PathNode()
	{
		this.Builder = new TextBuffer();
		this.childCount = 0;
		System.IEquatable<string> emptyName = "";
		this.links.label = emptyName as string;
		this.index = 0;
	}

	public PathNode(PathNode parent, int position) : this(parent, "", position)
	{
	}

	/// <summary>
	/// The parent is recorded but the node is not added to the parent's child list; Append does
	/// that.
	/// </summary>
	public PathNode(PathNode parent, string name, int position)
	{
		this.Builder = new TextBuffer();
		this.childCount = 0;
		object emptyName = "";
		this.links.label = emptyName as string;
		this.index = 0;
		System.Collections.IEnumerable nameValue = name;
		this.links.label = nameValue as string;
		EdiNodeBase parentNode = parent;
		this.links.primary = parentNode as PathNode;
		this.Position = position;
	}

	public string GetName()
	{
		System.ICloneable value = this.links.label;
		return value as string;
	}

	public void SetName(string name)
	{
		PathNode node = this;
		System.Collections.IEnumerable value = name;
		node.links.label = value as string;
	}

	private string GetStepName()
	{
		if (this.links.label.Length > 0)
		{
			return this.links.label;
		}
		return XteaEncryptTransform.JoinValues<object, object, object>("[", this.index, "]", 375, 270) as string;
	}

	/// <summary>
	/// Recurses up to the root, so every ancestor, the root included, contributes one step before
	/// this node's own.
	/// </summary>
	public string GetPath()
	{
		string parentPath = "";
		if (this.links.primary != null)
		{
			parentPath = this.links.primary.GetPath();
		}
		return MatchReader.JoinOrReplace<string, string, string>(parentPath, "/", this.GetStepName(), 292, 356);
	}

	public PathNode GetFirstChild()
	{
		return this.links.backup;
	}

	public PathNode GetNext()
	{
		return this.next;
	}

	public PathNode GetParent()
	{
		return this.links.primary;
	}

	/// <summary>
	/// Resolves the step from query.C() against this node. When query.j() is true and a node was
	/// found, it continues from that node with matchSelf false, so only the first step can match
	/// this node itself. Any failed step returns null.
	/// </summary>
	public PathNode Navigate(PathQuery query, bool matchSelf, bool shiftIndex)
	{
		PathNode current = null;
		string step = query.C();
		if (ConnectorBase.AreEqual<string, string>(step, ".", 956, '\u0385'))
		{
			current = this;
		}
		else if (ConnectorBase.AreEqual<string, string>(step, "..", 948, '\u038D'))
		{
			current = this.links.primary;
		}
		else
		{
			int open = 0;
			int close = 0;
			string predicate = "";
			// A step such as item[2] is split at the brackets into a name and a predicate, each
			// passed through EdiElementNode2.NormalizeDirectory.
			if ((open = StringIndexer.b<string, string>(step, "[", 43, 12)) > -1)
			{
				close = SspiNative.IndexOfText<string, string>(step, "]", open, '\u009E', 177);
				predicate = EdiElementNode2.NormalizeDirectory<string>(CertificateCodec.SliceString(step, open + 1, close), 6, 19);
				step = EdiElementNode2.NormalizeDirectory<string>(CertificateCodec.SliceString(step, 0, open), 699, 686);
			}
			if (predicate.Length > 0 && this.links.backup != null)
			{
				if (IsNumber(predicate))
				{
					// Positions are 1-based and counted among children whose name matches, while
					// the range check uses all children. For item[2] over children a, item, b,
					// item, the count drops at each item and stops on the fourth child, whose
					// index becomes 2. shiftIndex adds one, so a predicate of 1 then selects the
					// second match.
					int position = ParseNumber(predicate);
					if (shiftIndex)
					{
						position++;
					}
					if (position < 1 || position > this.childCount)
					{
						return null;
					}
					if (!matchSelf)
					{
						current = this.links.backup;
						while (current != null)
						{
							if (current.MatchesName(step))
							{
								position--;
							}
							if (position == 0)
							{
								break;
							}
							current = current.next;
						}
						if (current != null)
						{
							current.index = ParseNumber(predicate);
						}
					}
					else if (position != 1)
					{
						// When matching this node itself, only position 1 is accepted.
						return null;
					}
				}
				else if (FlaggedEnvelope.StartsWithText<string, string>(predicate, "last()", 529, '\u026F'))
				{
					// last() walks back from the last child. last()-1 passes over one matching
					// child and so selects the second-to-last match, and the stored index is
					// childCount minus the offset. A bare trailing dash leaves an empty offset,
					// which IsNumber accepts and ParseNumber reads as 0.
					int offset = 0;
					int dash;
					if ((dash = StringIndexer.b<string, string>(predicate, "-", 996, 963)) > -1)
					{
						string offsetText = EdiElementNode2.NormalizeDirectory<string>(CertificateCodec.SkipChars(predicate, dash + 1), 502, 483);
						if (!IsNumber(offsetText))
						{
							return null;
						}
						offset = ParseNumber(offsetText);
					}
					current = this.links.fallback;
					int lastIndex = current.links.primary.childCount - offset;
					while (current != null)
					{
						if (current.MatchesName(step))
						{
							if (offset == 0)
							{
								break;
							}
							offset--;
						}
						current = current.previous;
					}
					if (current != null)
					{
						current.index = lastIndex;
					}
				}
				else
				{
					return null;
				}
			}
			else if (!matchSelf)
			{
				// A plain name selects the first matching child; * or an empty name selects the
				// first child.
				current = this.links.backup;
				while (current != null && !current.MatchesName(step))
				{
					current = current.next;
				}
			}
		}
		// matchSelf lets the step name this node itself, replacing any child found above.
		if (matchSelf && this.MatchesName(step))
		{
			current = this;
		}
		if (query.j() && current != null)
		{
			return current.Navigate(query, false, shiftIndex);
		}
		return current;
	}

	public bool MatchesName(string name)
	{
		bool result;
		// An empty name or * matches any node; otherwise names are compared without regard to
		// case.
		bool flag = name.Length == 0 || ConnectorBase.AreEqual<string, string>(name, "*", 905, '\u03B0');
		if (flag)
		{
			result = true;
		}
		else
		{
			result = CertificateCodec.EqualsIgnoreCase(this.links.label, name);
		}
		return result;
	}

	/// <summary>
	/// An empty string counts as a number.
	/// </summary>
	private static bool IsNumber(string text)
	{
		for (int i = 0; i < text.Length; i++)
		{
			if (!RootNode.IsDigitChar(MelmeTro.As2connectorOps.CheckLicense.CharAt<string>(text, i, '\u01EE', 474), '\u0284', '\u02F3'))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Navigate calls this only after IsNumber has accepted the text.
	/// </summary>
	private static int ParseNumber(string text)
	{
		int number = 0;
		int i = 0;
		while (i < text.Length)
		{
			number = number * 10 + (MelmeTro.As2connectorOps.CheckLicense.CharAt<string>(text, i, '\u0087', 179) - '0');
			i++;
		}
		int result = number;
		return result;
	}

	public void Append(PathNode child)
	{
		PathNode node = child;
		object owner = this;
		node.links.primary = owner as PathNode;
		this.InsertAfter(this.links.fallback, child);
	}

	/// <summary>
	/// childCount rises before linking. When the list is empty or after is null, the node goes to
	/// the front through InsertFirst. Inserting after the last child makes the node the new last
	/// child.
	/// </summary>
	private void InsertAfter(PathNode after, PathNode node)
	{
		this.childCount++;
		if (this.links.backup != null && this.links.fallback != null && after != null)
		{
			PathNode following = after.next;
			after.next = node;
			node.previous = after;
			node.next = following;
			if (following == null)
			{
				this.links.fallback = node;
			}
		}
		else
		{
			this.InsertFirst(node);
		}
	}

	private void InsertFirst(PathNode node)
	{
		if (this.links.backup == null)
		{
			this.links.fallback = node;
			this.links.backup = node;
			node.next = null;
			node.previous = null;
		}
		else
		{
			node.next = this.links.backup;
			this.links.backup.previous = node;
			this.links.backup = node;
		}
	}

	public PathNode FindChild(string name)
	{
		PathNode child = this.links.backup;
		while (child != null)
		{
			if (child.MatchesName(name))
			{
				return child;
			}
			child = child.next;
		}
		return null;
	}

	public string Render()
	{
		object value = this.Builder.ToText();
		return value as string;
	}

	/// <summary>
	/// MemberwiseClone copies the fields, so the clone refers to the same parent, sibling and child
	/// nodes as the original.
	/// </summary>
	public override object Clone()
	{
		object obj = this.MemberwiseClone();
		return obj;
	}
}
