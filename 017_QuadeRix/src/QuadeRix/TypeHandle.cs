/*
 * Wraps a reflected System.Type and finds public methods on it by name and argument count, caching
 * each hit in a per-instance table.
 */
using System;
using System.Reflection;

using MelmeTro;

namespace QuadeRix {
  /// <summary>
  /// A class that contains the reflection info
  /// about a given type.
  /// </summary>
  internal sealed class TypeHandle {
    public System.Type Type;
    public string TypeName;
    public string AssemblyName;
    
    private ObjectTable methods = null;

    public System.Reflection.MethodInfo FindMethod (string methodName, string[] args) {
      if (methods == null) {
        methods = new ObjectTable();
      }

      if (Type == null) {
        return null;
      }
      // The cache key is the name plus the argument count, for example Run:2, so the first method
      // found for that pair is returned for every later lookup with it.
      string key = methodName + ":" + args.Length;
      if (methods.ContainsKey(key)) {
        return (MethodInfo)methods.Get(key);
      }
            
      MethodInfo[] all = this.Type.GetMethods();
		  for (int scan = 0 ; scan < all.Length ; scan++) {
		    MethodInfo tryMethod = all[scan];
		    
        if (tryMethod.Name.Equals(methodName)) {
          ParameterInfo[] parameters = tryMethod.GetParameters();
				  // A method also fits when it takes one extra leading RSBContext parameter, for
				  // example Run(RSBContext, a, b) for two args.
				  if (parameters.Length == args.Length || 
				      (parameters.Length == args.Length + 1 && 
				      (parameters[0].ParameterType == typeof(MelmeTro.RSBContext)))) {
            methods.Set(key, tryMethod);
				    return tryMethod;
				  }
        }
      }
      return null; //not found
    }

    internal sealed class Block
    {
      internal Block()
      {
      }

      internal uint[] words;

      internal long length;
    }
  }
}
