/*
 * Plain holder of public fields defaulting to empty strings, Token.Null and null, plus static
 * helpers returning the invariant culture and looking up a type by name in a given assembly.
 */
namespace DbOperations
{
	public class SqlParameterHelper
	{
		public string Prefix = "";
		public string Suffix = "";
		public string CharTable = "";
		public Token Terminator = Token.Null;
		public Condition Condition = null;
		public SqlParameterHelper()
		{
		}

		internal static System.Globalization.CultureInfo GetCulture(int reserved1, int reserved2)
		{
			return System.Globalization.CultureInfo.InvariantCulture;
		}

		internal static System.Type ResolveType<T0, T1>(T1 assembly, T0 typeName, int reserved1, int reserved2) where T0 : class where T1 : System.Reflection.Assembly
		{
			// Assembly.GetType returns null when no type has that name.
			return assembly.GetType((string)(object)typeName);
		}
	}
}
