/*
 * Resolves script names against imported libraries in three stages: an alias lookup, then each
 * imported resolver in import order, then the parent context. ImportLibrary must run before
 * Resolve for an import to count. It gets a resolver by library name from the root resolver,
 * always adds it to the resolver list, and records an alias entry only when an alias is given.
 */
using System;

namespace App.Metadata
{
	internal sealed class ImportBinder : IBindingContext
	{
		internal sealed class AliasEntry
		{
			public String Alias;

			public String Name;

			public ITypeResolver Library;

			public AliasEntry(String alias,String lwhole, ITypeResolver resolver)
			{
				this.Alias = alias;
				this.Name = lwhole;
				this.Library = resolver;
			}
		}

		private ObjectList aliases;

		private ObjectList resolvers;

		private ITypeResolver rootResolver;

		private IBindingContext parent;

		private Binding FindInResolvers(String key, int cnt)
		{
			for (int i = 0; i < this.resolvers.GetCount(); i++) {
				ITypeResolver matcher = (ITypeResolver)(this.resolvers.GetItem(i));
				Binding alias = matcher.uY(key, cnt);
				if (alias != null) {
					return alias;
				}
			}
			return null;
		}

		/// <summary>
		/// Splits at the first dot only when the dot is past position 0, so "m.Foo" gives alias "m"
		/// and name "Foo", while "Foo" keeps alias "". The alias lookup runs either way because
		/// lalias is never null. parent must be non-null whenever nothing matches.
		/// </summary>
		public Binding Resolve(String name, int cnt)
		{
			Binding alias = null;
			String lalias = "";
			String lname = name;

			int dot_pos = name.IndexOf('.');
			if (dot_pos > 0) {
				lalias = StringHelper.L(name, 0, dot_pos);
				lname = StringHelper.uS(name, dot_pos + 1);
			}

			if(lalias != null) {
				alias = FindByAlias(lalias, lname, cnt);
			}
			if (alias == null) {
				alias = FindInResolvers(name, cnt);
			}
			if (alias == null) {
				alias = parent.Resolve(name, cnt);
			}
			return alias;
		}

		private Binding FindByAlias(String alias, String name, int cnt)
		{
			// Scans the newest entries first, so a later import with the same Alias wins; the
			// lookup key is the entry's Name, then a dot, then the rest of the name.
			for(int i = aliases.GetCount() - 1; i >= 0; i--) {
				ImportBinder.AliasEntry lq = (ImportBinder.AliasEntry)(aliases.GetItem(i));
				if(lq.Alias.Equals(alias)) {
					String lw = lq.Name + "." + name;
					Binding lu = lq.Library.uY(lw, cnt);
					if(lu != null) {
						return lu;
					}
				}
			}
			return null;
		}

		public ImportBinder(IBindingContext parent, ITypeResolver resolver)
		{
			this.aliases = new ObjectList();
			this.resolvers = new ObjectList();
			this.parent = parent;
			rootResolver = resolver;
		}

		public void ImportLibrary(String name, String alias, String nspace)
		{
            ITypeResolver resolver = rootResolver.uJ(name);
            if (resolver == null)
            {
                throw new MelmeTro.RSBException("rsb:import", "Could not find the library '" + name + "'.");
            }

            this.resolvers.Add(resolver);

            if (nspace == null) {
                nspace = "";
            }

            ImportBinder.AliasEntry lu = null;
            if (!WebUtils.IsNullOrEmpty(alias))
            {
				lu = new ImportBinder.AliasEntry(nspace, alias, resolver);
			    this.aliases.Add(lu);
            }
		}
	}
}
