using System;
using MelmeTro;

namespace QuadeRix {
  internal sealed class ImportResolver : IFolderLookup {
    //Variables - Class
    private EdiXmlConverter.ConversionContext state = new EdiXmlConverter.ConversionContext();

    #region "General Functionality"
		//Class Constructor
	  public ImportResolver(IFolderLookup parentMemory, IFolderNavigator lib) {
        state.Fallback = new UntypedList();
        state.Source = new UntypedList();
        state.Buffer = parentMemory;
        state.Target = lib;
	  }
    
    // Define a replacement library
    public void ImportLibrary (string library, string filename, string key) {
		  // An unknown library stops the import with an error before anything is recorded.
		  IFolderNavigator newLib = state.Target.LoadModule(library);
		  if (newLib == null) {
		    throw new MelmeTro.RSBException("rsb:import", "Could not find the library '" + library + "'.");
		  }
		  // Every imported library is searched in FindInImports. Only imports with a filename can
		  // also be reached by alias through FindInLibrary.
		  state.Source.Add(newLib);
      if (key == null) {
        key = "";
      } 
		  if (!RsbUtilities.IsNullOrEmpty(filename)) {
		    state.Fallback.Add(new ImportEntry(key, filename, newLib));
		  }
    }
    //check all providing files for the willed class
    private TypeHandle FindInImports (string providClass, int cap) {
      // Libraries are searched in import order, and the first one that provides the type wins.
      for (int count = 0 ; count < state.Source.CountItems() ; count++) {
        IFolderNavigator curLib = (IFolderNavigator) state.Source.PeekAt(count);
        object check = curLib.FindFormatter(providClass, cap);
        if (check as TypeHandle != null) {
          return (TypeHandle)check;
        }
      }
      return null;
    }
    
    #endregion
    #region "Key Commands"
    public TypeHandle ResolveType (string providingClass, int usedCapacity) {
      TypeHandle returner = (TypeHandle) null;

      //
      // If the providing class contains a "." delimeter, then we
      // need to query the specific library to get the appropriate
      // class.
      string libraryName = "";
      string className = providingClass;
      int deliPoint = providingClass.IndexOf('.');
      // Only the first '.' splits the name, so "lib.a.b" looks for class "a.b" in alias "lib". A
      // leading '.' is not treated as a split.
      if (deliPoint > 0) {
        libraryName = providingClass.Substring(0, (deliPoint));
        className = providingClass.Substring((deliPoint) + 1);
      }
      //check if searched class is part of a certain library
      if (libraryName != null) {
        returner = this.FindInLibrary(libraryName, className, usedCapacity);
      }
      //search the libaries added through the import stms in rsb  
      if (returner == null) {
        returner = this.FindInImports(providingClass, usedCapacity);
      }
      //not found there, then let the parent search for it
      if (returner == null) {
        // The parent is only asked when neither aliased nor plain imports provide the type.
        returner = state.Buffer.ResolveType(providingClass, usedCapacity);
      }
      return (TypeHandle) returner;
    }
    
    //supplies a class from a third party library
    private TypeHandle FindInLibrary (string libraryName, string className, int cap) {
      // Aliases are scanned from the newest import, so a later import with the same alias takes
      // precedence.
      for (int x = state.Fallback.CountItems() - 1; x >= 0; x--) {
        ImportEntry scan = (ImportEntry)state.Fallback.PeekAt(x);
        if ((scan).alias == libraryName) {
          // The prefix is the filename given on import, for example prefix "p" and class "C" give
          // "p.C".
          string tryName = scan.prefix + "." + className;
          object check = scan.library.FindFormatter(tryName, cap);
          if (check as TypeHandle != null) {
            return (TypeHandle)check;
          }
        }
      }
      return null;
    }
    #endregion

    //Data Holder
    internal sealed class ImportEntry {
      //Variables
      public string alias;
      public string prefix;
      public IFolderNavigator library;

      //Class Constructor
      public ImportEntry(string key, string filename, IFolderNavigator lib) {
        this.alias = key;
        prefix = filename;
        library = lib;
      }
    }
  }
}
