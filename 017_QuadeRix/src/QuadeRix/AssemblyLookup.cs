using System;
using System.Reflection;

namespace QuadeRix
{
	/// <summary>
	/// Loads assemblies and types by name for the engine's type discovery.
	/// </summary>
	internal static class AssemblyLookup
	{
		internal static Type ResolveType(string name, bool throwOnError, bool ignoreCase, int key1, int key2)
		{
			return Type.GetType(name, throwOnError, ignoreCase);
		}

		internal static Assembly LoadAssembly(AssemblyName name, int key1, int key2)
		{
			return Assembly.Load(name);
		}

		internal static Assembly GetTypeAssembly(Type type, int key1, int key2)
		{
			return type.Assembly;
		}

		internal static string GetRelativeSearchPath(AppDomain domain, int key1, int key2)
		{
			return domain.RelativeSearchPath;
		}
	}
}
