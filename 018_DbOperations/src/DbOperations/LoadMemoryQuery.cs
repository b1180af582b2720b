/*
 * Reads a table name as the next text token, parses a trailing group-by, and renders it after
 * LOADMEMORYQUERY as a quoted token. CreateInstance carries TableName2 over, unlike the
 * parameterless constructor. The static helpers return UTF-8 and pass through to Stream.Read,
 * ignoring their two trailing arguments.
 */
namespace DbOperations
{
	public class LoadMemoryQuery : SelectQuery2
	{
		public string TableName2;
		public LoadMemoryQuery()
		{
		}
		public LoadMemoryQuery(SqlParser parser)
		{
			TableName2 = parser.NextText();
			ParseGroupBy(parser);
		}
		public override string Render(QuoteStyle style)
		{
			return (string)(object)CreateTableStatement.JoinText<string, string>("LOADMEMORYQUERY ", SqlParser.Render(new Token(TableName2, TokenKind.Quoted), style), 200, 205);
		}
		protected internal override SelectQuery2 CreateInstance()
		{
			return new LoadMemoryQuery { TableName2 = TableName2 };
		}

		internal static System.Text.Encoding GetEncoding(int reserved1, int reserved2)
		{
			return System.Text.Encoding.UTF8;
		}

		internal static int ReadBytes(System.IO.Stream stream, byte[] buffer, int offset, int count, int reserved1, int reserved2)
		{
			// Returns the number of bytes actually read, which can be fewer than count, and 0 at
			// end of stream.
			return stream.Read(buffer, offset, count);
		}
	}
}
