/*
 * Defines the attribute values and node locations that NavigationNode consults. HasAttribute reads
 * an attribute's qualified name, local name and value, and IsNameTest calls MatchesLocation.
 * XmlAttribute treats QualifiedName as the prefix part, joined to the local name with ":" both
 * when matching and when printing. NodeLocation keeps a name, URI, directory and source text, and
 * builds a full path from the directory and the name.
 */
namespace SmtpOpsu {
				using System;

				internal sealed class XmlAttribute : ProtocolMessage {

					internal string LocalName;
					internal string NamespaceUri;
					internal string QualifiedName;
					internal string Value;

					public XmlAttribute(string localName, string namespaceUri, string qualifiedName, string value) {
						LocalName = localName;
						NamespaceUri = namespaceUri;
						QualifiedName = qualifiedName;
						Value = value;
					}

					public XmlAttribute() {
						LocalName = "";
						NamespaceUri = "";
						QualifiedName = "";
						Value = "";
					}

					public string GetLocalName() {
						return LocalName;
					}

					public void SetNamespaceUri(string uri) {
						NamespaceUri = uri;
					}

					public string GetQualifiedName() {
						return QualifiedName;
					}

					public string GetValue() {
						return Value;
					}

					/// <summary>
					/// A colon after the first character means the text is compared with
					/// "prefix:local"; otherwise only the local name counts.
					/// </summary>
					public bool MatchesName(string name) {
						if (name.IndexOf(":") > 0)
							return name.Equals(QualifiedName + ":" + LocalName);
						return name.Equals(LocalName);
					}

					/// <summary>
					/// Two attributes are equal when both namespace URI and local name match,
					/// whatever their prefix or value.
					/// </summary>
					public override bool Equals(object obj) {
						if (obj is string)
							return MatchesName((string)obj);
						if (obj is XmlAttribute) {
							XmlAttribute other = (XmlAttribute)obj;
							return NamespaceUri.Equals(other.NamespaceUri) && LocalName.Equals(other.LocalName);
						}
						return base.Equals(obj);
					}

					public override int GetHashCode() {
						return base.GetHashCode();
					}

					public override string ToString() {
						TextBuilder builder = new TextBuilder();
						if (QualifiedName.Length > 0)
							builder.Append(QualifiedName + ":");
						// Double quotes are used unless the value contains one, so a"b prints as
						// name='a"b'.
						char quote = Value.IndexOf("\"") >= 0 ? '\'' : '"';
						builder.Append(string.Concat(new object[] { LocalName, "=", quote, Value, quote }));
						return (string)builder.ToString();
					}

					public override object Clone() {
						return MemberwiseClone();
					}
				}

				internal sealed class NodeLocation {

					public string Name;
					public string Uri;
					public string Directory;
					public string Source;

					public NodeLocation() {
						Name = "";
						Uri = "";
						Directory = "";
						Source = "";
					}

					/// <summary>
					/// The single name also serves as the source text.
					/// </summary>
					public NodeLocation(string name) {
						Name = name;
						Uri = "";
						Directory = "";
						Source = name;
					}

					public NodeLocation(string uri, string name, string directory, string source) {
						Name = name;
						Uri = uri;
						Directory = directory;
						Source = source;
					}

					/// <summary>
					/// A "/" is inserted only when the directory is non-empty and lacks one: "a"
					/// with "b" gives "a/b", "a/" gives "a/b", and an empty directory gives "b".
					/// </summary>
					public string GetFullPath() {
						string path = Name;
						if (Directory.Length > 0 && !Directory.EndsWith("/"))
							path = "/" + path;
						path = Directory + path;
						return path;
					}

					/// <summary>
					/// Compares by string value; a non-string becomes null, so two non-strings
					/// compare equal.
					/// </summary>
					internal static bool MatchesText<T0, T1>(T0 a, T1 b, int c, int d) where T0 : class where T1 : class {
						return (a as string) == (b as string);
					}

					/// <summary>
					/// Matches when the text equals the source, the name or the full path, each
					/// compared through EqualsIgnoreCase.
					/// </summary>
					public bool MatchesLocation(string location) {
						return CertificateCodec.EqualsIgnoreCase(Source, location)
							|| CertificateCodec.EqualsIgnoreCase(Name, location)
							|| CertificateCodec.EqualsIgnoreCase(location, GetFullPath());
					}
				}
}
