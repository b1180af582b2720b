/*
 * Builds a tree whose nodes keep their children in a doubly linked list, and resolves path
 * expressions against that tree. AddChild appends and counts children, and GetPath walks parent
 * links upward to print a slash-separated path. Select consumes one tokenizer token per level,
 * handling ".", "..", and a name with an optional [n] or [last()-n] predicate. It then recurses
 * into the chosen node for the remaining tokens and records the predicate index on any node it
 * picks.
 */
using System;
using nsoftware.Sys.Public;
using MelmeTro;
using nsoftware.Sys.Internal.Public;

namespace XmlOpsu
{
	internal sealed class XPathNode2 : SecurityHelperBase
	{
		#region construction

		/// <summary>
		/// Children form a doubly linked list through previousSibling and nextSibling, with
		/// firstChild and lastChild as its ends and childCount as its length.
		/// </summary>
		private XPathNode2 parent;
		private XPathNode2 previousSibling;
		private XPathNode2 nextSibling;
		private XPathNode2 firstChild;
		private XPathNode2 lastChild;
		internal int ordinal;
		internal int revision;
		internal CharBuffer attributes = new CharBuffer();
		private int childCount = 0;
		private string name = ProviderInfo.EmptyString;
		private int position = 0;

		public XPathNode2()
		{
		}

		public XPathNode2(XPathNode2 x, int w)
			: this(x, ProviderInfo.EmptyString, w)
		{
		}

		public XPathNode2(XPathNode2 x, string w, int P)
		{
			name = w;
			parent = x;
			ordinal = P;
		}

		public string GetName()
		{
			return name;
		}


		public void SetName(string x)
		{
			name = x;
		}


		/// <summary>
		/// Named nodes contribute their name; others contribute the index a predicate last selected
		/// them by, such as "[2]".
		/// </summary>
		private string GetSegment()
		{
			string result;

			if (name.Length > 0)
			{
				result = name;
			}
			else
			{
				result = "[" + position + "]";
			}

			return result;
		}


		/// <summary>
		/// Recurses to the root first, so a node named c under b under a yields "/a/b/c".
		/// </summary>
		public string GetPath()
		{
			string result = "";

			if (parent != null)
			{
				result = parent.GetPath();
			}

			result += "/" + GetSegment();

			return result;
		}


		public XPathNode2 GetParent()
		{
			return parent;
		}


		/// <summary>
		/// When w is true the token may name this node itself rather than a child; every later
		/// token is resolved with w false against the node found so far. A null result means no
		/// match.
		/// </summary>
		public XPathNode2 Select(StringTokenizer x,
			bool w)
		{
			XPathNode2 result = null;
			string seg = x.NextToken();

			if (seg == ".")
			{
				result = this;
			}
			else if (seg == "..")
			{
				result = parent;
			}
			else
			{
				int nOpenBracket = 0;
				int nCloseBracket = 0;
				string indexStr = "";

				if ((nOpenBracket = seg.IndexOf('[')) > -1)
				{ // Handle XPath indexes
					// Text between the brackets becomes the predicate and the text before it the
					// name to match, so "item[2]" gives name "item" and index "2".
					nCloseBracket = seg.IndexOf(']', nOpenBracket);
					indexStr = seg.Substring(nOpenBracket + 1, nCloseBracket - (nOpenBracket + 1)).Trim();
					seg = seg.Substring(0,
						nOpenBracket).Trim();
				}

				if ((indexStr.Length > 0) && (firstChild != null))
				{
					if (IsDigits(indexStr))
					{ // Returns true if valid int (Position Predicate)
						int nIndexCounter = ParseDigits(indexStr);

						// The bound is the total child count, not the count of children with this
						// name.
						if ((nIndexCounter < 1) || (nIndexCounter > childCount))
						{
							return null;
						}

						if (!w)
						{
							result = firstChild;

							// Counts down on each name match: for children a, b, a and "a[2]", the
							// counter drops to 1 at the first a and to 0 at the third child, which
							// is returned. Too few matches walk off the list to null.
							while (result != null)
							{ // forward direction
								if (result.MatchesName(seg))
								{
									nIndexCounter--;
								}

								if (nIndexCounter == 0)
								{
									break;
								}

								result = result.nextSibling;
							}

							if (result != null)
							{
								result.position = ParseDigits(indexStr);
							}
						}
						else
						{
							// In w mode only [1] is accepted; result stays null here and is
							// replaced by this node below if the name matches.
							if (nIndexCounter != 1)
							{
								return null;
							}
						}
					}
					else if (indexStr.StartsWith("last()"))
					{
						int lastpos = 0;
						int indexPosition = 0;

						if ((nOpenBracket = indexStr.IndexOf('-')) > -1)
						{
							// The number after '-' is how many matches to skip from the end;
							// "last()-" with nothing after it parses as 0, because an empty string
							// passes IsDigits.
							string lastpositionStr = indexStr.Substring(nOpenBracket + 1).Trim();

							if (IsDigits(lastpositionStr))
							{ //valid Int
								lastpos = ParseDigits(lastpositionStr);
							}
							else
							{
								return null;
							}
						}

						result = w ? null : lastChild;
						// The position is taken from the total child count before the loop changes
						// lastpos: for a, b, a and "a[last()-1]" the walk skips the third child,
						// passes b, stops at the first child and records 3 - 1 = 2.
						indexPosition = childCount - lastpos;

						while (result != null)
						{
							if (result.MatchesName(seg))
							{
								if (lastpos == 0)
								{
									break;
								}

								lastpos--;
							}

							result = result.previousSibling;
						}

						if (result != null)
						{
							result.position = indexPosition;
						}
					}
					else
					{ // Invalid index Position
						return null;
					}
				}
				else
				{ // no numeric index
					if (!w)
					{
						result = firstChild;

						while (result != null)
						{
							if (result.MatchesName(seg))
							{
								break;
							}

							result = result.nextSibling;
						}
					}
				}
			}

			// Overrides any child found above, so in w mode a matching name selects this node.
			if (w && MatchesName(seg))
			{
				result = this;
			}

			if (x.HasMoreTokens() && (result != null))
			{
				result = result.Select(x, false);
			}

			return result;
		}

		// return true iff we should select this item, based on name
		public bool MatchesName(string x)
		{
			if ((x.Length == 0) || (x == "*"))
			{
				return true;
			}

			return name == x;
		}


		private static bool IsDigits(string x)
		{
			for (int i = 0;
				i < x.Length;
				i++)
			{
				if (!char.IsDigit(x[i]))
				{
					return false;
				}
			}

			return true;
		}


		private static int ParseDigits(string x)
		{
			int
				iResult = 0;

			for (int i = 0;
				i < x.Length;
				++i)
			{
				iResult = (iResult * 10) + (x[i] - '0');
			}

			return iResult;
		}


		public void AddChild(XPathNode2 x)
		{
			x.parent = this;
			InsertAfter(lastChild, x);
		}


		/// <summary>
		/// AddChild always passes lastChild, so P is null and w becomes the new lastChild; a null x
		/// or an empty list goes to InsertFirst instead. childCount rises before either branch
		/// runs.
		/// </summary>
		private void InsertAfter(XPathNode2 x,
			XPathNode2 w)
		{
			childCount++;

			if ((firstChild == null) || (lastChild == null) || (x == null))
			{
				InsertFirst(w);
			}
			else
			{
				XPathNode2 P = x.nextSibling;

				x.nextSibling = w;
				w.previousSibling = x;
				w.nextSibling = P;

				if (P == null)
				{
					lastChild = w;
				}
			}
		}


		private void InsertFirst(XPathNode2 x)
		{
			XPathNode2 temp = firstChild;

			if (temp == null)
			{ // lastChild is null in this case too
				firstChild = lastChild = x;
				x.nextSibling = null;
				x.previousSibling = null;
			}
			else
			{
				x.nextSibling = firstChild;
				firstChild.previousSibling = x;
				firstChild = x;
			}
		}


		#endregion construction

		/// <summary>
		/// MemberwiseClone is shallow: the copy shares the parent, sibling and child links and the
		/// attributes buffer with this node.
		/// </summary>
		public override object Clone()
		{
			object result = MemberwiseClone();
			return result;
		}
	}
}
