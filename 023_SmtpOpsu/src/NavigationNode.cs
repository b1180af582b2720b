/*
 * Holds an element tree as doubly linked sibling lists and resolves simple path expressions
 * against it. Each node keeps its parent, first child and neighbours. The inherited ReplyCode
 * counts the children, and the inherited Stream points at the last child, so AppendChild can add
 * to the end and the last() predicate can walk backwards. Select takes one step of a
 * PathExpression per call, finds the matching node and recurses until no steps remain. Namespace
 * prefixes are resolved upward through LookupNamespace, and name tests go through the NodeLocation
 * kept in Options.
 */
namespace SmtpOpsu {
				using System;

				internal sealed class NavigationNode : ProtocolMessage {
					internal static System.DateTime ToLocalDateTime(ref System.DateTime a, char c, int d) { return a.ToLocalTime(); }
					internal static object GetSymmetricKey<T0>(T0 a, int c, int d) where T0 : System.Security.Cryptography.SymmetricAlgorithm { return a.Key; }


					/// <summary>
					/// Sibling links form a doubly linked list under the parent; firstChild is the
					/// head, and the tail is kept in the inherited Stream field.
					/// </summary>
					private NavigationNode parent;
					private NavigationNode previousSibling;
					private NavigationNode nextSibling;
					private NavigationNode firstChild;
					internal ExtendedArrayList Namespaces;
					internal ExtendedArrayList Attributes;
					/// <summary>
					/// Built lazily by GetChildNodes and cleared by each insertion.
					/// </summary>
					internal ExtendedArrayList DescendantCache;
					internal string Text;
					internal int Index;
					internal int Ordinal;
					internal int Depth;
					internal int Generation;
					private bool isRoot;

					public NavigationNode() {
						Namespaces = new ExtendedArrayList();
						Attributes = new ExtendedArrayList();
						Options = new NodeLocation();
						isRoot = true;
						Text = "";
					}

					/// <summary>
					/// The attribute and namespace lists are stored as given, not copied, so the
					/// new node shares them with the caller.
					/// </summary>
					internal NavigationNode(NavigationNode parent, NodeLocation location, ExtendedArrayList attributes, ExtendedArrayList namespaces, int index, int depth) {
						this.parent = parent;
						Options = location;
						isRoot = false;
						Attributes = attributes;
						Namespaces = namespaces;
						Index = index;
						Depth = depth;
						Text = "";
					}

					public NavigationNode GetParent() {
						return parent;
					}

					/// <summary>
					/// ReplyCode serves as the child count; InsertAfter raises it on every
					/// insertion.
					/// </summary>
					public int GetCount() {
						return ReplyCode;
					}

					/// <summary>
					/// Walks the sibling chain once into a list sized by the child count; later
					/// calls return that same list until an insertion resets it.
					/// </summary>
					public ExtendedArrayList GetChildNodes() {
						if (DescendantCache == null) {
							DescendantCache = new ExtendedArrayList(ReplyCode);
							for (NavigationNode child = firstChild; child != null; child = child.nextSibling)
								DescendantCache.Add(child);
						}
						return DescendantCache;
					}

					/// <summary>
					/// Either a matching prefix or a matching URI counts, and the first match in
					/// this node's list wins; otherwise the search climbs to the parent and ends
					/// with "" at the root, which Select treats as unresolved.
					/// </summary>
					public string LookupNamespace(string prefix) {
						for (int i = 0; i < Namespaces.GetSize(); i++) {
							NamespaceNode ns = (NamespaceNode)Namespaces.ItemAt(i);
							if (ns.GetPrefix().Equals(prefix) || ns.GetUri().Equals(prefix))
								return ns.GetUri();
						}
						return parent != null ? parent.LookupNamespace(prefix) : "";
					}

					public NavigationNode Select(PathExpression path, bool matchSelf) {
						NavigationNode node = null;
						string step = (string)path.NextStep();
						if (step.Equals(".")) {
							node = this;
						} else if (step.Equals("..")) {
							node = parent;
						} else {
							int start = 0;
							int end = 0;
							string predicate = "";
							// A step like "item[2]" splits into the predicate "2" and the name
							// test "item".
							if ((start = step.IndexOf("[")) > -1) {
								end = step.IndexOf("]", start);
								predicate = (string)TextNormalizer.Normalize<string>(CertificateCodec.SubstringRange(step, start + 1, end), 497, 429);
								step = (string)TextNormalizer.Normalize<string>(CertificateCodec.SubstringRange(step, 0, start), 337, 269);
							}
							// "p:name" becomes the resolved URI, with a trailing "/" ensured,
							// followed by the local name; an unknown prefix ends the whole
							// selection with null.
							if ((start = step.IndexOf(":")) != -1) {
								string uri = LookupNamespace((string)TextNormalizer.Normalize<string>(CertificateCodec.SubstringRange(step, 0, start), 232, 180));
								if (uri.Length == 0)
									return null;
								if (!uri.EndsWith("/"))
									uri = uri + "/";
								step = uri + (string)TextNormalizer.Normalize<string>(CertificateCodec.SubstringFrom(step, start + 1), 270, 338);
							}
							if (matchSelf && step.Length > 0 && !IsNameTest(step))
								return null;
							if (predicate.Length > 0 && firstChild != null) {
								if (IsNumeric(predicate)) {
									int position = ParseNumber(predicate);
									if (position < 1 || position > ReplyCode)
										return null;
									if (!matchSelf) {
										// With no name, the 1-based position indexes the cached
										// child list directly. With a name, only matching children
										// count down, so "item[2]" stops at the second "item"
										// child, and fewer matches leave node null.
										if (step.Length == 0) {
											node = (NavigationNode)GetChildNodes().ItemAt(position - 1);
										} else {
											node = firstChild;
											while (node != null) {
												if (node.IsNameTest(step))
													position--;
												if (position == 0)
													break;
												node = node.nextSibling;
											}
										}
									} else if (position != 1) {
										// When testing the node itself, only position 1 can
										// succeed.
										return null;
									}
								} else if (predicate.StartsWith("@")) {
									string attrName = "";
									string attrValue = "";
									// For "@id='5'" the name is "id", and quotes are trimmed from
									// both ends of the rest, leaving "5"; the last character
									// decides which quote is trimmed at both ends.
									if ((start = predicate.IndexOf("=", 1)) > 1) {
										attrName = (string)TextNormalizer.Normalize<string>(CertificateCodec.SubstringRange(predicate, 1, start), 294, 378);
										start++;
										end = predicate.Length - 1;
										char quote = predicate[end];
										if (quote == '"' || quote == '\'') {
											while (start < end && predicate[start] == quote)
												start++;
										}
										quote = predicate[end];
										if (quote == '"' || quote == '\'') {
											while (end >= start && predicate[end] == quote)
												end--;
										}
										attrValue = (string)TextNormalizer.Normalize<string>(CertificateCodec.SubstringRange(predicate, start, end + 1), 887, 811);
									} else {
										// Without '=', the value stays "", so only an attribute
										// with an empty value matches.
										attrName = (string)TextNormalizer.Normalize<string>(CertificateCodec.SubstringFrom(predicate, 1), 881, 813);
									}
									if (!matchSelf) {
										for (node = firstChild; node != null; node = node.nextSibling) {
											if (node.IsNameTest(step) && node.HasAttribute(attrName, attrValue))
												break;
										}
									} else if (!HasAttribute(attrName, attrValue)) {
										return null;
									}
								} else if (predicate.StartsWith("last()")) {
									end = 0;
									// "last()-1" skips one matching child counting back from the
									// last one. A "-" with nothing after it counts as 0, since
									// IsNumeric accepts an empty string.
									if ((start = predicate.IndexOf("-")) > -1) {
										string offset = (string)TextNormalizer.Normalize<string>(CertificateCodec.SubstringFrom(predicate, start + 1), 776, 852);
										if (!IsNumeric(offset))
											return null;
										end = ParseNumber(offset);
									}
									// Walks backward from the tail kept in Stream.
									for (node = Stream as NavigationNode; node != null; node = node.previousSibling) {
										if (node.IsNameTest(step)) {
											if (end == 0)
												break;
											end--;
										}
									}
								} else {
									return null;
								}
							} else if (!matchSelf) {
								// Without a predicate, the first child that passes the name test
								// is chosen.
								for (node = firstChild; node != null; node = node.nextSibling) {
									if (node.IsNameTest(step))
										break;
								}
							}
						}
						// Once the self checks above have passed, the result is this node.
						if (matchSelf)
							node = this;
						// Later steps always test children, so only the first step can match the
						// starting node.
						if (path.HasMoreSteps() && node != null)
							return node.Select(path, false);
						return node;
					}

					/// <summary>
					/// An empty name or "*" matches any node.
					/// </summary>
					public bool IsNameTest(string name) {
						if (name.Length == 0 || name.Equals("*"))
							return true;
						return Options.MatchesLocation(name);
					}

					private static bool IsNumeric(string text) {
						for (int i = 0; i < text.Length; i++) {
							if (!char.IsDigit(text[i]))
								return false;
						}
						return true;
					}

					/// <summary>
					/// Subtracts the code of '0' (48) per digit: "12" gives 1, then 1*10+2 = 12.
					/// </summary>
					private static int ParseNumber(string text) {
						int value = 0;
						for (int i = 0; i < text.Length; i++)
							value = value * 10 + (text[i] - 48);
						return value;
					}

					/// <summary>
					/// "p:id" requires QualifiedName "p" and local name "id"; an unprefixed name
					/// accepts any qualified name. The value must match exactly.
					/// </summary>
					public bool HasAttribute(string name, string value) {
						string prefix = "";
						int colon = name.IndexOf(":");
						if (colon >= 0) {
							prefix = CertificateCodec.SubstringRange(name, 0, colon);
							name = CertificateCodec.SubstringFrom(name, colon + 1);
						}
						for (int i = 0; i < Attributes.GetSize(); i++) {
							XmlAttribute attr = (XmlAttribute)Attributes.GetAt(i);
							if (prefix.Length <= 0 || attr.GetQualifiedName().Equals(prefix)) {
								if (attr.GetLocalName().Equals(name) && attr.GetValue().Equals(value))
									return true;
							}
						}
						return false;
					}

					public void AppendChild(NavigationNode child) {
						child.parent = this;
						InsertAfter(Stream as NavigationNode, child);
					}

					/// <summary>
					/// Splices node after the anchor and moves the tail when it lands at the end;
					/// with no children, tail or anchor it puts node at the front instead. The
					/// count rises either way.
					/// </summary>
					private void InsertAfter(NavigationNode after, NavigationNode node) {
						ReplyCode++;
						if (firstChild != null && Stream != null && after != null) {
							NavigationNode next = after.nextSibling;
							after.nextSibling = node;
							node.previousSibling = after;
							node.nextSibling = next;
							if (next == null)
								Stream = node;
							DescendantCache = null;
						} else {
							InsertFirst(node);
						}
					}

					/// <summary>
					/// The first child also becomes the tail; prepending to a non-empty list leaves
					/// the tail as it is.
					/// </summary>
					private void InsertFirst(NavigationNode node) {
						if (firstChild == null) {
							Stream = node;
							firstChild = node;
							node.nextSibling = null;
							node.previousSibling = null;
						} else {
							node.nextSibling = firstChild;
							firstChild.previousSibling = node;
							firstChild = node;
						}
						DescendantCache = null;
					}

					public NavigationNode FindChildByName(string name) {
						for (NavigationNode node = firstChild; node != null; node = node.nextSibling) {
							if (node.IsNameTest(name))
								return node;
						}
						return null;
					}

					/// <summary>
					/// An index past the end gives null; zero or a negative index gives the first
					/// child.
					/// </summary>
					public NavigationNode GetChildAt(int index) {
						NavigationNode node = firstChild;
						while (index-- > 0 && node != null)
							node = node.nextSibling;
						return node;
					}

					public string GetText() {
						return (string)BagEntry.FormatValue<object>(Text, 639, 634);
					}

					public void SetText(string text) {
						Text = text;
					}

					/// <summary>
					/// MemberwiseClone copies shallowly, so the clone shares links, lists and
					/// location with the original.
					/// </summary>
					public override object Clone() {
						return MemberwiseClone();
					}

					internal sealed class ValueHolder {
						internal ChaCha20Poly1305Cipher Target;

						internal ValueHolder() {
						}
					}
				}
}
