namespace QuadeRix {

	using System;
	using System.IO;
	using System.Collections;
	using System.Data.Common;

	/// <summary>
	/// Represents an element node in the DOM tree structure.
	/// </summary>
	internal sealed class XPathNode:NodeBase2 {
		/// <summary>
		/// Attribute nodes of this element. FindAttributeValue searches this list when it resolves
		/// a path prefix.
		/// </summary>
		internal UntypedList Attributes;
		/// <summary>
		/// Namespace entries for this element. HasAttribute matches attribute predicates against
		/// this list, not against Attributes.
		/// </summary>
		internal UntypedList Namespaces;
		internal int Line;
		internal int Tag;
		internal int Column;
		internal int Marker;
		internal int Position;
		/// <summary>
		/// If true, the node data is owned by this node and may be changed in place.</summary>
		private bool dataInitialized;
		private MelmeTro.OftpportOps.StopServer.ServerHandles handles;
		/// <summary>
		/// A node found in this list is never linked in again by InsertChildAfter. RemoveChild adds
		/// a node here when it names this node as parent but is not in the sibling chain.
		/// </summary>
		internal UntypedList childList = new UntypedList();
		/// <summary>
		/// Buffer holding the node's text.</summary>
		internal TextBuilder textBuffer = new TextBuilder( 16 );
		internal object pendingValue = null;
		internal XmlStreamParser scope = null;
		// The tree links: parent, firstChild, nextSibling and previousSibling, and the
		// count of children (childNodeCount).
		internal XPathNode parent;
		internal XPathNode firstChild;
		internal XPathNode nextSibling;
		internal XPathNode previousSibling;
		internal int childNodeCount;

		/// <summary>
		/// Initializes a new instance of the XPathNode class.</summary>
		public XPathNode() {
			Attributes = new UntypedList();
			Namespaces = new UntypedList();
			this.handles.Secondary = new NodeData();
			dataInitialized = true;
		}
		/// <summary>
		/// Initializes a new instance of the XPathNode class.</summary>
		public XPathNode( XPathNode parent,string name,string prefix, string namespaceName, string namespaceUri, UntypedList namespaces,
				UntypedList attributes, int line, int column, XmlStreamParser parser, int position) {
			this.parent = parent;
			this.handles.Secondary = new NodeData( namespaceName, namespaceUri, name, prefix);
			dataInitialized = true;
			Namespaces = namespaces;
			Attributes = attributes;
			Line = line;
			Column = column;
			scope = parser;
			Position = position;
		}
		/// <summary>
		/// Initializes a new instance of the XPathNode class that shares existing node data.</summary>
		internal XPathNode( XPathNode parent,NodeData data,UntypedList namespaces,UntypedList attributes,int line,int column,XmlStreamParser parser,int position) {
			this.parent = parent;
			this.handles.Secondary = data;
			dataInitialized = false;
			Namespaces = namespaces;
			Attributes = attributes;
			Line = line;
			Column = column;
			Position = position;
			scope = parser;
		}
		/// <summary>
		/// Determines if a node is a child of this node.</summary> <param name="node">
		/// The node in question</param> <returns>
		/// If true, the node is a child of this node.</returns>
		public bool ContainsNode(XPathNode node) {
			// The walk starts at the head of the child chain (u) and follows T. Only direct
			// children are found, not deeper descendants.
			NodeBase2 current = firstChild;
			while( current != null) {
				if(object.ReferenceEquals( node, current as XPathNode) == true) {
					return true;
				}
				current = ( current as XPathNode).nextSibling;
			}
			return false;
		}
		/// <summary>
		/// Gets the node's name.</summary>
		public string GetName() {
			return handles.Secondary.p as string;
		}
		/// <summary>
		/// Gets the node's value.</summary>
		public string GetValue() {
			return handles.Secondary.K as string;
		}
		/// <summary>
		/// Sets the node's value.</summary> <param name="value">
		/// The value.</param>
		public void SetValue(string value) {
			this.EnsureData().K = value;
		}
		/// <summary>
		/// Gets the node's prefix.</summary>
		public string GetPrefix() {
			return handles.Secondary.x as string;
		}
		/// <summary>
		/// Sets the node's local name.</summary> <param name="value">
		/// The new name.</param>
		public void SetLocalName(string value) {
			this.EnsureData().q( value);
		}
		/// <summary>
		/// Gets the node's namespace.</summary>
		public string GetNamespaceUri() {
			return handles.Secondary.G() as string;
		}
		/// <summary>
		/// Gets the node's qualified name.</summary>
		public string GetQualifiedName() {
			return handles.Secondary.A as string;
		}
		/// <summary>
		/// Sets the node's prefix.</summary> <param name="value">
		/// The value.</param>
		public void SetPrefix( string value) {
			this.EnsureData().L( value);
		}
		/// <summary>
		/// Gets the DOM path of the node.</summary>
		public string GetPath() {
			// The root has no parent, so its path starts from an empty string. Each level adds "/"
			// and its own name, giving paths such as "/root/item".
			string parentPath;
			if(   this.parent != null) {
				parentPath = this.parent.GetPath() as string;
			} else {
				parentPath = "";
			}

			return QuadeRix.TransferPump.ReplaceText<string, string, string>(parentPath, "/", GetName(), 'ʧ', 'ʬ');
		}
		/// <summary>
		/// Gets the number of child nodes.</summary>
		public int GetCount() {
			return childNodeCount;
		}
		/// <summary>
		/// Gets the node's last child element node.</summary>
		public XPathNode GetLastChild() {
			// handles.Primary is the tail of the child chain. InsertChildAfter moves it forward
			// when a node is linked after the current tail.
			NodeBase2 child;
			child = this.handles.Primary;
			return child as XPathNode;
		}
		/// <summary>
		/// Gets the node's first child element node.</summary>
		public XPathNode GetFirstChild() {
			// u is the head of the child chain. PrependChild writes the head here.
			return (XPathNode)(this.firstChild as XPathNode);
		}
		/// <summary>
		/// Gets the node's next sibling element node.</summary>
		public XPathNode GetNextSibling() {
			return this.nextSibling as XPathNode;
		}
		/// <summary>
		/// Gets the node's previous sibling element node.</summary>
		public XPathNode GetPreviousSibling() {
			return this.previousSibling as XPathNode;
		}
		/// <summary>
		/// Gets the node's parent element node.</summary>
		public XPathNode GetParent() {
			NodeBase2 parent;
			parent = this.parent;
			return (XPathNode)(parent as XPathNode);
		}
		/// <summary>
		/// Sets the node's parent reference.</summary> <param name="parent">
		/// The parent node.</param>
		public void SetParent(XPathNode parent) {
			this.parent = parent;
		}
		/// <summary>
		/// Gets the node's data, making a private copy first when it is shared.</summary>
		internal NodeData EnsureData() {
			// Copy-on-write: shared or missing data is replaced by a private copy before the
			// caller can change it.
			if( handles.Secondary == null || dataInitialized == false) {
				this.handles.Secondary = new NodeData( this.handles.Secondary);
				dataInitialized = true;
			}

			return this.handles.Secondary as NodeData;
		}
		/// <summary>
		/// Replaces the node's data.</summary>
		public void SetData(string prefix, string name, string uri) {
			this.handles.Secondary = new NodeData( prefix, name, uri);
			dataInitialized = true;
		}
		/// <summary>
		/// Gets the number of child nodes.</summary>
		public int GetDescendantCount() {
			return childNodeCount;
		}
		/// <summary>
		/// Gets a list of the node's children.</summary>
		public UntypedList CollectNodes() {
			// Y is used only as the initial capacity. The list is filled by walking the chain from
			// the head.
			UntypedList nodes = new UntypedList( childNodeCount);
			NodeBase2 current = firstChild;
			while( current != null) {
				SessionHandler.CollectState<System.Collections.ArrayList, object>(nodes, (XPathNode)current, 635, 542);
				current = ( current as XPathNode).nextSibling;
			}

			return (UntypedList)nodes;
		}
		/// <summary>
		/// Gets the number of children of the parent node.</summary>
		public int GetParentCount( string prefix) {
			// The prefix argument is not used. The result is the parent's child count, or 0 at the
			// root.
			if( this.parent != null) {
				return this.parent.childNodeCount;
			} else {
				return 0;
			}
		}
		/// <summary>
		/// Resolves a namespace prefix using scoping.</summary>
		public string FindAttributeValue( string prefix) {
			// The prefix may match either the value or the name of an attribute. Either way the
			// attribute's name is returned.
			int index = 0;
			while( index < Attributes.CountItems()) {
				NodeAttribute attribute = (NodeAttribute)Attributes.PeekAt( index);
				if( TextHelper2.Matches<string, string>(attribute.GetValue(), prefix, 597, 610) || TextHelper2.Matches<string, string>(attribute.GetName(), prefix, 746, 733)) {
					return attribute.GetName();
				}
				index++;
			}
			// Unmatched prefixes are looked up in ancestors. At the root the result is an empty
			// string, which ResolvePath treats as "no match".
			if( this.parent != null) {
				return this.parent.FindAttributeValue( prefix);
			} else {
				return "";
			}
		}
		/// <summary>
		/// Finds a node based on the DOM path provided.</summary>
		public XPathNode SelectNode( string path) {
			return this.SelectPath( new StringTokenizer( path, "/")) as XPathNode;
		}
		/// <summary>
		/// Returns the next node that matches the DOM path.</summary>
		public XPathNode SelectPath( StringTokenizer tokens) {
			return this.ResolvePath( tokens, false) as XPathNode;
		}
		/// <summary>
		/// Resolves the remaining steps of a DOM path expression.</summary>
		public XPathNode ResolvePath( StringTokenizer tokens, bool matchSelf) {
			NodeBase2 candidate = null;
			string step = tokens.NextToken();

			if( TextHelper2.Matches<string, string>(step, ".", 369, 326)) {
				candidate = this;
			} else if( TextHelper2.Matches<string, string>(step, "..", 669, 682)) {
				candidate = this.parent;
			} else {
				int pos = 0, end = 0;
				string predicate = "";

				// A step such as "item[2]" is split into the name "item" and the predicate "2".
				// The predicate is the trimmed text between the first '[' and the following ']'.
				if( (pos = SocketSupport.IndexOfChar<string>( step, '[', 18, 84)) > -1) {
					end = SearchHelper.FindIndex<string>( step, ']', pos, 518, 606);
					predicate = EnumParser.TrimText<string>( TextCodec.Substring( step, pos + 1, end), 344, 338);
					step = EnumParser.TrimText<string>( TextCodec.Substring( step, 0, pos), 421, 431);
				}

				if( (pos = SocketSupport.IndexOfChar<string>( step, ':', 163, 229)) != -1) {
					// A prefixed step is rewritten to namespace text, a slash and the local name,
					// so that it can be compared in MatchesName. An unresolved prefix ends the
					// whole query with null.
					string uri = this.FindAttributeValue( EnumParser.TrimText<string>( TextCodec.Substring( step, 0, pos), 984, 978));
					if( EncodeStream.GetStringLength<string>( uri, 861, 874) == 0) {
						return null;
					}

					if( !MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>( uri, "/", 671, 'ʂ')) {
						uri = PathAndCryptoSupport.JoinPaths<string, string>( uri, "/", 173, 138);
					}

					step = PathAndCryptoSupport.JoinPaths<string, string>( uri, EnumParser.TrimText<string>( TextCodec.TailOfString( step, pos + 1), 351, 341), 196, 227);
				}

				if( EncodeStream.GetStringLength<string>( step, 930, 917) > 0 && matchSelf == true && this.MatchesName( step) == false) {
					return null;
				}

				if( EncodeStream.GetStringLength<string>( predicate, 960, 1015) > 0 && this.firstChild != null) {
					if( IsNumber( predicate)) {
						// Positions count from 1. The upper bound is the total child count Y, not
						// the number of children with a matching name. A position past the last
						// match leaves the candidate null. IsNumber accepts an empty string, and
						// ParseNumber turns it into 0, so this check rejects it.
						if( (pos = ParseNumber( predicate)) < 1 || pos > this.childNodeCount) {
							return null;
						}

						if( matchSelf == false) {
							candidate = this.firstChild;
							while( candidate != null) {
								if( ( candidate as XPathNode).MatchesName( step) == true) {
									// Counts down only on children whose name matches. For
									// "item[2]" the walk stops at the second "item" and skips
									// other names.
									pos--;
								}
								if( pos == 0) {
									break;
								}
								candidate = ( candidate as XPathNode).nextSibling;
							}
						} else {
							// When a step tests this node itself, only position 1 can match.
							if( pos != 1) {
								return null;
							}
						}
					} else if( TextHelper2.Matches<string, string>( predicate, "@", 193, 249)) {
						string attributeName = "";
						string attributeValue = "";

						// The '=' must come after the "@" and at least one name character. Without
						// '=', the attribute value stays empty.
						if( (pos = SearchHelper.FindIndex<string>( predicate, '=', 1, 456, 400)) > 1) {
							attributeName = EnumParser.TrimText<string>( TextCodec.Substring( predicate, 1, pos), 522, 512);
							pos++;
							end = EncodeStream.GetStringLength<string>( predicate, 42, 29) - 1;
							// Quote characters matching the closing character are removed from
							// both ends. Both @a="x" and @a='x' yield the value x.
							char quote = DotStuffedReader.CharAt<string>( predicate, end, 'h', 120);
							if( quote == '\"' || quote == '\'') {
								while( DotStuffedReader.CharAt<string>( predicate, pos, 'ʋ', 667) == quote) {
									pos++;
								}
							}
							quote = DotStuffedReader.CharAt<string>( predicate, end, 'ʬ', 700);
							if( quote == '\"' || quote == '\'') {
								while( DotStuffedReader.CharAt<string>( predicate, end, 'M', 93) == quote) {
									end--;
								}
							}
							attributeValue = EnumParser.TrimText<string>( TextCodec.Substring( predicate, pos, end + 1), 321, 331);
						} else {
							attributeName = EnumParser.TrimText<string>( TextCodec.TailOfString( predicate, 1), 784, 794);
						}

						if( matchSelf == false) {
							candidate = this.firstChild;
							while( candidate != null) {
								if( ( candidate as XPathNode).MatchesName( step) == true && ( candidate as XPathNode).HasAttribute( attributeName, attributeValue) == true) {
									break;
								}
								candidate = ( candidate as XPathNode).nextSibling;
							}
						} else {
							if( this.HasAttribute( attributeName, attributeValue) == false) {
								return null;
							}
						}
					} else if( TextHelper2.Matches<string, string>( predicate, "last()", 969, 1009)) {
						int skip = 0;
						if( (pos = SocketSupport.IndexOfChar<string>( predicate, '-', 260, 322)) > -1) {
							string offset = EnumParser.TrimText<string>( TextCodec.TailOfString( predicate, pos + 1), 678, 684);
							if( IsNumber( offset)) {
								skip = ParseNumber( offset);
							} else {
								return null;
							}
						}

						// last() walks backwards from the tail through H. "last()-1" skips one
						// matching child, so it selects the second-to-last match. A non-numeric
						// offset gives null.
						candidate = this.handles.Primary;
						while( candidate != null) {
							if( ( candidate as XPathNode).MatchesName( step) == true) {
								if( skip == 0) {
									break;
								}
								else {
									skip--;
								}
							}
							candidate = ( candidate as XPathNode).previousSibling;
						}
					} else {
						return null;
					}
				} else {
					if( matchSelf == false) {
						candidate = this.firstChild;
						while( candidate != null) {
							if( ( candidate as XPathNode).MatchesName( step) == true) {
								break;
							}
							candidate = ( candidate as XPathNode).nextSibling;
						}
					}
				}
			}

			// In self mode the result is always this node once its checks have passed, whatever
			// the branches above set.
			if( matchSelf == true) {
				candidate = this;
			}

			if( tokens.HasMoreTokens() == true && candidate != null) {
				return ((XPathNode)candidate).ResolvePath( tokens, false);
			} else {
				return candidate as XPathNode;
			}
		}


		/// <summary>
		/// Determines if a node's name matches the name specified.</summary>
		public bool MatchesName(  string name) {
			// An empty name or "*" matches every node.
			if( EncodeStream.GetStringLength<string>( name, 837, 882) == 0 ||   TextHelper2.Matches<string, string>( name, "*", 446, 393)) {
				return true;
			}

			return handles.Secondary.k( name);
		}
		/// <summary>
		/// Determines if a string is a number.</summary>
		private static bool IsNumber( string text) {
			int index = 0;
			while( index < EncodeStream.GetStringLength<string>( text, 118, 65)) {
				if( MelmeTro.ScpportOps.WebStart.IsDigitCheck( DotStuffedReader.CharAt<string>( text, index, '\u0096', 134), 507, 430) == false) {
					return false;
				}
				index++;
			}
			return true;
		}
		/// <summary>
		/// Retrieves a number from a string.  Does no input checking.</summary>
		private static int ParseNumber( string text) {
			int result = 0;
			int index = 0;

			while( index < EncodeStream.GetStringLength<string>( text, 356, 339)) {
				// Digits are accumulated from left to right, so "12" gives 1*10+2 = 12. Long digit
				// strings overflow int without an error.
				result = result * 10 + ( DotStuffedReader.CharAt<string>( text, index, 'X', 72) - '0');
				index++;
			}

			return result;
		}
		/// <summary>
		/// Determines if an attribute matches exactly the conditions passed in.</summary>
		public bool HasAttribute( string name, string value) {
			string prefix = "";

			// "p:name" is split into its parts. With no prefix, any namespace entry whose key and
			// value match is accepted.
			int colon = SocketSupport.IndexOfChar<string>( name, ':', 659, 725);
			if( colon >= 0) {
				prefix = TextCodec.Substring( name, 0, colon);
				name = TextCodec.TailOfString( name, colon + 1);
			}

			for( int index = 0 ; index < Namespaces.CountItems() ; index++) {
				ServerEntry entry = (ServerEntry)Namespaces.GetAt( index);
				if( EncodeStream.GetStringLength<string>( prefix, 486, 465) <= 0 || TextHelper2.Matches<string, string>( entry.GetAddress(), prefix, 1018, 973)) {
					if( TextHelper2.Matches<string, string>( entry.GetKey(), name, 900, 947) && TextHelper2.Matches<string, string>( entry.GetExtra(), value, 700, 651)) {
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Appends a child node.</summary>
		public void AppendChild( XPathNode node) {
			// The parent is set before linking. Insertion goes after the tail, which makes this an
			// append.
			node.parent = this;
			this.InsertChildAfter( handles.Primary, node);
		}
		/// <summary>
		/// Internal method to insert node. Performs no hierarchy testing.</summary>
		private void InsertChildAfter( XPathNode previous, XPathNode node) {
			if( ListIndexer.Y<object, System.Collections.ArrayList>(childList, node, 169, '÷') != -1) {
				return;
			}

			// The count is raised before linking. Every path below links the node, but a node
			// found in childList returns before this point.
			childNodeCount += 1;

			// An empty list or a null previous node makes the new node the head of the chain.
			if( firstChild == null || this.handles.Primary == null || previous == null) {
				PrependChild( node);
			} else {
				NodeBase2 next = previous.nextSibling;
				previous.nextSibling = node;
				node.previousSibling = previous;
				node.nextSibling = next as XPathNode;

				// The new node becomes the tail when it is linked after the old tail.
				if(  next as XPathNode == null) {
					this.handles.Primary = node;
				} else {
					( next as XPathNode).previousSibling = node;
				}
			}
		}
		/// <summary>
		/// Internal method which inserts a node at the start of the child list.</summary>
		private void PrependChild( XPathNode node) {
			object head = firstChild;
			// In an empty list the node becomes both head and tail. Its stale sibling links are
			// cleared here.
			if( head as XPathNode == null ) {
				this.handles.Primary = node;
				this.firstChild = node;
				node.nextSibling = null;
				node.previousSibling = null;
			} else {
				node.nextSibling = firstChild;
				firstChild.previousSibling = node;
				firstChild = node;
			}
		}
		/// <summary>
		/// Deletes a child node.</summary>
		public void RemovePath( string path) {
			NodeBase2 node = SelectNode( path);
			if( node != null) {
				RemoveChild( node as XPathNode);
			}
		}
		/// <summary>
		/// Deletes a child node.</summary>
		public void RemoveChild( XPathNode node) {
			// Nodes with a different parent are ignored. A node that names this parent but is not
			// in the chain is recorded in childList and the count stays unchanged.
			if( node.parent != this) {
				return;
			}

			if( ContainsNode( node) == false) {
				SessionHandler.CollectState<System.Collections.ArrayList, object>(childList, node, 169, 204);
				return;
			}

			childNodeCount--;
			NodeBase2 previous = node.previousSibling;
			NodeBase2 next = node.nextSibling;

			// Both ends are fixed up. Removing the head moves u, and removing the tail moves
			// handles.Primary. The removed node's own H, T and P are left as they are.
			if( previous as XPathNode == null) {
				firstChild = next as XPathNode;
			} else {
				(previous as XPathNode).nextSibling = next as XPathNode;
			}

			if( next  as XPathNode == null) {
				this.handles.Primary = previous as XPathNode;
			} else {
				( next as XPathNode).previousSibling = previous as XPathNode;
			}
		}
		/// <summary>
		/// Deletes a child node by position.</summary>
		public void RemoveAt( int index) {
			object child = GetChildAt( index);
			if( (XPathNode)child != null) {
				RemoveChild( child as XPathNode);
			}
		}
		/// <summary>
		/// Finds the first child element node with the specified name.</summary>
		public XPathNode FindChild( string name) {
			NodeBase2 child = firstChild;
			while( child != null) {
				if( ( child as XPathNode).MatchesName( name) == true) {
					return child as XPathNode;
				}
				child = (child as XPathNode).nextSibling;
			}
			return null;
		}
		/// <summary>
		/// Determines the child element node specified by position.</summary>
		public XPathNode GetChildAt( int index) {
			object child = firstChild;
			// The index is zero-based from the head. An index past the end returns null, and an
			// index of 0 or less returns the head.
			while( index-- > 0 && child as XPathNode != null) {
				child =(child as XPathNode).nextSibling;
			}		return child as XPathNode;
		}
		/// <summary>
		/// Inserts an element node after the child element node at the given position.</summary>
		public void InsertAt( XPathNode node, int index) {
			// An index past the end yields a null predecessor, so the node is inserted at the
			// head, not the end.
			node.parent = this;
			object previous = GetChildAt( index);
			InsertChildAfter( (XPathNode)previous, node);
		}
		/// <summary>
		/// Inserts an element node after the child element node at the given position.</summary>
		public void AddAt( XPathNode node, int index) {
			InsertAt( node, index);
		}
		/// <summary>
		/// Gets the text stored for the node.</summary>
		public string GetText() {
			return EdiHelpers.FormatAsString<object>( textBuffer, 'Ϲ', 959) as string;
		}
		/// <summary>
		/// Sets the text stored for the node.</summary> <param name="text">
		/// The value.</param>
		public void SetText(string text) {
			// Clears the buffer first, so text replaces the previous value instead of being
			// appended.
			textBuffer.SetLength( 0);
			textBuffer.Append( text);
		}
		/// <summary>
		/// Creates a shallow copy of the node.</summary>
		public override object Clone() {
			// Shallow copy: the clone shares the attribute, namespace and child lists, the text
			// buffer and the node-data reference with this node.
			return this.MemberwiseClone();
		}
		/// <summary>
		/// Deletes the file at the given path.</summary>
		internal static void DeleteFile<T0>( T0 path, short check, int seed) where T0 : class {
			File.Delete( path as string);
		}
		/// <summary>
		/// Creates a parameter from the given provider factory.</summary>
		internal static DbParameter CreateDbParameter<T0>( T0 factory, char check, char seed) where T0 : DbProviderFactory {
			return factory.CreateParameter();
		}
	}

}
