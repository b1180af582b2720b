/*
 * Base node of a navigable tree. Each node has forward and backward sibling links, a reference to
 * the container that attached it, and virtual hooks for name, namespace, type, children and
 * segment that subclasses override. Select reads a path step by step from a StringTokenizer, one
 * recursive call per step, and resolves '.', '..', names and bracketed predicates against a node's
 * children. GetFullPath builds the reverse: a chain of '/name[n]' steps from the outermost
 * container down.
 */
using System;
namespace AS2Connector34y
{
	internal class NodeBase : EdiNodeBase
	{
		/// <summary>
		/// Forward sibling link; SetFirstChild and SetParent keep it paired with the J link of the
		/// neighbouring node.
		/// </summary>
		private NodeBase next;

		internal static byte[] lookupTable;

		/// <summary>
		/// Holds the container passed to SetOwner; GetNextNode, '..' steps and GetFullPath read it.
		/// </summary>
		private EdiBuilder.ByteSource parent;

		/// <summary>
		/// In a ContainerNode this is the head of the child list, returned by GetParent.
		/// </summary>
		internal NodeBase owner;

		/// <summary>
		/// Child count in a ContainerNode, raised by each append and used to bound numeric
		/// predicates.
		/// </summary>
		internal int revision;

		public NodeBase()
			: base()
		{
			parent.Data = null;
			next = null;
			J = null;
		}

		public virtual void Reset()
		{
			parent.Data = null;
			next = null;
			J = null;
		}

		public NodeBase GetNextNode()
		{
			return parent.Data as NodeBase;
		}

		public void SetOwner(NodeBase node)
		{
			parent.Data = node;
		}

		public virtual int GetRevision()
		{
			return 0;
		}

		public virtual NodeBase GetParent()
		{
			return null;
		}

		public virtual NodeBase GetLastChild()
		{
			return null;
		}

		public virtual string GetLocalName()
		{
			IConvertible name = "";
			return (string)name;
		}

		public virtual string GetNamespace()
		{
			IEquatable<string> name = "";
			return (string)name;
		}

		public virtual int GetNodeType()
		{
			return 0;
		}

		public NodeBase GetNextSibling()
		{
			return next;
		}

		/// <summary>
		/// Links node in as this node's next sibling and points node's J back here; null leaves
		/// this node last.
		/// </summary>
		public void SetFirstChild(NodeBase node)
		{
			next = node;
			bool flag = node != null;
			if (flag)
			{
				node.J = this;
			}
		}

		/// <summary>
		/// Mirror of SetFirstChild: sets J to node and makes this node the next sibling of node.
		/// </summary>
		public void SetParent(NodeBase node)
		{
			J = node;
			bool flag = node != null;
			if (flag)
			{
				node.next = this;
			}
		}

		public virtual void AttachTo(NodeBase node)
		{
		}

		public virtual void InsertAt(NodeBase node, int position)
		{
		}

		public virtual EdiSegment GetSequenceOwner()
		{
			return null;
		}

		public virtual EdiSegment GetSequence()
		{
			return null;
		}

		/// <summary>
		/// False when there is no segment or it has no element by that name; otherwise the two
		/// values are compared ignoring case.
		/// </summary>
		public bool AttributeEquals(string name, string value)
		{
			EdiSegment segment = GetSequence();
			bool flag = segment == null;
			bool result;
			if (flag)
			{
				result = false;
			}
			else
			{
				ElementCursor element = segment.FindElement(name);
				bool flag2 = element == null;
				if (flag2)
				{
					result = false;
				}
				else
				{
					result = CertificateCodec.EqualsIgnoreCase(value, element.GetValue());
				}
			}
			return result;
		}

		public bool AttributeMatches(string name, string value)
		{
			EdiSegment segment = GetSequence();
			bool flag = segment == null;
			bool result;
			if (flag)
			{
				result = false;
			}
			else
			{
				ElementCursor element = segment.FindElement(name);
				bool flag2 = element == null;
				if (flag2)
				{
					result = false;
				}
				else
				{
					// Unlike AttributeEquals, a null value only requires the element to exist.
					result = value == null || CertificateCodec.EqualsIgnoreCase(value, element.GetValue());
				}
			}
			return result;
		}

		/// <summary>
		/// Tests the requested name through the buffer checks on the '*' literal, then against the
		/// local name and, if that fails, the namespace, so SchemaNode2 and NamespaceNode can also
		/// be selected by their segment content.
		/// </summary>
		public virtual bool MatchesName(string name)
		{
			global::TextBuffer buffer = new global::TextBuffer();
			buffer.L(name);
			bool flag = buffer.n() != 0 && !buffer.b("*");
			bool result;
			if (flag)
			{
				flag = !buffer.k(GetLocalName());
				if (!flag)
				{
					result = true;
				}
				else
				{
					result = buffer.k(GetNamespace());
				}
			}
			else
			{
				result = true;
			}
			return result;
		}

		/// <summary>
		/// With matchSelf set, the step describes this node: a failing name or predicate returns
		/// null, and otherwise this node is the result. Without it, the step picks among the
		/// children, and the result then takes the next token, if any, as a child step.
		/// </summary>
		public NodeBase Select(StringTokenizer tokenizer, bool matchSelf)
		{
			NodeBase node = null;
			global::TextBuffer step = new global::TextBuffer();
			step.L(tokenizer.ReadToken());
			// '.' stays on this node and '..' moves to the container recorded by SetOwner; neither
			// branch reads a predicate.
			bool flag = step.b(".");
			if (flag)
			{
				node = this;
			}
			else
			{
				flag = step.b("..");
				if (flag)
				{
					node = parent.Data as NodeBase;
				}
				else
				{
					int num = 0;
					int end = 0;
					global::TextBuffer predicate = new global::TextBuffer();
					// Text between the first '[' and the following ']' is split off as the
					// predicate, and the step keeps the part before it.
					flag = (num = step.A("[")) >= 0;
					if (flag)
					{
						end = step.U("]", num);
						predicate.y(step.cn(num + 1), end - num - 1);
						predicate.O();
						step.F(0, num);
						step.O();
					}
					flag = step.n() > 0 && matchSelf && !MatchesName(step.b());
					if (flag)
					{
						return null;
					}
					// Predicates are only evaluated when this node has a first child; otherwise
					// the plain name walk below runs.
					flag = predicate.n() > 0 && GetParent() != null;
					if (flag)
					{
						// Numeric predicates are 1-based and must not exceed the child count; e.g.
						// 'seg[2]' counts down on each child whose name matches and stops at the
						// second, while '[0]' returns null.
						flag = IsAllDigits(predicate.b());
						if (flag)
						{
							num = ToNumber(predicate.b());
							flag = num < 1 || num > GetRevision();
							if (flag)
							{
								return null;
							}
							flag = !matchSelf;
							if (flag)
							{
								for (node = GetParent(); node != null; node = node.next)
								{
									flag = node.MatchesName(step.b());
									if (flag)
									{
										num--;
									}
									flag = num == 0;
									if (flag)
									{
										break;
									}
								}
							}
							else
							{
								flag = num != 1;
								if (flag)
								{
									return null;
								}
							}
						}
						else
						{
							// An '@name=value' predicate picks the first child with a matching
							// name whose segment element equals the value, ignoring case.
							flag = predicate.G("@");
							if (flag)
							{
								global::TextBuffer attributeName = new global::TextBuffer();
								global::TextBuffer attributeValue = new global::TextBuffer();
								flag = (num = predicate.U("=", 1)) > 1;
								if (flag)
								{
									attributeName.y(predicate.cn(1), num - 1);
									attributeName.O();
									num++;
									end = predicate.n() - 1;
									char quote = predicate.cE(end);
									// Quotes are recognised by the last character, and that same
									// character is skipped repeatedly at both ends, so '"abc"'
									// yields abc.
									flag = quote == '"' || quote == '\'';
									if (flag)
									{
										while (predicate.cE(num) == quote)
										{
											num++;
										}
									}
									quote = predicate.cE(end);
									flag = quote == '"' || quote == '\'';
									if (flag)
									{
										while (predicate.cE(end) == quote)
										{
											end--;
										}
									}
									attributeValue.y(predicate.cn(num), end + 1 - num);
									attributeValue.O();
								}
								else
								{
									attributeName.L(predicate.cn(1));
									attributeName.O();
								}
								flag = !matchSelf;
								if (flag)
								{
									for (node = GetParent(); node != null; node = node.next)
									{
										flag = node.MatchesName(step.b()) && node.AttributeEquals(attributeName.b(), attributeValue.b());
										if (flag)
										{
											break;
										}
									}
								}
								else
								{
									flag = !AttributeEquals(attributeName.b(), attributeValue.b());
									if (flag)
									{
										return null;
									}
								}
							}
							else
							{
								// 'last()' walks back from the last child through J links;
								// 'last()-N' skips N matching children first, so 'last()-1' gives
								// the next-to-last match, and a non-numeric N returns null.
								flag = predicate.G("last()");
								if (flag)
								{
									int skip = 0;
									flag = (num = predicate.A("-")) > -1;
									if (flag)
									{
										global::TextBuffer offset = new global::TextBuffer();
										offset.L(predicate.cn(num + 1));
										offset.O();
										flag = IsAllDigits(offset.b());
										if (flag)
										{
											skip = ToNumber(offset.b());
										}
										else
										{
											return null;
										}
									}
									for (node = GetLastChild(); node != null; node = node.J as NodeBase)
									{
										flag = node.MatchesName(step.b());
										if (flag)
										{
											flag = skip == 0;
											if (flag)
											{
												break;
											}
											skip--;
										}
									}
								}
								else
								{
									global::TextBuffer fieldName = new global::TextBuffer();
									global::TextBuffer fieldValue = new global::TextBuffer();
									flag = (num = predicate.A("=")) > 0;
									if (flag)
									{
										fieldName.y(predicate.b(), num);
										fieldName.O();
										num++;
										end = predicate.n() - 1;
										char quote = predicate.cE(end);
										flag = quote == '"' || quote == '\'';
										if (flag)
										{
											while (predicate.cE(num) == quote)
											{
												num++;
											}
										}
										quote = predicate.cE(end);
										flag = quote == '"' || quote == '\'';
										if (flag)
										{
											while (predicate.cE(end) == quote)
											{
												end--;
											}
										}
										fieldValue.y(predicate.cn(num), end + 1 - num);
										fieldValue.O();
									}
									else
									{
										fieldName.cc(predicate);
										fieldName.O();
										fieldValue.A();
									}
									flag = !matchSelf;
									if (flag)
									{
										for (node = GetParent(); node != null; node = node.next)
										{
											flag = node.MatchesName(step.b()) && node.AttributeMatches(fieldName.b(), fieldValue.b());
											if (flag)
											{
												break;
											}
										}
									}
									else
									{
										flag = !AttributeMatches(fieldName.b(), fieldValue.b());
										if (flag)
										{
											return null;
										}
									}
								}
							}
						}
					}
					else
					{
						flag = !matchSelf;
						if (flag)
						{
							// With no predicate, the first child whose name matches is chosen.
							for (node = GetParent(); node != null; node = node.next)
							{
								flag = node.MatchesName(step.b());
								if (flag)
								{
									break;
								}
							}
						}
					}
				}
			}
			flag = matchSelf;
			if (flag)
			{
				node = this;
			}
			NodeBase result;
			// Later tokens are resolved relative to the selected node with matchSelf off; a null
			// selection ends the walk.
			flag = tokenizer.TryAdvance() && node != null;
			if (flag)
			{
				result = node.Select(tokenizer, false);
			}
			else
			{
				result = node;
			}
			return result;
		}

		public virtual string GetFullPath()
		{
			object path;
			// The container builds the path, so a node without one yields an empty string and
			// every step added below it starts with '/'.
			bool flag = parent.Data != null;
			if (flag)
			{
				path = (parent.Data as NodeBase).GetRelativePath(this);
			}
			else
			{
				path = "";
			}
			return path as string;
		}

		/// <summary>
		/// Returns the container's own path plus '/', the child's local name and, in brackets, its
		/// 1-based position counted over siblings whose local name the name buffer's k check
		/// accepts; e.g. a third child with only the first also accepted gets [2].
		/// </summary>
		protected internal string GetRelativePath(NodeBase child)
		{
			global::TextBuffer path = new global::TextBuffer();
			path.L(GetFullPath());
			int index = 0;
			global::TextBuffer name = new global::TextBuffer();
			name.L(child.GetLocalName());
			for (NodeBase node = GetParent(); node != null; node = node.GetNextSibling())
			{
				bool flag = name.k(node.GetLocalName());
				if (flag)
				{
					index++;
				}
				flag = node == child;
				if (flag)
				{
					path.F("/");
					path.F(name.b());
					path.F("[");
					path.n(index);
					path.F("]");
					return path.b();
				}
			}
			return path.b();
		}

		private static bool IsAllDigits(string text)
		{
			int i = 0;
			while (i < text.Length)
			{
				// Uses RootNode.IsDigitChar; an empty string counts as all digits.
				bool flag = !RootNode.IsDigitChar(MelmeTro.As2connectorOps.CheckLicense.CharAt<string>(text, i, '̔', 800), 'ŋ', 'ļ');
				if (flag)
				{
					return false;
				}
				i++;
			}
			return true;
		}

		private static int ToNumber(string text)
		{
			int value = 0;
			for (int i = 0; i < text.Length; i++)
			{
				// Accumulates decimal digits by subtracting '0' (48); '12' gives 1*10+2 = 12.
				value = value * 10 + (MelmeTro.As2connectorOps.CheckLicense.CharAt<string>(text, i, ':', 14) - 48);
			}
			return value;
		}
	}
}
