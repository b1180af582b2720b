/*
 * Parses and renders an UPDATE statement in one of two forms: a SET list of column = value
 * assignments with an optional WHERE, or a parenthesized column list followed by a SELECT whose
 * columns are paired with it by position. The parser constructor reads the table name first, then
 * peeks one token to choose the form. ToSql writes back whichever form was parsed, choosing by
 * whether a select is held.
 */
using System;
using System.Text;

using App.Feeds;


namespace App.Feeds
{
	/// <summary>
	/// An SQL UPDATE statement.
	/// </summary>
	public class UpdateStatement : QueryModel
	{
		//=========================================================================
		//		Attributes and Constructors
		//=========================================================================
		private SourceModel	select				= null;
		
		////////////////////////////////////////////////////////////////
		/// <summary>
		/// Constructs a <see cref="UpdateStatement" /> object.
		/// </summary>
		////////////////////////////////////////////////////////////////
		public UpdateStatement()
		{}

		////////////////////////////////////////////////////////////////
		/// <summary>
		/// Constructs a <see cref="UpdateStatement" /> object.
		/// </summary>
		////////////////////////////////////////////////////////////////
		public UpdateStatement(SqlParser parser) : base()
		{
			this.ParseTable(parser);

			// A peek rather than a read leaves the token in place, so on the SET path
			// ParseAssignments can still check for the SET keyword.
			ParameterDefinition	next			= parser.PeekToken();

			if(next.Equals("("))
			{
				// Consumes the "(" so that ParseColumns starts at the first column name and reads
				// up to ")".
				parser.NextToken();
				this.ParseColumns(parser, ")");

				parser.ExpectKeyword("SELECT");

				this.select				= new SourceModel(parser);

				// Columns are paired by index, so both lists must be the same length.
				if(this.select.Columns.Count() != Columns.Count())
					throw parser.CreateError("SQL column count does not match.");

				for(int i = 0; i < Columns.Count(); i++)
				{
					// A wildcard on either side cannot be paired with a single column, so it is
					// rejected.
					if(Columns.Get(i).Name.Equals("*") || this.select.Columns.Get(i).Name.Equals("*"))
						throw new Exception("Column name '*' cannot be used for UPDATE-SELECT query.");

					// For UPDATE t (a, b) SELECT x, y, x gets the target name a and y gets the
					// target name b.
					this.select.Columns.Get(i).TargetName	= Columns.Get(i).Name;
				}
			}
			else
			{
				this.ParseAssignments(parser);
				this.ParseWhere(parser, true);

				base.ParseRemainder(parser);
			}
		}

		////////////////////////////////////////////////////////////////
		/// <summary>
		/// Creates an empty <see cref="UpdateStatement" /> object.
		/// </summary>
		////////////////////////////////////////////////////////////////
		protected internal override QueryModel CloneEmpty()
		{
			QueryModel	model	= new UpdateStatement();

			return model;
		}

		////////////////////////////////////////////////////////////////
		/// <summary>
		/// Builds the actual SQL statement using the rules of the given <see cref="SqlDialect"/>.
		/// </summary>
		////////////////////////////////////////////////////////////////
		public override string ToSql(SqlDialect dialect)
		{
			StringBuilder	sql		= new StringBuilder();

			sql.Append("UPDATE ").Append(dialect.QuoteIdentifier(TableName)).Append(" ");

			if(this.select != null)
			{
				sql.Append("(");

				for(int i = 0; i < Columns.Count(); i++)
				{
					if(i > 0)
						sql.Append(",");

					sql.Append(dialect.QuoteIdentifier(Columns.Get(i).Name));
				}

				sql.Append(") ").Append(this.select.ToSql(dialect));
			}
			else
			{
				sql.Append(" SET ");

				for(int i = 0; i < Columns.Count(); i++)
				{
					if(i > 0)
						sql.Append(", ");

					sql.Append(dialect.QuoteIdentifier(Columns.Get(i).Name)).Append(" = ");
					
					// Expression values are rendered through the dialect. Other values go through
					// FormatValue, which quotes identifiers, keeps numbers, booleans and null as
					// they are, and puts everything else in single quotes.
					if(Columns.Get(i).Value.IsExpression())
						sql.Append(Columns.Get(i).Value.Render(dialect));
					else
						sql.Append(SqlParser.FormatValue(Columns.Get(i).Value, dialect));
				}

				// With no WHERE condition, the statement updates every row of the table.
				if(Where != null)
				{
					sql.Append(" WHERE ");

					this.AppendWhere(sql, dialect);
				}
			}

			String	result			= sql.ToString();

			return result;
		}

		////////////////////////////////////////////////////////////////
		/// <summary>
		/// Parses the next portion of the SQL Statement as the table to update.
		/// </summary>
		////////////////////////////////////////////////////////////////
		public void ParseTable(SqlParser parser)
		{
			ParameterDefinition	token		= parser.NextToken();

			// An empty token here means the input ended right after UPDATE.
			if(token.IsEmpty())
				throw parser.CreateError("Expected table name but statement ended prematurely.");

			TableName			= token.Value;
		}

		////////////////////////////////////////////////////////////////
		/// <summary>
		/// Parses the next portion of the SQL Statement as the SET.
		/// </summary>
		////////////////////////////////////////////////////////////////
		public void ParseAssignments(SqlParser parser)
		{
			parser.ExpectKeyword("SET");

			while(true)
			{
				// Each assignment is read as three tokens: column, operator and value. Only their
				// presence is checked.
				ParameterDefinition	column		= parser.NextToken();
				ParameterDefinition	assign		= parser.NextToken();
				ParameterDefinition	value		= parser.NextToken();

				if(column.IsEmpty() || assign.IsEmpty() || value.IsEmpty())
					throw parser.CreateError("Expected column=value expression but statement ended prematurely.");
				
				// A ? placeholder becomes a numbered parameter name. If ParameterIndex starts at
				// 0, SET a = ?, b = ? gives @0, then @1.
				if(value.Equals(ParameterDefinition.Parameter))
					value			= new ParameterDefinition("@" + ParameterIndex++, ColumnKind.Identifier);

				Columns.Add(new ColumnDefinition(column.Value, "", value));

				// Peeked rather than read, so a WHERE token stays in place for ParseWhere.
				ParameterDefinition	next = parser.PeekToken();

				if(next.IsEmpty())
					break;

				if(next.Equals("WHERE"))
					break;

				if(next.Equals(",") == false)
					throw parser.CreateError("Expected ',' but found: " + next);

				// Consumes the comma before the next assignment is read.
				parser.NextToken();
			}
		}

		////////////////////////////////////////////////////////////////
		/// <summary>
		/// Returns the Select statement associated with this Update.
		/// </summary>
		////////////////////////////////////////////////////////////////
		public SourceModel GetSelect()
		{
			SourceModel	result		= this.select;

			return result;
		}
	}
}
