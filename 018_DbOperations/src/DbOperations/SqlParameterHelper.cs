namespace DbOperations
{
	/// <summary>
	/// Parameter descriptor; every text field starts empty and Terminator starts as Token.Null.
	/// </summary>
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
	}
}
