/*
 * Supplies the Oracle dialect with a provider name and a factory that returns a new instance of
 * the same class. It also holds small static helpers that concatenate three values, combine two
 * path strings and copy a memory stream's contents into a byte array.
 */
namespace DbOperations
{
	/// <summary>
	/// Oracle Database Factory, implements Oracle-specific overrides from 
	/// the base dialect class.
	/// </summary>
	internal sealed class OracleProviderInfo : OracleDialect
	{	
		public override string GetProviderName()
		{
			return "System.Data.OracleClient";
		}
		
		protected internal override SqlDialect CreateDialect()
		{
			return new OracleProviderInfo();
		}

		internal static string ConcatValues<T0, T1, T2>(T0 first, T1 second, T2 third, int reserved1, int reserved2)
		{
			return string.Concat(first, second, third);
		}

		internal static string CombinePaths<T0, T1>(T0 first, T1 second, int reserved1, int reserved2) where T0 : class where T1 : class
		{
			return System.IO.Path.Combine((string)(object)first, (string)(object)second);
		}

		internal static byte[] ToByteArray(System.IO.MemoryStream stream, int reserved1, int reserved2)
		{
			return stream.ToArray();
		}
    }
}
