/*
 * Parses a FROM table clause, followed either by WHERE EXISTS and a subquery or by an ordinary
 * where clause and GROUP BY. It renders the result as a DELETE FROM statement on the quoted table.
 * A subquery, when present, is held in Database and takes precedence over Where when rendering.
 */
namespace DbOperations {
	using System;

	using Community.CsharpSqlite;
	using Community.CsharpSqlite.SQLiteClient;

	using MelmeTro;
	using MelmeTro.DbOps;

	public class SelectStatement : SelectQuery2 {
		
		public SelectStatement() {}
		
		public SelectStatement(SqlParser sqltokens) {
			ParseFromClause(sqltokens);
			// The position is saved because the WHERE EXISTS probe consumes one token, or two when
			// the first passes the WHERE check. If the probe fails, rewinding lets
			// ParseWhereClause start from the token right after the table name.
			int position = sqltokens.Position();
			bool whereExists = DateFormat.q<object, object>(sqltokens.NextToken(), "WHERE", 712, 682)
				&& DateFormat.q<object, object>(sqltokens.NextToken(), "EXISTS", 254, 156);
			if (whereExists) {
				// After WHERE EXISTS a SELECT keyword is required, and the subquery is parsed into
				// Database.
				sqltokens.ExpectKeyword("SELECT");
				Database = new SelectQuery(sqltokens);
			} else {
				sqltokens.SetPosition(position);
				this.ParseWhereClause(sqltokens, true);
				ParseGroupBy(sqltokens);
			}
		}

		public void ParseFromClause(SqlParser sqltokens) {
			sqltokens.ExpectKeyword("FROM");
			Token tableElement = sqltokens.NextToken();
			if (tableElement.IsWord()) throw sqltokens.CreateError(Messages.Format("Expected table name but statement ended prematurely.", new object[0]));
			EmptyToken = tableElement;
			TableName = tableElement.Text;
		}

		/// <summary>
		/// Returns a new SelectStatement with no parsed state carried over.
		/// </summary>
		protected internal override SelectQuery2 CreateInstance() {
			SelectStatement op = new SelectStatement();
			return op;
		}	
		
		public override String Render(QuoteStyle providers) {
			TextBuffer sql;
			
			sql = new TextBuffer();
			
			sql.Append("DELETE FROM ");
			
			sql.Append(providers.QuoteIdentifier(TableName));
			
			// A statement that holds both a subquery and a where clause renders only the EXISTS
			// subquery.
			if (Database != null) {
				sql.Append(" WHERE EXISTS ").Append(Database.Render(providers));
			} else if (Where != null) {
				sql.Append(" WHERE ");
				this.WriteWhere(sql, providers);

			}

			return sql.ToString();
		}

		/// <summary>
		/// Casts name to AssemblyName and loads that assembly, so an argument of any other type
		/// fails the cast; the two int arguments are not read.
		/// </summary>
		internal static System.Reflection.Assembly E<T0>(T0 name, int reserved1, int reserved2) where T0 : class
		{
			return System.Reflection.Assembly.Load((System.Reflection.AssemblyName)(object)name);
		}
	}
}
