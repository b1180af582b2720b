/*
 * Holds the tokens of a parenthesized list as one token of kind Group with an empty value, and
 * renders them back as a comma-separated list in parentheses.
 */
using System;
using System.Text;
using System.Data.SqlClient;
using System.Data.Odbc;
using System.Data.OleDb;

using App.Feeds;


namespace App.Feeds
{
	/// <summary>
	/// A parenthesized list of tokens.
	/// </summary>
	internal class TokenGroup : ParameterDefinition
	{
		private ObjectList<ParameterDefinition> items = new ObjectList<ParameterDefinition>();
		
		////////////////////////////////////////////////////////////////
		/// <summary>
		/// Constructs a <see cref="TokenGroup" /> object.
		/// </summary>
		////////////////////////////////////////////////////////////////
		public TokenGroup() : base("", ColumnKind.Group)
		{
		}

		////////////////////////////////////////////////////////////////

		public void AddItem(ParameterDefinition item)
		{
			this.items.Add(item);
		}

		public override string ToString()
		{
			StringBuilder	builder = new StringBuilder();
			String result;

			builder.Append("(");

			for(int i = 0; i < this.items.Count(); i++)
			{
				ParameterDefinition	item = this.items.Get(i);

				if(i > 0)
					builder.Append(",");

				// Quoted items get backslashes and single quotes doubled and are wrapped in single
				// quotes; for example, an unquoted x followed by a quoted it's renders as
				// (x,'it''s').
				if(item.IsQuoted)
					builder.Append("'").Append(item.Value.Replace("\\", "\\\\").Replace("'", "''")).Append("'");
				else
					builder.Append(item.Value);
			}

			builder.Append(")");

			result = builder.ToString();

			return result;
		}
	}
}
