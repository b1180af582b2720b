using MelmeTro;


using Microsoft.VisualBasic;

namespace FormulaEngine {
/**
 * <strong>LibraryAdapter</strong> is a wrapper class of metadata about a Library Tag.
 */
internal sealed class LibraryAdapter : IResourceResolver {
	/** Reference to the Library. */
	private AssemblyTypes library = null;

	/**
	 * Creates a new LibraryAdapter instance.
	 * @param library
	 */
	public LibraryAdapter(AssemblyTypes library) : base() {
		this.library = library;
	}

	public void Register(string name, string prefix, string alias) {
	}

	/**
	 * Load the Library member.
	 * @param name The name of the member.
	 * @param version The version of the member.
	 * @return A reference to a instance of ResolvedReference.
	 */
	public ResolvedReference Resolve(string name, int version) {
		ResolvedReference reference = this.library.FindMember(name, version);
		return reference;
	}
}
}
