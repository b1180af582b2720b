using System;

using MelmeTro;

namespace QuadeRix {
  internal sealed class ResolverBridge : IFolderLookup {
    private IFolderNavigator library;
    private IDataTypeResolver resolver;
    #region "Construction"
    // the class constructor
    public ResolverBridge(IFolderNavigator lib) {
      this.library = lib;
    }
    // the class constructor
    public ResolverBridge(IFolderNavigator lib, IDataTypeResolver province) {
      this.library = lib;
      this.resolver = province;
    }

    // Define a replacement library
    public void ImportLibrary (string library, string filename, string key) {
    }
    #endregion

    #region "Type resolution"
    
    /// <summary>
    /// Query the type resolver and then the library for the requested class
    /// </summary>
    /// <param name="providingClass"></param>
    /// <param name="usedCapacity"></param>
    /// <returns></returns>
    public TypeHandle ResolveType (string providingClass, int usedCapacity) {
      // The type resolver is asked first. The library is only used when the resolver is missing or
      // returns no type.
      TypeHandle rClass;
	
      if (resolver != null) {
        // The class name is passed through FileUtils.qJ before lookup, while the library fallback
        // gets the name unchanged.
        System.Type type = (System.Type) resolver.ResolveType(FileUtils.ToUpperCase(providingClass));
        if (type != null) {
          TypeHandle rc = new TypeHandle();
          rc.Type = type;
          rClass = rc;
        } else {
          rClass = library.FindFormatter(providingClass, usedCapacity) as TypeHandle;
      	}
      } else {
        rClass = library.FindFormatter(providingClass, usedCapacity) as TypeHandle;
      }
      return rClass;
    }
    #endregion
  }
}
