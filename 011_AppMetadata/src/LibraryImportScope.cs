/*
 * A binding context over one resolver: imports are ignored, and each name is resolved directly
 * through that resolver's uY.
 */
using System;

namespace App.Metadata
{
	internal sealed class LibraryImportScope : IBindingContext
	{
		private ITypeResolver resolver;

		public LibraryImportScope(ITypeResolver myResolver)
		{
			this.resolver = myResolver;
		}

		public void ImportLibrary(String name,String alias,String resid)
		{
		}

		public Binding Resolve(String name, int cnt)
		{
			Binding alias = this.resolver.uY(name, cnt);
			return alias;
		}
	}
}
