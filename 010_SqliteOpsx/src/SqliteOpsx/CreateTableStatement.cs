/*
 * Parses a CREATE TABLE definition, starting at the TABLE keyword, into a table name, an IF NOT
 * EXISTS flag and a list of ColumnDefinition entries, then renders it back as SQL. GetTableName,
 * GetColumns, ColumnDef and PrimaryKey consume tokens from one SqlParser in that order. The column
 * parsers leave the next separator unread and return it, so GetColumns decides whether the list
 * goes on. Inline and table-level primary keys both become IsPrimaryKey flags, which RenderPrefix
 * emits as one trailing PRIMARY KEY clause.
 */
using System;
using System.Data;

namespace SqliteOpsx {
	/// <summary>
	/// Builds or transcribes a Sql create table string.
	/// </summary>
	public class CreateTableStatement : SqlSelectParser {
		/// <summary>
		/// Column definitions in declaration order; a table-level PRIMARY KEY clause can only mark
		/// columns already added here.
		/// </summary>
		public ItemList<ColumnDefinition> Columns2 = new ItemList<ColumnDefinition>();
		public bool IfNotExists=false;

		public CreateTableStatement() {}
		public CreateTableStatement(SqlParser reader) {
			reader.ExpectKeyword("TABLE");
			GetTableName(reader);
			GetColumns(reader);
		}

		private void GetTableName(SqlParser reader) {
			Token token = reader.NextToken();

			// IF must be followed by NOT EXISTS, and the table name is then the token after them.
			if (DriverDescriptor.EqualsWithMask(token, "IF", 814, 808)) {
				reader.ExpectKeyword("NOT");
				reader.ExpectKeyword("EXISTS");
				IfNotExists = true;

				token = reader.NextToken();
			}

			if (token.IsEmpty()) {
				throw reader.CreateSyntaxError(ErrorFactory.Format("Expected table name but statement ended prematurely.", new object[0])); // Expected table name
			}
			LastToken = token;
			RawText = token.Text;
		}

		/// <summary>
		/// Parse column and primary key definitions.
		/// </summary>
		/// <param name="reader"></param>
		private void GetColumns(SqlParser reader) {
			reader.ExpectToken("(");
			while (true) {
				Token token = reader.PeekToken();
				if (DriverDescriptor.EqualsWithMask(token, "PRIMARY", 448, 454)) {
					token = PrimaryKey(reader);
				} else if (DriverDescriptor.EqualsWithMask(token, "CONSTRAINT", 704, 710)) {
					throw reader.CreateSyntaxError(ErrorFactory.Format("Constraint is not supported yet. Only the primary key can be used.", new object[0]));
				} else {
					token = ColumnDef(reader);
				}

				// The token returned by the sub-parser is still unread: ')' ends the list, ','
				// starts the next entry, and anything else is an error.
				if (DriverDescriptor.EqualsWithMask(token, ")", 848, 854)) {
					reader.NextToken();
					break;
				} else if (DriverDescriptor.EqualsWithMask(token, ",", 280, 286)) {
					reader.NextToken();
				} else {
					throw reader.CreateSyntaxError(ErrorFactory.Format("Syntax error near [{0}]", new object[] { token.Text }));
						
				}
			} // while.

			// Nothing may follow the closing parenthesis, and at least one column definition is
			// required.
			Token rest = reader.NextToken();
			if (!rest.IsEmpty()) {
				throw reader.CreateSyntaxError(ErrorFactory.Format("Syntax error near [{0}]", new object[] { rest.Text }));
			}

			if (Columns2.Count() <= 0) {
				throw reader.CreateSyntaxError(ErrorFactory.Format("Expected column definition but statement ended prematurely.", new object[0]));
			}
		}

		private Token PrimaryKey(SqlParser reader) {
			reader.NextToken();
			reader.ExpectToken("KEY");
			reader.ExpectToken("(");
			Token pkname=null;
			while (true) {
				pkname = reader.NextToken();
				if (pkname.IsEmpty()) {
					throw reader.CreateSyntaxError(ErrorFactory.Format("Expected primary key but statement ended prematurely.", new object[0]));
				}

				bool found = false;
				// Every column for which MatchesEnding accepts the NormalizeCase forms of its name
				// and the key name is marked, so the key must name a column defined earlier in the
				// list.
				foreach (ColumnDefinition colx in Columns2) {
					if (MelmeTro.SqliteOps.ListColumns.MatchesEnding(Community.CsharpSqlite.SQLiteClient.SqliteCommand.NormalizeCase(colx.ColumnName, 493, 453), Community.CsharpSqlite.SQLiteClient.SqliteCommand.NormalizeCase(pkname.Text, 202, 226), 474, 432)) {
						colx.IsPrimaryKey = true;
						found = true;
					}
				}

				if (!found) {
					throw reader.CreateSyntaxError(ErrorFactory.Format("No column definition [{0}].", new object[] { pkname.Text }));
				}
				// Key names are separated by ','; after ')' the following token is returned unread
				// to GetColumns.
				Token psep = reader.PeekToken();

				if (DriverDescriptor.EqualsWithMask(psep, ",", 450, 452)) {
					reader.NextToken();
				} else if (DriverDescriptor.EqualsWithMask(psep, ")", 22, 16)) {
					reader.NextToken();
					Token after = reader.PeekToken();
					return after;
				} else {
					throw reader.CreateSyntaxError(ErrorFactory.Format("Syntax error near [{0}]", new object[] { psep.Text }));
					
				}
					
			}
		}

		/// <summary>
		/// Parses a column definition: name, data type, optional size and column options.
		/// </summary>
		/// <param name="reader">Statement reader.</param>
		private Token ColumnDef(SqlParser reader) {
			ColumnDefinition cdef = new ColumnDefinition();

			// Name and type are both read before either is checked.
			Token pname = reader.NextToken();
			Token ptype = reader.NextToken();

			if (pname.IsEmpty()) {
				throw reader.CreateSyntaxError(ErrorFactory.Format("Expecting column name but statement ended prematurely.", new object[0]));
			}
			if (ptype.IsEmpty()) {
				throw reader.CreateSyntaxError(ErrorFactory.Format("Expected data type but statement ended prematurely.", new object[0]));
			}

			cdef.ColumnName = pname.Text;
			cdef.DataType = ptype.Text;

			Token lp = reader.PeekToken();
			// An optional size holds exactly one token, so (20) gives Size "20", and the token
			// after it must be ')'.
			if (DriverDescriptor.EqualsWithMask(lp, "(", 962, 964)) {
				reader.NextToken();
				Token size = reader.NextToken();
				if (size.IsEmpty()) {
					throw reader.CreateSyntaxError(ErrorFactory.Format("Expecting column size but statement ended prematurely.", new object[0]));
				}
				cdef.Size = size.Text;
				reader.ExpectToken(")");
			}

			// Options may appear in any order and may repeat; the first token that is not an
			// option ends the definition and is returned to GetColumns.
			while (true) {
				Token token = reader.PeekToken();

				if (DriverDescriptor.EqualsWithMask(token, "NOT", 543, 537)) {
					reader.NextToken();
					reader.ExpectToken("NULL");
					cdef.IsNullable = false;
				} else if (DriverDescriptor.EqualsWithMask(token, "PRIMARY", 118, 112)) {
					reader.NextToken();
					reader.ExpectToken("KEY");
					cdef.IsPrimaryKey = true;
				}  else if (DriverDescriptor.EqualsWithMask(token, "AUTOINCREMENT", 410, 412)) {
					reader.NextToken();
					cdef.AutoIncrement = "AUTOINCREMENT";
				} else if (DriverDescriptor.EqualsWithMask(token, "DEFAULT", 106, 108)) {
					reader.NextToken();
					Token defVal = reader.NextToken();
					// A quoted default is requoted with inner quotes doubled, so it's becomes
					// 'it''s'; any other token is kept as written.
					if (defVal.IsQuoted) {
						cdef.DefaultValue = "'" + defVal.Text.Replace("'", "''") + "'";
					} else {
						cdef.DefaultValue = defVal.Text;
					}
				} else if (DriverDescriptor.EqualsWithMask(token, "UNIQUE", 316, 314)) {
					reader.NextToken();
					cdef.IsUnique = true;
				} else {
					break;
				}
			}

			Columns2.Add(cdef);

			Token retval = reader.PeekToken();
			return retval;
		}

		public override string RenderPrefix(SqlParameterFormatter data) {
			SqlBuilder sqlb = new SqlBuilder();

			sqlb.Append("CREATE TABLE ");
			if (IfNotExists) {
				sqlb.Append("IF NOT EXISTS ");
			}

			// Names pass through FormatParameter, and options follow in a fixed order (size, NOT
			// NULL, AUTOINCREMENT, DEFAULT, UNIQUE) whatever their order in the source.
			sqlb.Append(data.FormatParameter(RawText)).Append("(");

			var primCols = new ItemList<ColumnDefinition>();
			for (int i = 0; i < Columns2.Count(); i++) {
				ColumnDefinition cinfo = Columns2.ItemAt(i);
				if (i > 0) {
					sqlb.Append(",");
				}
				sqlb.Append(data.FormatParameter(cinfo.ColumnName)).Append(" ");
				sqlb.Append(cinfo.DataType);
				if (cinfo.Size.Length > 0) {
					sqlb.Append("(").Append(cinfo.Size).Append(")");
				}
				if (!cinfo.IsNullable) {
					sqlb.Append(" NOT NULL");
				}
				if (!InputHelper.IsNullOrEmpty(cinfo.AutoIncrement)) {
					sqlb.Append(" " + cinfo.AutoIncrement);
				}
				if (cinfo.DefaultValue.Length > 0) {
					sqlb.Append(" DEFAULT ").Append(cinfo.DefaultValue);
				}
				if (cinfo.IsUnique) {
					sqlb.Append(" UNIQUE");
				}

				if (cinfo.IsPrimaryKey) {
					primCols.Add(cinfo);
				}
			} // for columns

			// Append a primary key clause for the marked columns.
			if (primCols.Count() > 0) {
				// If FormatParameter returns names unchanged, columns id INTEGER PRIMARY KEY and
				// name TEXT(20) NOT NULL yield CREATE TABLE t(id INTEGER,name TEXT(20) NOT
				// NULL,PRIMARY KEY(id)).
				sqlb.Append(",");
				sqlb.Append("PRIMARY KEY(");
				for (int i = 0; i < primCols.Count(); i++) {
					ColumnDefinition ci = primCols.ItemAt(i);
					if (i > 0) {
						sqlb.Append(",");
					}
					sqlb.Append(data.FormatParameter(ci.ColumnName));
				} // for primary key columns.
				sqlb.Append(")");
			}

			sqlb.Append(")");

			string retval = sqlb.ToString();
			return retval;
		}
		
		/// <summary>
		/// Reads one field through the DataRow indexer, which throws ArgumentException when the
		/// row's table has no such column.
		/// </summary>
		internal static object GetColumnValue(DataRow source, 
			string column, int t0, int t1) {
			return source[column];
		}
	} // class
} // name
