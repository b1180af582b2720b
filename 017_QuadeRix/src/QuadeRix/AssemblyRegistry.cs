using System;
using System.Collections.Generic;
using System.Reflection;

namespace QuadeRix
{
	/// <summary>
	/// The assemblies the engine has loaded, each once, in the order they were added: an assembly
	/// is found by its simple or full name, a type by searching them in that order.
	/// </summary>
	internal sealed class AssemblyRegistry
	{
		private readonly Logger logger;

		private readonly List<ConnectorAssembly> assemblies = new List<ConnectorAssembly>();

		public AssemblyRegistry(Logger logger)
		{
			this.logger = logger;
		}

		/// <summary>
		/// The loaded assembly of that simple or full name, or null.
		/// </summary>
		public object FindAssembly(string name)
		{
			lock (assemblies)
			{
				foreach (ConnectorAssembly entry in assemblies)
				{
					AssemblyName assemblyName = entry.Assembly.GetName();
					if (string.Equals(assemblyName.Name, name, StringComparison.OrdinalIgnoreCase) || string.Equals(assemblyName.FullName, name, StringComparison.OrdinalIgnoreCase))
					{
						return entry;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// The first type of that name and kind in the loaded assemblies, or null.
		/// </summary>
		public object FindType(string name, int kind)
		{
			foreach (ConnectorAssembly entry in GetAssemblies())
			{
				TypeHandle handle = null;
				try
				{
					handle = entry.FindFormatter(name, kind);
				}
				catch (ReflectionTypeLoadException e)
				{
					if (logger != null)
					{
						logger.Write("Types from the assembly " + entry.Assembly.FullName + " could not be read.", e);
					}
				}
				if (handle != null)
				{
					return handle;
				}
			}
			return null;
		}

		/// <summary>
		/// Adds the assembly unless it is there already; either way its entry is returned.
		/// </summary>
		public object Add(Assembly assembly)
		{
			lock (assemblies)
			{
				foreach (ConnectorAssembly entry in assemblies)
				{
					if (entry.Assembly == assembly)
					{
						return entry;
					}
				}
				ConnectorAssembly added = new ConnectorAssembly(assembly, this);
				assemblies.Add(added);
				return added;
			}
		}

		/// <summary>
		/// The loaded assemblies, as a copy that later loads do not change.
		/// </summary>
		public IEnumerable<ConnectorAssembly> GetAssemblies()
		{
			lock (assemblies)
			{
				return new List<ConnectorAssembly>(assemblies);
			}
		}
	}
}
