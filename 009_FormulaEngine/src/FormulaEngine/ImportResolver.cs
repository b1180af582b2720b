using MelmeTro;

using System;

using Microsoft.VisualBasic;

namespace FormulaEngine {
/**
 * <strong>ImportResolver</strong> is a wrapper class of metadata about a Using Tag.
 */
internal sealed class ImportResolver : IResourceResolver {
	internal sealed class ImportEntry {
		public AssemblyTypes Library;
		public string Prefix;
		public string Alias;
		public ImportEntry(string alias, string prefix, AssemblyTypes library) {
			Alias = alias;
			Prefix = prefix;
			Library = library;
		}
	}
	/** Reference to the library list. */
	private ObjectList3 libraries = null;
	/** Reference to the Main libray list. */
	private AssemblyTypes mainLibrary = null;
	/** Reference to the Parent Resolver. */
	private IResourceResolver parent = null;
	private ObjectList3 imports = null;

	/**
	 * Creates a new ImportResolver instance.
	 * @param parentResolver
	 * @param main
	 */
	public ImportResolver(IResourceResolver parentResolver, AssemblyTypes main) : base() {
		this.imports = new ObjectList3();
		this.libraries = new ObjectList3();

		parent = parentResolver;
		this.mainLibrary = main;
	}

	public void Register(string name, string prefix, string alias) {
		AssemblyTypes library = this.mainLibrary.FindLibrary(name);

		if (library == null) {
			throw new RSBException("rsb:import", "Could not find the library '" + name + "'.");
		}

		this.libraries.Add(library);

		if (alias == null) {
			alias = "";
		}

		if (!RequestHelpers.IsEmpty(prefix)) {
			this.imports.Add(new ImportEntry(alias, prefix, library));
		}
	}

	/**
	 * Access the production members of any of the loaded libraries.
	 * @param name The name of the production member.
	 * @param version The version to search for.
	 * @return  A reference to the ResolvedReference instance.
	 */
	private ResolvedReference FindInLibraries(string name, int version) {
		int index = 0;

		while (index < this.libraries.CountItems()) {
			AssemblyTypes library = (AssemblyTypes) this.libraries.GetItem(index);
			ResolvedReference reference = library.FindMember(name, version);
			if (reference != null) {
				return reference;
			}
			index++;
		}

		return null;
	}

	/**
	 * Access the production members of any of the loaded libraries.
	 * @param name The name of the production member.
	 * @param version The version to search for.
	 * @return  A reference to the ResolvedReference instance.
	 */
	public ResolvedReference Resolve(string name, int version) {
		ResolvedReference   reference   = null;
		string alias  = "";
		string memberName =  name;
		int dot =  name.IndexOf('.');
		if (dot > 0) {
			alias    = TextHelper.Slice(name, 0, dot);
			memberName = TextHelper.Tail(name, dot + 1);
		}

		if (alias != null) reference = FindImported(alias, memberName, version);
		if (reference == null) reference = FindInLibraries(name, version);
		if (reference == null) reference = parent.Resolve(name, version);

		return reference;
	}

	private ResolvedReference FindImported(string alias, string name, int version) {
		int index = this.imports.CountItems()-1;

		while (index >= 0) {
			ImportEntry entry = (ImportEntry) this.imports.GetItem(index);
			if (entry.Alias.Equals(alias)) {
				string qualifiedName = entry.Prefix + "." + name;

				ResolvedReference reference = entry.Library.FindMember(qualifiedName, version);
				if (reference != null) {
					return reference;
				}
			}
			index--;
		}
		
		return null;
	}
}
}
