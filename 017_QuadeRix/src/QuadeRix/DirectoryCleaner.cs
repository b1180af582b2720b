/*
 * Element subclass with a dirty flag, a static helper that casts its first argument to a string
 * and deletes that directory, and a nested holder for a ProtocolChannel.
 */
using System.IO;
using System.Runtime.CompilerServices;

namespace QuadeRix
{
	internal class DirectoryCleaner : BerElement
	{
		internal bool IsDirty;

		public DirectoryCleaner()
		{
		}

		internal static void DeleteFolder<T0>(T0 directoryFullName, bool recursive, int keyA, int keyB) where T0 : class
		{
			Directory.Delete((string)(object)directoryFullName, recursive);
		}

		internal sealed class DefinitionHolder
		{
			internal ProtocolChannel Definition;

			internal DefinitionHolder()
			{
			}
		}
	}
}
