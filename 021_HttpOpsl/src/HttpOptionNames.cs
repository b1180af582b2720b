/*
 * Builds an ns declaration string from a name, a prefix and a version; the GetNamespace forms fix
 * the version at 1, and the one-argument form also uses the name as its prefix.
 */
namespace HttpOpsl
{
	public class HttpOptionNames
	{
		/// <summary>
		/// Private, so the class is used only through its static members.
		/// </summary>
		private HttpOptionNames()
		{
		}

		public static string GetNamespace(string name)
		{
			return BuildNamespace(name, name, 1);
		}

		public static string GetNamespace(string name, string prefix)
		{
			return BuildNamespace(name, prefix, 1);
		}

		/// <summary>GetNamespace(name, prefix) under the short name Core's input list calls.</summary>
		public static string y(string name, string prefix)
		{
			return GetNamespace(name, prefix);
		}

		public static string BuildNamespace(string name, string prefix, int version)
		{
			return (ErrorText.L(new object[]
			{
				"<ns prefix='",
				prefix,
				"' name='http://www.melmetro.com/ns?",
				name,
				"Ops/v",
				version,
				"/' />"
			}, 422, 398) as string) as string;
		}
	}
}
