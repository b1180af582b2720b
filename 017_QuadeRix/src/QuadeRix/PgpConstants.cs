using System;

namespace QuadeRix
{
	/// <summary>
	/// The namespace of a type, for the engine's type names.
	/// </summary>
	internal static class PgpConstants
	{
		internal static string GetNamespaceName<T0>(T0 type, int key1, int key2) where T0 : Type
		{
			return type.Namespace;
		}
	}
}
