/*
 * Names the three relationship types that link a package to its core, extended and custom property
 * parts, and the three XML namespaces used inside those parts.
 */
namespace QuadeRix
{
	internal sealed class PropertyNamespaces
	{
		public const string CoreRelationshipType = "http://schemas.openxmlformats.org/package/2006/relationships/metadata/core-properties";

		public const string ExtendedRelationshipType = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/extended-properties";

		public const string CustomRelationshipType = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/custom-properties";

		public const string CoreContentNamespace = "http://schemas.openxmlformats.org/package/2006/metadata/core-properties";

		public const string ExtendedContentNamespace = "http://schemas.openxmlformats.org/officeDocument/2006/extended-properties";

		/// <summary>
		/// DocumentProperty compares element namespaces with this same URI, written as a literal,
		/// to detect custom properties.
		/// </summary>
		public const string CustomContentNamespace = "http://schemas.openxmlformats.org/officeDocument/2006/custom-properties";
	}
}
