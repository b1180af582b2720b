/*
 * Subclass that sets InsertKeyword after the base parsing and returns its own type from
 * CreateInstance, so instances it creates keep the subclass.
 */
namespace DbOperations
{
	public class InsertStatementCopy : InsertStatement
	{
		public InsertStatementCopy()
		{
			InsertKeyword = "INSERT";
		}
		public InsertStatementCopy(SqlParser parser) : base(parser)
		{
			InsertKeyword = "INSERT";
		}
		protected internal override SelectQuery2 CreateInstance()
		{
			return new InsertStatementCopy();
		}
	}
}
