/*
 * Keeps the Access mapping and changes only the provider name to the Jet OLE DB provider.
 * CreateDialect is overridden so that copies stay Jet-typed. The static helpers forward to string
 * Remove and Stream.SetLength.
 */
using System.IO;

namespace DbOperations
{
	internal sealed class JetTypeMapper : AccessTypeMapper
	{
		public override string GetProviderName()
		{
			return "Microsoft.Jet.OLEDB.4.0";
		}

		protected internal override SqlDialect CreateDialect()
		{
			return new JetTypeMapper();
		}

		public JetTypeMapper()
		{
		}

		internal static string RemoveSubstring<T0>(T0 text, int startIndex, int count, int check, int seed) where T0 : class
		{
			return ((string)(object)text).Remove(startIndex, count);
		}

		internal static void TruncateStream<T0>(T0 stream, long length, char check, int seed) where T0 : Stream
		{
			stream.SetLength(length);
		}
	}
}
