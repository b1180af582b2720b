namespace App.Feeds
{
	/// <summary>
	/// An SQL statement that is passed on as it is.
	/// </summary>
	public class RawSql : QueryModel
	{
		//=========================================================================
		//		Attributes And Constructors
		//=========================================================================
		internal	string 	text			=	"";

		////////////////////////////////////////////////////////////////
		/// <summary>
		/// Constructs a <see cref="RawSql" /> object.
		/// </summary>
		////////////////////////////////////////////////////////////////
		public RawSql(string text)
		{
			this.text	= text;
		}

		////////////////////////////////////////////////////////////////
		/// <summary>
		/// Gets the statement text.
		/// </summary>
		////////////////////////////////////////////////////////////////
		public string GetText()
		{
			string	result	= this.text;
			
			return result;
		}
		

		////////////////////////////////////////////////////////////////
		/// <summary>
		/// Builds the actual SQL statement using the rules of the given <see cref="SqlDialect"/>.
		/// </summary>
		////////////////////////////////////////////////////////////////
		public override string ToSql(SqlDialect dialect)
		{
			// The text is returned unchanged, whatever the dialect.
			string	result	= this.text;
			
			return result;
		}
	}
}
