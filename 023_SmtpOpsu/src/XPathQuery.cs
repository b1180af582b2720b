/*
 * Tracks namespace declarations by nesting level and looks prefixes up from the innermost level
 * outward; NamespaceNode pairs a URI with a prefix. A level gets a list only on its first
 * declaration. Levels entered without one are counted in stackTop and become null placeholders
 * once a deeper level declares something, so PushScope and PopScope must be called in pairs.
 */
namespace SmtpOpsu {
				using System;
				using System.Collections.Generic;

				internal sealed class NamespaceScopes {

					private List<List<NamespaceNode>> stackNs = new List<List<NamespaceNode>>();
					private List<NamespaceNode> currNs;
					int stackTop = 0;

					public NamespaceScopes() {
					}

					public List<NamespaceNode> GetCurrentScope() {
						return currNs;
					}

					public void Reset() {
						stackNs.Clear();
						currNs = null;
						stackTop = 0;
					}

					public void AddNamespace(NamespaceNode nmspace) {
						if (currNs == null){
							// After two pushes without declarations, one null placeholder stands
							// for the outer level and the new list for the inner one, and the
							// count resets to 0.
							if (stackTop > 0) {
								// Buble up namespaces
								for (int i = 0; i < stackTop-1; i++)
									stackNs.Add(null);
								stackTop = 0;
							}

							currNs = new List<NamespaceNode>();
							stackNs.Add(currNs);
						}

						currNs.Add(nmspace);
					}

					public void PushScope() {
						currNs = null;
						stackTop++;
					}
				
					/// <summary>
					/// Pops a counted empty level without touching the lists; when that count
					/// reaches zero, the top list becomes current again. Otherwise it removes the
					/// top entry and makes the one below current, which may be a placeholder.
					/// </summary>
					public void PopScope() {
						bool leftTop = false;
						if (stackTop > 0) {
							stackTop--;
							if (stackTop != 0)
								return;
							leftTop = true;
						}
						int i = stackNs.Count;
						if (!leftTop && i > 0) {
							i--;
							stackNs.RemoveAt(i);
						}
						currNs = i > 0 ? stackNs[i - 1] : null;
					}

					/// <summary>
					/// A null prefix is looked up as "", and placeholders are skipped.
					/// </summary>
					public NamespaceNode FindNamespaceNode(string prefix) {
						if (prefix == null)
							prefix = "";
						for (int i = stackNs.Count - 1; i >= 0; i--) {
							List<NamespaceNode> scope = stackNs[i];
							if (scope == null)
								continue;
							for (int j = 0; j < scope.Count; j++) {
								if (prefix.Equals(scope[j].GetPrefix()))
									return scope[j];
							}
						}
						return null;
					}
				}

				internal sealed class NamespaceNode : ProtocolMessage {

					internal static int[] CachedOffsets;

					/// <summary>
					/// The URI is kept in HashName and the prefix in Password.
					/// </summary>
					private PasswordDeriver.DeriveOptions names = new PasswordDeriver.DeriveOptions();

					public NamespaceNode() : this("", "") {
					}

					public NamespaceNode(string uri, string prefix) {
						names.HashName = uri;
						names.Password = prefix;
					}

					public string GetUri() {
						return names.HashName;
					}

					public string GetPrefix() {
						return names.Password;
					}

					/// <summary>
					/// For strings, both branches end up comparing the text with the URI.
					/// </summary>
					public override bool Equals(object obj) {
						if (obj is string) {
							string text = (string)obj;
							if (text.IndexOf(":") > 0)
								return (names.Password + ":" + text).Equals(names.Password + ":" + names.HashName);
							return text.Equals(names.HashName);
						}
						return base.Equals(obj);
					}

					public override int GetHashCode() {
						return base.GetHashCode();
					}

					/// <summary>
					/// The prefix "xmlns" gives xmlns="uri"; any other prefix p gives
					/// xmlns:p="uri".
					/// </summary>
					public override string ToString() {
						TextBuilder builder = new TextBuilder();
						builder.Append("xmlns");
						if (!names.Password.Equals("xmlns"))
							builder.Append(":" + names.Password);
						builder.Append("=\"" + names.HashName + "\"");
						return (string)builder.ToString();
					}

					public override object Clone() {
						return MemberwiseClone();
					}
				}
}
