/*
 * Keeps a tree of named nodes. Each node holds its name data in the inherited Encoding (a
 * ServerAddress), its owner in links.Left, its first child in links.Right and its last child in
 * lastChild, while siblings are chained through the inherited WriteCursor (next) and ReadCursor
 * (previous) and WriteLength counts the children. AppendChild and InsertChildAt route into
 * InsertAfter and PrependChild, and RemoveChild unsplices the chain. SelectSingle splits a slash
 * path and walks it step by step through SelectFrom, which handles '.', '..', namespace prefixes
 * resolved by LookupNamespace, and position, last() and '@' predicates. Name setters go through
 * EnsureWritableData so the node owns its ServerAddress before writing, and the static helpers at
 * the end run small state loops around library calls.
 */
using System;
using nsoftware.Sys.Internal.Public;
using System.Collections;
using System.Threading;
using System.Text;

namespace SyleNia
{
    sealed class XmlTreeNode : RequestState
    {
        /// <summary>
        /// Tail of the child chain. InsertAfter, PrependChild and RemoveChild keep it in step with
        /// links.Right, so AppendChild and the last() predicate can start from the end without
        /// walking the chain.
        /// </summary>
        XmlTreeNode lastChild;
        /// <summary>
        /// LookupNamespace reads its entries as XmlAttribute prefix bindings. It is the list given
        /// to the constructor, stored by reference.
        /// </summary>
        internal ObjectList ChildNodes;
        /// <summary>
        /// MatchesAttribute reads these entries as XmlAttribute2 when an '@' predicate is
        /// evaluated.
        /// </summary>
        internal ObjectList Attributes;
        internal int LineNumber;
        internal int Ordinal;
        internal int ColumnNumber;
        internal int Flags2;
        internal int Index;
        /// <summary>
        /// Left holds the owner, used by GetPath, '..' and namespace lookup. Right holds the first
        /// child, where every child walk starts before following WriteCursor.
        /// </summary>
        AttributeBase.ParameterPair links;
		/// <summary>
		/// This is not the child chain. InsertAfter skips any node found here, and RemoveChild adds
		/// a node here when this node owns it but it is absent from the chain.
		/// </summary>
		internal ObjectList Children = new ObjectList();
		/// <summary>
		/// Backs GetText and SetText. It is created once per node and reused across calls.
		/// </summary>
		internal StringBuilderWrapper TextBuffer = new StringBuilderWrapper(16);
        internal object Tag = null;
        internal XmlTextParser Schema = null;

        /// <summary>
        /// Starts with empty lists and an owned, empty ServerAddress (IsComplete true), so the
        /// setters can write to it at once.
        /// </summary>
        public XmlTreeNode() // constructor
        {
            ChildNodes = new ObjectList();
            Attributes = new ObjectList();
            base.Encoding = new ServerAddress();
            base.IsComplete = true;
        }

        /// <summary>
        /// Builds its own ServerAddress, so the node owns it. The strings reach ServerAddress in
        /// the order text3, text4, text1, text2, not in parameter order. Both lists are kept by
        /// reference.
        /// </summary>
        public XmlTreeNode(XmlTreeNode owner, string text1, string text2, string text3, string text4, ObjectList attributes, ObjectList childNodes, int lineNumber, int columnNumber, XmlTextParser schema, int index)   // constructor
		{
			links.Left = owner;
			base.Encoding = new ServerAddress(text3, text4, text1, text2);
			base.IsComplete = true;
			Attributes = attributes;
			ChildNodes = childNodes;
			LineNumber = lineNumber;
			ColumnNumber = columnNumber;
			Schema = schema;
			Index = index;
		}

		/// <summary>
		/// Shares the given ServerAddress and marks it as not owned (IsComplete false). The first
		/// setter call then replaces it through EnsureWritableData rather than writing into the
		/// instance that was passed in.
		/// </summary>
		internal XmlTreeNode(XmlTreeNode owner, ServerAddress address, ObjectList attributes, ObjectList childNodes, int lineNumber, int columnNumber, XmlTextParser schema, int index) // constructor
		{
			links.Left = owner;
			base.Encoding = address;
			base.IsComplete = false;
			Attributes = attributes;
			ChildNodes = childNodes;
			LineNumber = lineNumber;
			ColumnNumber = columnNumber;
			Index = index;
			Schema = schema;
        }

		/// <summary>
		/// Walks this node's own child chain from links.Right along WriteCursor and compares
		/// references with node. RemoveChild uses the answer to tell whether a child is actually
		/// linked in.
		/// </summary>
		public bool HasAncestor(XmlTreeNode node)
		{
			object current = links.Right;
			while (current as XmlTreeNode != null)
			{
				if ((object)node == (object)(current as XmlTreeNode))
				{
					return true;
				}
				current = ((RequestState)(current as XmlTreeNode)).WriteCursor;
			}
			return false;
		}

		/// <summary>
		/// The accessors below map onto ServerAddress members under other names: the local name is
		/// FullPath, the namespace is BasePath, the value is Address, the base URI is Name and the
		/// inner text is BuildPath().
		/// </summary>
		public string GetLocalName()
		{
			System.IComparable name = base.Encoding.FullPath;
			return (string)name;
		}

		public string GetNamespaceUri()
		{
            System.ICloneable uri = base.Encoding.BasePath;
			return uri as string;
		}

		/// <summary>
		/// Like SetPrefix and SetValue, this writes through EnsureWritableData, so a shared
		/// ServerAddress is replaced by an owned one before any change.
		/// </summary>
		public void SetNamespaceUri(string value)
		{
			EnsureWritableData().BasePath = value;
		}

		public string GetValue()
		{
			System.IConvertible value = base.Encoding.Address;
            return (string)value;
		}

		public void SetPrefix(string value)
        {
			EnsureWritableData().SetAddress(value);
		}
		 
		public string GetInnerText()
		{
            System.IConvertible text = base.Encoding.BuildPath();
            return text as string;
		}
		
		public string GetBaseUri()
		{
			System.IEquatable<string> uri = base.Encoding.Name;
			return (string)uri;
		}
		 
		public void SetValue(string value)
		{
			EnsureWritableData().SetName(value);
		}
		
		/// <summary>
		/// Recurses up the owner chain and appends '/' plus the local name at each level. A node
		/// without an owner yields '/' plus its own name. Example: a root named a with a child b
		/// gives '/a' and '/a/b'.
		/// </summary>
		public string GetPath()
		{
            object path = "";
			if (links.Left != null)
			{
				path = links.Left.GetPath();
			}
			
			System.Collections.Generic.IEnumerable<char> result = SyleNia.WideKeyCipher.ConcatThree<string, string, string>((string)path, "/",
				GetLocalName(), 138, 'Å');

			return (string)result;
		}
		
		/// <summary>
		/// Returns WriteLength, the count of linked children that InsertAfter and RemoveChild
		/// maintain.
		/// </summary>
		public int GetDepth()
		{
			int depth = WriteLength;
			return depth;
		}

		/// <summary>
		/// Returns links.Right, which the insertion and removal code keeps as the first child.
		/// GetOwner is the accessor for links.Left.
		/// </summary>
		public XmlTreeNode GetParent()
		{            
			object node = links.Right;
			return (XmlTreeNode)node;
		}
		
		public XmlTreeNode GetLastChild()
		{
            RequestState node = lastChild;
			return (XmlTreeNode)node;
		}
		
		/// <summary>
		/// The sibling accessors read the inherited cursors that InsertAfter, PrependChild and
		/// RemoveChild splice.
		/// </summary>
		public XmlTreeNode GetNextSibling()
		{                    
			return base.WriteCursor as XmlTreeNode;
		}
		
		public XmlTreeNode GetPreviousSibling()
		{
			return (base.ReadCursor as XmlTreeNode);
		}
		
		public XmlTreeNode GetOwner()
		{            
			object owner = links.Left;
			return owner as XmlTreeNode;
		}
		
		public void SetOwner(XmlTreeNode owner)
		{
			links.Left = owner as XmlTreeNode;
		}
		
		/// <summary>
		/// Copy-on-write. When the ServerAddress is missing or not owned, it is replaced by a new
		/// one built from the current value and marked owned. Later calls return that same
		/// instance.
		/// </summary>
		internal ServerAddress EnsureWritableData()
		{
            object data;
            if ((base.Encoding != null && base.IsComplete) != true)
			{
				base.Encoding = new ServerAddress(base.Encoding);
				base.IsComplete = true;
			}
			data = base.Encoding;
			return (ServerAddress)data;
		}
		 
		/// <summary>
		/// Replaces the name data outright with a new, owned ServerAddress, so nothing from the
		/// previous one is kept.
		/// </summary>
		public void SetNames(string first, string second, string third)
		{
			base.Encoding = new ServerAddress(first, second, third);
			base.IsComplete = true;
		}
		
		public int GetOrdinal()
		{
			int ordinal = WriteLength;
			return ordinal;
		}
		
		/// <summary>
		/// Collects this node's children in chain order, first to last, into a new ObjectList
		/// created with WriteLength.
		/// </summary>
		public ObjectList GetAncestors()
		{
            object list = new ObjectList(WriteLength);
			RequestState current = links.Right;
			while ((XmlTreeNode)current != null)
			{
                Md5HmacKey.AppendToList<System.Collections.ArrayList, System.Object>
                    ((ObjectList)list, current as XmlTreeNode, 586, 623);
			    current = ((RequestState)(current as XmlTreeNode)).WriteCursor;
			}
            return (ObjectList)list;
		}
		
		/// <summary>
		/// Returns the owner's WriteLength, or 0 for a node without an owner.
		/// </summary>
		public int GetLevel(string name)
		{
            int level;
            if (links.Left != null)
			{
				level = links.Left.WriteLength;
			}
			else
			{
				level = 0;
			}
			return level;
		}
		
		/// <summary>
		/// Scans ChildNodes as XmlAttribute declarations. A hit on either the runtime name or the
		/// value returns the value; otherwise the owner is asked, so the nearest declaration wins.
		/// At the root with no hit it returns an empty string, which SelectFrom treats as an
		/// unresolved prefix.
		/// </summary>
		public string LookupNamespace(string prefix)
		{
			int index = 0;
			while (index < ChildNodes.GetCount())
			{
				XmlAttribute declaration = (XmlAttribute)ChildNodes.GetValue(index);
				if (OidMatcher.E<string, string>(declaration.GetRuntimeName(), prefix, 941, 972) || OidMatcher.E<string, string>(declaration.GetValue(), prefix, 448, 417))
				{
				    return declaration.GetValue() as string;
				}
				index = index + 1;
			}
			return links.Left != null ? links.Left.LookupNamespace(prefix) : "";
		}
		
		/// <summary>
		/// Splits the path on '/' and resolves it among this node's children (matchSelf false), so
		/// the first step names a child. Example: 'a/b' finds the first child a, then that node's
		/// first child b.
		/// </summary>
		public XmlTreeNode SelectSingle(string path)
		{
			return this.SelectNode(new StringTokenizer(path, "/")) as XmlTreeNode;
		}

		public XmlTreeNode SelectNode(StringTokenizer tokens)
		{
			object node = SelectFrom(tokens, false);
			return (XmlTreeNode)node;
		}

		/// <summary>
		/// Consumes one token per call and recurses into the chosen node while tokens remain,
		/// returning null as soon as a step finds nothing. With matchSelf true the step is tested
		/// against this node itself, and this node becomes the result once those tests pass.
		/// </summary>
		public XmlTreeNode SelectFrom(StringTokenizer tokens, bool matchSelf)
		{
			RequestState node = null;
			object step = tokens.NextToken();

			// '.' keeps this node and '..' moves to the owner. Neither form goes through the
			// predicate or prefix parsing below.
			if (OidMatcher.E<string, string>((step as string), ".", 387, 482)) { node = this; }
			else if (OidMatcher.E<string, string>(step as string, "..", 735, 702)) { node = links.Left; }
			else
			{
				int start = 0;
				int end = 0;
				object predicate = "";
				// A '[...]' suffix is split off: the text between the brackets becomes the
				// predicate, and the step keeps only the part before '['.
				if ((start = SerializerList.FindIndex<string>((string)step, '[', 312, 307)) > -1)
				{
					end = IndexOfCharFrom.y<string>((string)step, ']', start, 'ǲ', 456);
					predicate = ToStringValue.f<string>(TextCodec.Slice((string)step, start + 1, end), 'ò', 242);
					step = ToStringValue.f<string>(TextCodec.Slice(step as string, 0, start), '\u0084', 132);
				}

				// A 'prefix:local' step is rewritten as the namespace URI plus '/' plus the local
				// part. Example: p bound to 'urn:x' turns 'p:item' into 'urn:x/item'. An unbound
				// prefix ends the search with null.
				if ((start = SerializerList.FindIndex<string>(step as string, ':', 87, 92)) != -1)
				{
					object uri = LookupNamespace(ToStringValue.f<string>(TextCodec.Slice((string)step, 0, start), '*', 42));
					if (CharReader.GetStringLength<string>((string)uri, 810, 'ͫ') == 0) { return null; }
					if (!Rc4Stubs.EndsWithValue<string, string>(uri as string, "/", 712, 662)) { uri = DsaKeyBase.JoinStrings<string, string>(uri as string, "/", 123, 'O'); }
					step = DsaKeyBase.JoinStrings<string, string>((string)uri, ToStringValue.f<string>(TextCodec.SubstringFrom((string)step, start + 1), 'X', 88), 351, 'ū');
				}

                // Under matchSelf, a non-empty name must match this node. Empty names and '*' pass
                // MatchesName for any node.
                if (CharReader.GetStringLength<string>((string)step, 809, 'ͨ') > 0 && matchSelf && !this.MatchesName((string)step)) { return null; }

				// Predicates are evaluated only when this node has children. Otherwise control
				// drops to the plain search below, which with no children yields null unless
				// matchSelf is set.
				if (CharReader.GetStringLength<string>((string)predicate, 667, '˚') > 0 && links.Right != null)
				{
					// A numeric predicate is a 1-based position among same-named children and must
					// lie in 1..WriteLength. Example: for children a, b, a and 'a[2]', the count
					// goes from 2 to 1 at the first a and reaches 0 at the second a, which is
					// returned. With fewer matches the walk runs off the end and yields null.
					// Under matchSelf only [1] is accepted.
					if (IsNumeric((string)predicate))
					{
						start = ParseNumber((string)predicate);
						if (start < 1 || start > WriteLength) { return null; }
						if (!matchSelf)
						{
							node = links.Right;

                            while (node as XmlTreeNode != null)
                            {
                                if (((XmlTreeNode)node).MatchesName(step as string))
                                {
                                    start--;
                                }

                                if (start == 0)
                                {
                                    break;
                                }

                                node = ((RequestState)(node as XmlTreeNode)).WriteCursor;
                            }
                        }
                        else
                        {
                            if (start != 1)
                            {
                                return null;
                            }
                        }
                    }
					else
					{
						// For '@name=value' or '@name', start holds the position found for '='
						// searching from 1. The text between '@' and that position is the name,
						// and the rest, with quotes trimmed, is the value. Example: @id='7' gives
						// name id and value 7. Without '=' the value stays empty.
						if (MatchReader.StartsWithValue<string, string>((string)predicate, "@", 'ͷ', '̔'))
						{
							object attributeName = "";
							object attributeValue = "";

							if ((start = IndexOfCharFrom.y<string>((string)predicate, '=', 1, '¢', 152)) > 1)
							{
								attributeName = ToStringValue.f<string>(TextCodec.Slice((string)predicate, 1, start), '˯', 751);
								start = start + 1;
								end = CharReader.GetStringLength<string>((string)predicate, 1016, 'ι') - 1;
								// Only the quote character found at the end is stripped, as a run
								// from each side. A value whose last character is not a quote
								// keeps its opening quote too.
								var quote = CharAt.K<string>(predicate as string, end, 663, '˿');
                                if (quote == '"' || quote == '\'')
                                {
                                    while (CharAt.K<string>((string)predicate, start, 751, 'ʇ') == quote)
									{
										start++;
									}
								}
									
								quote = CharAt.K<string>(predicate as string, end, 170, 'Â');
                                if (quote == '"' || quote == '\'')
                                {
									while (CharAt.K<string>((string)predicate, end, 364, 'Ą') == quote)
									{
                                        end--;
                                    }
                                }
                                attributeValue = ToStringValue.f<string>(TextCodec.Slice(predicate as string, start, end + 1), '͓', 851);
							}
							else
							{
								attributeName = ToStringValue.f<string>(TextCodec.SubstringFrom((string)predicate, 1), 'þ', 254);
							}

							// Without matchSelf, this picks the first child that matches both the
							// step name and the attribute. With matchSelf, this node itself must
							// carry the attribute.
							if (!matchSelf)
							{
							    node = links.Right;

                                while ((node as XmlTreeNode) != null)
								{
									if (((XmlTreeNode)node).MatchesName(step as string) && ((XmlTreeNode)node).MatchesAttribute((string)attributeName, attributeValue as string))
									{
										break;
									}
									node = ((RequestState)(node as XmlTreeNode)).WriteCursor;
								}
							}
							else
							{
								if (!MatchesAttribute((string)attributeName, attributeValue as string))
								{
									return null;
								}
							}
						}
						else
						{
							// 'last()' or 'last()-n' counts back from lastChild over same-named
							// children, skipping n matches. Example: for item, x, item, item and
							// 'item[last()-1]', end starts at 1, the last item drops it to 0, and
							// the item before it is returned. 'last()-' with nothing after gives
							// 0, since IsNumeric accepts an empty string.
							if (MatchReader.StartsWithValue<string, string>((string)predicate, "last()", 'È', '«'))
							{
								end = 0;
								
								if ((start = SerializerList.FindIndex<string>((string)predicate, '-', 706, 713)) > -1)
								{
									object offset = ToStringValue.f<string>(TextCodec.SubstringFrom(predicate as string, start + 1), 'ɔ', 596);
                                    if (IsNumeric(offset as string)) { end = ParseNumber(offset as string); }
                                    else { return null; }
								}
								
								node = lastChild;
                                while (node as XmlTreeNode != null)
								{
                                    if (((XmlTreeNode)node).MatchesName(step as string))
                                    {
                                        if (end == 0)
                                        {
                                            break;
                                        }
                                        end--;
                                    }
                                    node = ((RequestState)(node as XmlTreeNode)).ReadCursor;
                                }
							}
							else
							{
								// A predicate that is not numeric and starts with neither '@' nor
								// 'last()' yields null.
								return null;
							}
						}
					}
				}
				else
				{
					// With no predicate, the result is the first child whose name matches, or
					// null.
					if (!matchSelf)
					{
                        node = links.Right;

                        while ((node as XmlTreeNode) != null)
						{
                            if (((XmlTreeNode)node).MatchesName(step as string))
                            {
                                break;
                            }
                            node = ((RequestState)(node as XmlTreeNode)).WriteCursor;
                        }
                    }
                }
            }
            // Once the earlier checks have passed, matchSelf overrides what the branches above
            // picked, including '.' and '..'.
            if (matchSelf)
            {
                node = this;
            }

            // Remaining steps are always resolved among the chosen node's children, because the
            // recursive call passes false.
            if (tokens.HasMoreTokens() == true && (XmlTreeNode)node != null)
            {
                return ((XmlTreeNode)node).SelectFrom(tokens, false);
            }
            else
            {
                return node as XmlTreeNode;
            }
        }
        
		/// <summary>
		/// An empty name or '*' acts as a wildcard; any other name is compared by the ServerAddress
		/// that holds this node's name data.
		/// </summary>
		public bool MatchesName(string name)
		{
			if (CharReader.GetStringLength<string>(name, 467, 'ƒ') == 0 || OidMatcher.E<string, string>(name, "*", 21, 116))
			{
				return true;
			}

			return base.Encoding.Matches(name);
		}
		
		/// <summary>
		/// Every character must pass IsDigitChar, so an empty string returns true.
		/// </summary>
		static bool IsNumeric(string text)
		{
			int index = 0;
			while (index < CharReader.GetStringLength<string>(text, 595, 'Ȓ'))
			{
				if (ConversionHelper.IsDigitChar(CharAt.K<string>(text, index, 231, '\u008F'), 615, 582) == false)
				{
					return false;
				}
				index = index + 1;
			}
			return true;
		}
		
		/// <summary>
		/// Subtracts '0' (48) from each character and accumulates in base 10: '12' gives 1 * 10 + 2
		/// = 12. Callers check IsNumeric first.
		/// </summary>
		static int ParseNumber(string text)
		{
			int number = 0;
			int index = 0;
			while (index < CharReader.GetStringLength<string>(text, 488, 'Ʃ'))
			{
				number = number * 10 + (CharAt.K<string>(text, index, 519, 'ɯ') - 48);
				index = index + 1;
			}
			return number;
		}
       
		/// <summary>
		/// A 'prefix:name' argument is split so that the prefix is checked against GetPrefix and
		/// the rest against GetQuoteText. Without a prefix, any attribute prefix is accepted. The
		/// value is checked against GetMajorVersion, and the first attribute that passes returns
		/// true.
		/// </summary>
		public bool MatchesAttribute(string name, string value)
		{
			System.Object prefix = "";
			int colon = SerializerList.FindIndex<string>(name, ':', 403, 408);
			if (colon >= 0)
			{
				prefix = TextCodec.Slice(name, 0, colon);
				name = TextCodec.SubstringFrom(name, colon + 1);
			}

			int index = 0;
			while (index < Attributes.GetCount())
			{
				System.Object attribute = (XmlAttribute2)Attributes.GetItem(index);
				// An attribute with a different prefix falls through this empty branch, and the
				// loop still advances below.
				if (CharReader.GetStringLength<string>((prefix as string), 796, '͝') > 0 && !OidMatcher.E<string, string>(((XmlAttribute2)attribute).GetPrefix(), prefix as string, 204, 173))
				{
				}
				else if (OidMatcher.E<string, string>(((XmlAttribute2)attribute).GetQuoteText(), name, 598, 567) && OidMatcher.E<string, string>((attribute as XmlAttribute2).GetMajorVersion(), value, 237, 140))
				{
					return true;
				}
				index = index + 1;
			}
			return false;
		}

		/// <summary>
		/// Sets the owner first, then inserts after lastChild. For the first child lastChild is
		/// null, so InsertAfter falls back to PrependChild.
		/// </summary>
		public void AppendChild(XmlTreeNode child)
		{
			object owner = this;
			child.links.Left = owner as XmlTreeNode;
			InsertAfter(lastChild, child);
		}
		
		/// <summary>
		/// Returns without changes for nodes recorded in Children. Otherwise the child goes to the
		/// front when the chain is empty or no anchor is given, or is spliced between previous and
		/// its old successor, becoming lastChild when previous was the tail.
		/// </summary>
		void InsertAfter(XmlTreeNode previous, XmlTreeNode child)
		{
			if (ObjectFactory.IndexOfValue<System.Collections.ArrayList, System.Object>(Children, child, 36, 75) != -1)
			{
				return;
			}
			// The count rises before either path, so both the prepend and the splice are counted.
			WriteLength++;
			if (links.Right == null || lastChild == null || previous == null)
			{
				PrependChild(child);
				return;
			}

			RequestState next = ((RequestState)previous).WriteCursor;
			((RequestState)previous).WriteCursor = child;
			((RequestState)child).ReadCursor = previous;
			((RequestState)child).WriteCursor = next as XmlTreeNode;
			if (((XmlTreeNode)next) == null)
			{
				lastChild = child;
			}
			else
			{
				((RequestState)(next as XmlTreeNode)).ReadCursor = child;
			}
		}
		
		/// <summary>
		/// Makes child the first entry. In an empty chain it also becomes lastChild with both
		/// cursors cleared. Otherwise it points forward to the old first child, which points back
		/// to it, and lastChild is left as it was.
		/// </summary>
		void PrependChild(XmlTreeNode child)
		{
           object first = links.Right;

           if (((XmlTreeNode)first) == null)
			{
				lastChild = child;
				links.Right = child;
				((RequestState)child).WriteCursor = null;
				((RequestState)child).ReadCursor = null;
			}
			else
			{
				((RequestState)child).WriteCursor = links.Right;
				((RequestState)links.Right).ReadCursor = child;
				links.Right = child;
			}
		}

		/// <summary>
		/// Uses the same path syntax as SelectSingle, relative to this node's children. The found
		/// node is removed only if RemoveChild accepts it.
		/// </summary>
		public void RemoveChildNamed(string path)
		{
			  object child = this.SelectSingle(path);
			  if ((child as XmlTreeNode) != null)
			  {
				  this.RemoveChild((XmlTreeNode)child);
			  }
		}
		
		/// <summary>
		/// Returns at once for nodes owned by another node. An owned node missing from the chain is
		/// recorded in Children, so later InsertAfter calls for it do nothing. A linked node is
		/// unspliced, fixing links.Right when it was first and lastChild when it was last, and the
		/// count drops. The removed node keeps its own cursors and owner.
		/// </summary>
		public void RemoveChild(XmlTreeNode child)
		{
			if ((object)child.links.Left != (object)this)
			{
				return;
			}

			if (HasAncestor(child) == false)
			{
				Md5HmacKey.AppendToList<System.Collections.ArrayList, object>(Children, child, 410, 447);
				return;
			}
			WriteLength--;
			object previous = ((RequestState)child).ReadCursor;
			object next = ((RequestState)child).WriteCursor;

			if (previous as XmlTreeNode == null)
			{
				links.Right = (XmlTreeNode)next;
			}
			else
			{
				((RequestState)(previous as XmlTreeNode)).WriteCursor = ((XmlTreeNode)next);
			}

			if (((XmlTreeNode)next) == null)
			{
				lastChild = previous as XmlTreeNode;
			}
			else
			{
				((RequestState)(next as XmlTreeNode)).ReadCursor = previous as XmlTreeNode;
			}
		}
		
		/// <summary>
		/// The index counts from 0 along the chain, as in GetChildAt, so an index past the end
		/// removes nothing.
		/// </summary>
		public void RemoveAt(int index)
		{
			object child = this.GetChildAt(index);
			if ((child as XmlTreeNode) != null)
			{
				this.RemoveChild((XmlTreeNode)child);
			}
		}
		
		/// <summary>
		/// Returns the first child in chain order that passes MatchesName, so an empty name or '*'
		/// returns the first child.
		/// </summary>
		public XmlTreeNode FindChild(string name)
		{
            RequestState current = links.Right;

            while (current as XmlTreeNode != null)
            {
                if (((XmlTreeNode)current).MatchesName(name))
                {
                    return (XmlTreeNode)current;
                }
                current = ((RequestState)(current as XmlTreeNode)).WriteCursor;
            }
			return null;
		}

		/// <summary>
		/// Follows WriteCursor index times from the first child: 0 gives the first child and an
		/// index at or past the count gives null. A negative index also gives the first child,
		/// because the loop test fails at once.
		/// </summary>
		public XmlTreeNode GetChildAt(int index)
		{
            object current = links.Right;
			while (index-- > 0 && (XmlTreeNode)current != null)
			{
				current = ((RequestState)(current as XmlTreeNode)).WriteCursor;
			}
			return current as XmlTreeNode;
		}

		/// <summary>
		/// The new child goes after the child at index, not before it. Example: with children a, b,
		/// index 0 gives a, c, b. An index at or past the count makes GetChildAt return null, and
		/// the child is prepended: c, a, b.
		/// </summary>
		public void InsertChildAt(XmlTreeNode child, int index)
		{
			child.links.Left = this;
			object previous = this.GetChildAt(index);
			InsertAfter(previous as XmlTreeNode, child);
		}
		
		public void Insert(XmlTreeNode child, int index)
		{
			InsertChildAt(child, index);
		}
		
		/// <summary>
		/// GetText converts the current TextBuffer content to a string through
		/// OtherPrimeInfo.ToText, and SetText writes into that same buffer instance.
		/// </summary>
		public string GetText()
		{
            System.ICloneable text = OtherPrimeInfo.ToText<object>(TextBuffer, 'ɒ', 546);
			return (string)text;
		}
		
		public void SetText(string text)
		{
			TextBuffer.g(0);
			TextBuffer.AppendString(text);
		}
		
        /// <summary>
        /// MemberwiseClone makes a shallow copy: ChildNodes, Attributes, Children, TextBuffer, Tag
        /// and Schema are shared with the original, so a change made through either node shows in
        /// both.
        /// </summary>
        public override object Clone()
		{
            object copy = MemberwiseClone();
			return copy;
		}

		/// <summary>
		/// The static constructor runs RegisterResolver once, before the first instance is created
		/// or any static member is used.
		/// </summary>
		static XmlTreeNode() { AsnResolverElement.RegisterResolver(); }

        /// <summary>
        /// Gets a reference to the currently running thread.
        /// </summary>
        internal static Thread GetCurrentThread(char seed, int key) 
        {
            // The method loops on state. current is set to Thread.CurrentThread only in states 0
            // and 3, state 9 sets it to null, and state 4 returns whatever it holds, null unless
            // state 0 or 3 ran.
            Thread current = null;
            int counter = 0;
            int state = 5;
            char[] characters = CharTable.Characters;
            int[] mix = Pkcs12KeyDeriver.mixTable;
            byte[] buffer = SafeSortedList.Buffer;
            byte[] payload = ServiceDispatcher.Payload3;
            while (true)
            { 
               switch (state)
               {
                   case 5:
                       counter = 0;
                       state = characters[344] - 50161;
                       continue;
                   case 6:
                       // State 0 is chosen only when (key ^ seed) - 40 equals counter. With
                       // counter 0, that means key ^ seed == 40, for example seed 0 and key 40.
                       state = (((key ^ seed) - 40) ^ counter) == 0 ? 0 : mix[290] - 56211;
                       continue;
                   case 9:
                       current = null;
                       state = 8;
                       continue;
                   case 0:
                   case 3:
                       current = Thread.CurrentThread;
                       state = 8;
                       continue;
                   case 8:
                       ++counter;
                       // seed * seed + seed is a product of two consecutive integers and so is
                       // even, and int wrap-around keeps that parity. This test therefore always
                       // picks state 4, which returns. Example: seed 3 gives 9 + 3 = 12.
                       state = ((seed * seed + seed) % 2) == 0 ? 4 : characters[81] - 6821;
                       continue;
                   case 2:
                   case 7:
                       state = ((seed * seed + seed) % 2) == 0 ? 4 : characters[81] - 6821;
                       continue;
                   case 4:
                       return current;
                   case 11:
                       state = buffer[243] - 183;
                       continue;
                   case 10:
                       state = payload[155] - 137;
                       continue;
                   default:
                       state = 5;
                       continue;
               }
            }
        }

       /// <summary>
       /// This Encodings.Convert method converts a byte array from one encoding to another.
       /// </summary>
       internal static byte[] ConvertEncoding<T0, T1>(T0 source, T1 target, byte[] data, int index, int count, short seed, short key)
           where T0 : System.Text.Encoding
           where T1 : System.Text.Encoding
       {
           // Encoding.Convert runs only in states 0 and 9, on count bytes of data starting at
           // index. State 5 instead sets result to the input array itself, and state 4 returns
           // result.
           object result = null;
           int parity = 0;
           int counter = 0;
           int state = 11;
           byte[] payload = ServiceDispatcher.Payload3;
           int[] mix = Pkcs12KeyDeriver.mixTable;
           char[] lookup = CharLookup.Pw;
           byte[] agm = AgmTable.agm;
           char[] lookupC = CharLookupC.PE;
           char[] lookupD = CharLookupD.Pk;
           while (true)
           {
               switch (state)
               {
                   case 11:
                       counter = 0;
                       state = payload[217] - 98;
                       continue;
                   case 1:
                       // This writes into the shared static CharLookup.Pw table that lookup was
                       // read from, changing values that later state computations read. Operator
                       // precedence makes it (Pw[63] - key) & 13, so the stored value is between 0
                       // and 13.
                       CharLookup.Pw[63] = (char)(CharLookup.Pw[63] - key & 13);
                       // The first branch needs (seed ^ key) - 93 to equal counter.
                       state = (((seed ^ key) - 93) ^ counter) == 0 ? lookup[204] - 40083 : mix[192] - 22023;
                       continue;
                   case 5:
                       result = data;
                       state = agm[67] - 63;
                       continue;
                   case 0:
                   case 9:
                       result = System.Text.Encoding.Convert(source, target, data, index, count);
                       state = lookupC[315] - 37158;
                       continue;
                   case 3:
                   case 6:
                       ++counter;
                       // parity ends as seed * seed + seed, which is even for any seed, so the
                       // check in state 2 leads to state 4 and the method returns.
                       parity = seed * seed;
                       parity = seed + parity;
                       state = 2;
                       continue;
                   case 2:
                   case 8:
                       state = (parity % 2) != 0 ? lookupD[69] - 39892 : 4;
                       continue;
                   case 4:
                       return result as byte[];
                   case 7:
                       state = mix[168] - 52754;
                       continue;
                   default:
                       state = 11;
                       continue;
               }
           }
        }

        /// <summary>
        /// Combines or removes the invocation lists of two delegates.
        /// </summary>
        internal static Delegate UpdateDelegate<T0, T1>(T1 source, T0 value, int seed, char key) 
          where T0 : System.Delegate 
          where T1 : System.Delegate
        {
            // Delegate.Combine runs in states 5 and 12 and Delegate.Remove in state 4. State 2
            // clears result, and state 7 returns it.
            Delegate result = null;
            int parity = 0;
            int counter = 0;
            int state = 9;
            int[] table = ByteArrayValue.LookupTable;
            int[] mix = Pkcs12KeyDeriver.mixTable;
            byte[] tokens = ExtendedCertificate.TokenBytes;
            int[] codes = StatusCodes.LookupTable;
            byte[] agm = AgmTable.agm;
            byte[] payload = ServiceDispatcher.Payload3;

            while (true)
            {
                switch (state)
                {
                    case 9:
                        counter = 0;
                        state = 3;
                        continue;
                    case 3:
                    case 6:
                        // With counter 0, a value of 1 means seed ^ key == 126 and leads straight
                        // to Remove: seed 0 with key '~' (126) gives 126 - 125 = 1. A value of 0,
                        // or any other value, goes to a table-derived state.
                        switch (((seed ^ key) - 125) ^ counter)
                        {
                            case 0:
                                state = tokens[195] - 121;
                                break;
                            case 1:
                                state = 4;
                                break;
                            default:
                                state = mix[508] - 44998;
                                break;
                        }
                        continue;
                    case 2:
                        result = null;
                        state = 10;
                        continue;
                    case 11:
                        state = 10;
                        continue;
                    case 5:
                    case 12:
                        result = Delegate.Combine(source, value);
                        state = codes[240] - 60286;
                        continue;
                    case 4:
                        result = Delegate.Remove(source, value);
                        state = agm[134] - 24;
                        continue;
                    case 10:
                        ++counter;
                        // parity = key * key + key is even for every key, so whenever state 1 is
                        // reached it moves to 7 and returns.
                        parity = key * key;
                        parity = key + parity;
                        state = payload[271] - 71;
                        continue;
                    case 1:
                        state = (parity % 2) != 0 ? 3 : 7;
                        continue;
                    case 7:
                        return result;
                    case 8:
                        state = 3;
                        continue;
                    default:
                        state = table[120] - 8527;
                        continue;
                }
            }
        }

	   /// <summary>
	   ///  Use the CryptAcquireCertificatePrivateKey function to get a handle to the certificate's private key.
	   /// </summary>
	   internal static bool AcquireCertificateKey(nint certContext, int flags, ref nint keyHandle, ref int keySpec, ref bool callerFree, short seed, int key)
	   {
            // Only state 10 calls CryptAcquireCertificatePrivateKey through WinSSL and takes its
            // return value, and the ref arguments are passed only in that call. State 6 sets
            // result to true without calling it, and state 11 returns result.
            bool result = false;
            int counter = 0;
            int state = 5;
            byte[] payload = ServiceDispatcher.Payload3;
            int[] lookup = IntLookupB.l;
            byte[] shared = ServerAddress.SharedBytes;
            byte[] tokens = ExtendedCertificate.TokenBytes;
            while (true)
            {
                switch (state)
                {
                    case 5:
                        counter = 0;
                        state = lookup[278] - 32128;
                        continue;
                    case 1:
                    case 7:
                        // The first branch needs (seed ^ key) - 101 to equal counter. Any other
                        // value goes to state 6.
                        state = (((seed ^ key) - 101) ^ counter) == 0 ? shared[282] - 123 : 6;
                        continue;
                    case 6:
                        result = true;
                        state = tokens[219] - 93;
                        continue;
                    case 10:
                        result = WinSSL.CryptAcquireCertificatePrivateKey(certContext, flags, ref keyHandle, ref keySpec, ref callerFree);
                        state = 2;
                        continue;
                    case 2:
                        ++counter;
                        // seed * seed + seed is even for any seed, so this always takes
                        // shared[494] as the next state directly, with no offset subtracted.
                        state = (seed * seed + seed) % 2 == 0 ? shared[494] : 9;
                        continue;
                    case 0:
                    case 8:
                    case 9:
                        state = lookup[331] - 63797;
                        continue;
                    case 4:
                        state = 1;
                        continue;
                    case 11:
                        return result;
                    default:
                        state = payload[263] - payload[44];
                        continue;
                }
            }
       }

       /// <summary>
       /// This CollectionBase.GetEnumerator method returns an enumerator that can iterate through a collection.
       /// </summary>
       internal static IEnumerator GetCollectionEnumerator<T0>(T0 collection, char seed, int key)
       where T0 : System.Collections.ReadOnlyCollectionBase
       {
            // GetEnumerator is called on the collection in states 8 and 9. State 0 clears result,
            // and state 5 returns it.
            object result = null;
            int marker = 0;
            int counter = 0;
            int state = 2;
            byte[] blocks = SyleNia.CipherTransformWithBlocks.f;
            byte[] buffer = SafeSortedList.Buffer;
            byte[] payload = ServiceDispatcher.Payload3;
            char[] lookup = CharLookup.Pw;
            while (true)
            {
                switch (state)
                {
                    case 2:
                        counter = 0;
                        state = 1;
                        continue;
                    case 1:
                        // When (key ^ seed) - 44 equals counter, the buffer-derived state is
                        // chosen; otherwise blocks[97] is used as the state directly.
                        state = (((key ^ seed) - 44) ^ counter) == 0 ? buffer[491] - 223 : blocks[97];
                        continue;
                    case 0:
                        result = null;
                        state = payload[93] / 7;
                        continue;
                    case 8:
                    case 9:
                        result = collection.GetEnumerator();
                        state = 10;
                        continue;
                    case 10:
                        ++counter;
                        marker = 248;
                        // marker is 248 here, so marker / 2 - 31 is 93, and 124 < 93 is false. The
                        // next state therefore always comes from lookup[75] - 43612.
                        state = (124 < marker / 2 - 31) ? 1 : lookup[75] - 43612;
                        continue;
                    case 6:
                        // If state 6 is reached while marker is still 0, the expression is 0 / 2 -
                        // 31 = -31, which also fails, giving the same transition as state 10.
                        state = (124 < marker / 2 - 31) ? 1 : lookup[75] - 43612;
                        continue;
                    case 5:
                        return (IEnumerator)result;
                    case 3:
                    case 4:
                        state = 1;
                        continue;
                    default:
                        state = 2;
                        continue;
                }
            }
        }
    }
}
