/*
 * Parses a CREATE TABLE statement, starting at the TABLE keyword, into a table name, an IF NOT
 * EXISTS flag and a list of ColumnDefinition entries, and writes it back as SQL. After reading the
 * name, ParseDefinitions walks the parenthesized list and hands each item to ParseColumn or
 * ParsePrimaryKey. Each helper stops at the token after its item and returns it unconsumed, so the
 * loop chooses between ',' and ')'. Keys declared on a column and keys in a table-level clause
 * both set IsPrimaryKey, and ToSql writes them together as one trailing PRIMARY KEY clause.
 */
using System;
using System.Text;

namespace FormulaEngine
{
	/// <summary>Represents the CREATE TABLE statement.</summary>
	/// <remarks>Represents the CREATE TABLE statement.</remarks>
	public class CreateTableStatement : ColumnsRequest
	{
		public ListWrapper<ColumnDefinition> Columns = new ListWrapper<ColumnDefinition>();

		public bool IfNotExists = false;

		public CreateTableStatement()
		{
		}

		public CreateTableStatement(SqlTokenizer tokenizer)
		{
			tokenizer.ExpectKeyword("TABLE");
			this.ParseName(tokenizer);
			this.ParseDefinitions(tokenizer);
		}

		private void ParseName(SqlTokenizer tokenizer)
		{
			ColumnSpec token = tokenizer.NextToken();
			// IF is taken as the start of IF NOT EXISTS, and the table name is the token read
			// after EXISTS.
			if (token.Equals("IF"))
			{
				tokenizer.ExpectKeyword("NOT");
				tokenizer.ExpectKeyword("EXISTS");
				this.IfNotExists = true;
				token = tokenizer.NextToken();
			}
			if (token.IsEnd())
			{
				throw tokenizer.CreateError("Expected table name but statement ended prematurely.");
			}
			this.TableName = token.Text;
		}

		private void ParseDefinitions(SqlTokenizer tokenizer)
		{
			ColumnSpec token;
			tokenizer.ExpectToken("(");

			for (; ; )
			{
				token = tokenizer.PeekToken();
				// A leading PRIMARY starts a table-level key clause and CONSTRAINT is rejected.
				// Any other token is read as the start of a column definition.
				if (!token.Equals("PRIMARY"))
				{
					if (token.Equals("CONSTRAINT"))
					{
						throw tokenizer.CreateError("Constraint is not supported yet. Only \"PRIMARY KEY\" can be used.");
					}
					token = this.ParseColumn(tokenizer);
				}
				else
				{
					token = this.ParsePrimaryKey(tokenizer);
				}
				// Both helpers return the peeked token that follows their item, so the list
				// separator or closing parenthesis is handled here.
				if (token.Equals(")"))
				{
					tokenizer.NextToken();
					break;
				}
				if (!token.Equals(","))
				{
					throw tokenizer.CreateError("Syntax error near \"" + token.Text + "\".");
				}
				tokenizer.NextToken();
			}

			// Nothing may follow the closing parenthesis; any extra token is reported as a syntax
			// error.
			ColumnSpec rest = tokenizer.NextToken();
			if (!rest.IsEnd())
			{
				throw tokenizer.CreateError("Syntax error near \"" + rest.Text + "\".");
			}
			if (this.Columns.GetCount() <= 0)
			{
				throw tokenizer.CreateError("Expecting column definition but statement ended prematurely.");
			}
		}

		/// <summary>
		/// Handles PRIMARY KEY(a, b). Each listed name must match a column defined earlier in the
		/// same statement, so the clause must come after those columns. A match only sets
		/// IsPrimaryKey on that column.
		/// </summary>
		private ColumnSpec ParsePrimaryKey(SqlTokenizer tokenizer)
		{
			tokenizer.NextToken();
			tokenizer.ExpectToken("KEY");
			tokenizer.ExpectToken("(");
			ColumnSpec token = null;

			for (; ; )
			{
				token = tokenizer.NextToken();
				if (token.IsEnd())
				{
					break;
				}
				bool found = false;
				ListWrapperEnumerator<ColumnDefinition> enumerator = this.Columns.CreateEnumerator();
				try
				{
					while (enumerator.MoveNext())
					{
						ColumnDefinition current = enumerator.Current;
						// Both sides are lower-cased, so a key named "ID" matches a column
						// declared as "id".
						if (current.Name.ToLower().Equals(token.Text.ToLower()))
						{
							current.IsPrimaryKey = true;
							found = true;
							break;
						}
					}
				}
				finally
				{
					if (enumerator != null)
					{
						((System.IDisposable)enumerator).Dispose();
					}
				}
				if (!found)
				{
					throw tokenizer.CreateError("Unable to find the column definition [" + token.Text + "].");
				}
				token = tokenizer.PeekToken();
				if (token.Equals(","))
				{
					tokenizer.NextToken();
					continue;
				}
				else
				{
					if (token.Equals(")"))
					{
						// Consumes the ')' and returns the token after it, which is the same
						// contract ParseColumn follows.
						tokenizer.NextToken();
						token = tokenizer.PeekToken();
						return token;
					}
				}
				throw tokenizer.CreateError("Syntax error near " + token.Text + ".");
			}
			// This is reached only when the token stream ends inside the key list.
			throw tokenizer.CreateError("Expecting primary key but statement ended prematurely.");
		}

		/// <summary>
		/// Reads the name and data type, then an optional size that must be a single token, as in
		/// VARCHAR(50). A two-part size such as (10,2) fails because ')' is expected right after
		/// the first token.
		/// </summary>
		private ColumnSpec ParseColumn(SqlTokenizer tokenizer)
		{
			ColumnDefinition column = new ColumnDefinition();
			ColumnSpec name = tokenizer.NextToken();
			ColumnSpec dataType = tokenizer.NextToken();
			if (name.IsEnd())
			{
				throw tokenizer.CreateError("Expecting column name but statement ended prematurely.");
			}
			if (dataType.IsEnd())
			{
				throw tokenizer.CreateError("Expecting data type but statement ended prematurely.");
			}
			column.Name = name.Text;
			column.DataType = dataType.Text;
			ColumnSpec token = tokenizer.PeekToken();
			if (token.Equals("("))
			{
				tokenizer.NextToken();
				token = tokenizer.NextToken();
				if (token.IsEnd())
				{
					throw tokenizer.CreateError("Expecting column size but statement ended prematurely.");
				}
				column.Size = token.Text;
				tokenizer.ExpectToken(")");
			}

			// Modifiers may come in any order and may repeat. DEFAULT takes exactly the next token
			// as its value. The loop stops at the first other token, which is returned unconsumed.
			for (; ; )
			{
				token = tokenizer.PeekToken();
				if (token.Equals("NOT"))
				{
					tokenizer.NextToken();
					tokenizer.ExpectToken("NULL");
					column.AllowNull = false;
				}
				else
				{
					if (token.Equals("PRIMARY"))
					{
						tokenizer.NextToken();
						tokenizer.ExpectToken("KEY");
						column.IsPrimaryKey = true;
					}
					else
					{
						if (token.Equals("AUTO_INCREMENT"))
						{
							tokenizer.NextToken();
							column.AutoIncrement = true;
						}
						else
						{
							if (token.Equals("DEFAULT"))
							{
								tokenizer.NextToken();
								column.DefaultValue = tokenizer.NextToken().Text;
							}
							else
							{
								break;
							}
						}
					}
				}
			}
			this.Columns.Add(column);
			return token;
		}

		/// <summary>
		/// Rebuilds the statement with names passed through the formatter. For example, id INT
		/// PRIMARY KEY, name VARCHAR(20) NOT NULL becomes CREATE TABLE t(id INT,name VARCHAR(20)
		/// NOT NULL,PRIMARY KEY(id)).
		/// </summary>
		public override string ToSql(SqlNameFormatter formatter)
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append("CREATE TABLE ");
			if (this.IfNotExists)
			{
				stringBuilder.Append("IF NOT EXISTS ");
			}
			stringBuilder.Append(formatter.FormatName(this.TableName)).Append("(");
			ListWrapper<ColumnDefinition> keys = new ListWrapper<ColumnDefinition>();
			for (int i = 0; i < this.Columns.GetCount(); i++)
			{
				ColumnDefinition column = this.Columns.ElementAt(i);
				if (i > 0)
				{
					stringBuilder.Append(",");
				}
				stringBuilder.Append(formatter.FormatName(column.Name)).Append(" ");
				stringBuilder.Append(column.DataType);
				// Size and DefaultValue are read through Length, so both must be non-null strings
				// at this point.
				if (column.Size.Length > 0)
				{
					stringBuilder.Append("(").Append(column.Size).Append(")");
				}
				if (!column.AllowNull)
				{
					stringBuilder.Append(" NOT NULL");
				}
				if (column.AutoIncrement)
				{
					stringBuilder.Append(" AUTO_INCREMENT");
				}
				if (column.DefaultValue.Length > 0)
				{
					stringBuilder.Append(" DEFAULT ").Append(column.DefaultValue);
				}
				if (column.IsPrimaryKey)
				{
					keys.Add(column);
				}
			}
			if (keys.GetCount() > 0)
			{
				stringBuilder.Append(",");
				stringBuilder.Append("PRIMARY KEY(");
				for (int j = 0; j < keys.GetCount(); j++)
				{
					ColumnDefinition key = keys.ElementAt(j);
					if (j > 0)
					{
						stringBuilder.Append(",");
					}
					stringBuilder.Append(formatter.FormatName(key.Name));
				}
				stringBuilder.Append(")");
			}
			stringBuilder.Append(")");
			return stringBuilder.ToString();
		}
	}
}
