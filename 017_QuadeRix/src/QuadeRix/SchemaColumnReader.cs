/*
 * Lists a table's columns by running a schema-only query and turning each row of the returned
 * schema table into a string-valued ColumnInfo. GetColumns does no work itself: it returns a
 * ColumnEnumerator whose first MoveNext opens the connection if needed, builds a SELECT with
 * provider-specific delimiters around the table name, and reads the schema table; later MoveNext
 * calls walk its rows. Resources are released when the rows run out, when MoveNext throws, or on
 * Dispose, and the connection is closed only if the enumerator opened it.
 */
using System;
using System.Collections;
using System.Data;
namespace QuadeRix;
using System.Collections.Generic;
using System.Diagnostics;
using MelmeTro;
using MelmeTro.DatabaseOps;
using MelmeTro.src;

public class SchemaColumnReader
{
	public IEnumerable<ColumnInfo> GetColumns(IDbConnection connection, string tableName, string providerName)
	{
		// State -2 marks an enumerable not yet enumerated; the query runs only when the caller
		// first calls MoveNext.
		return new ColumnEnumerator(-2)
		{
			Owner = this,
			SourceConnection = connection,
			TableNameArg = tableName,
			ProviderArg = providerName
		};
	}

	public static DbType MapToDbType(Type type)
	{
		// TimeSpan is checked first because its TypeCode is Object and would otherwise map to
		// DbType.Object.
		if (type != typeof(TimeSpan))
		{
			switch (Type.GetTypeCode(type))
			{
				case TypeCode.DateTime:
				{
					return DbType.DateTime;
				}
				case TypeCode.UInt16:
				{
					return DbType.UInt16;
				}
				case TypeCode.UInt32:
				{
					return DbType.UInt32;
				}
				case TypeCode.UInt64:
				{
					return DbType.UInt64;
				}
				case TypeCode.Decimal:
				{
					return DbType.Decimal;
				}
				case TypeCode.Int64:
				{
					return DbType.Int64;
				}
				case TypeCode.Object:
				{
					return DbType.Object;
				}
				case TypeCode.Int32:
				{
					return DbType.Int32;
				}
				case TypeCode.String:
				{
					return DbType.String;
				}
				case TypeCode.Double:
				{
					return DbType.Double;
				}
				case TypeCode.Int16:
				{
					return DbType.Int16;
				}
				case TypeCode.Boolean:
				{
					return DbType.Boolean;
				}
				// DBNull also maps to Object.
				case TypeCode.DBNull:
				{
					return DbType.Object;
				}
				case TypeCode.Single:
				{
					return DbType.Single;
				}
				case TypeCode.Byte:
				{
					return DbType.Byte;
				}
				case TypeCode.SByte:
				{
					return DbType.SByte;
				}
				default:
				{
					// Codes not listed, such as Char, throw; typeof(char) raises this exception.
					throw new SystemException("Invalid data type");
				}
			}
		}
		return DbType.Time;
	}

	/// <summary>
	/// Every field is a string; IsKey and AllowNull hold "true" or "false".
	/// </summary>
	public struct ColumnInfo
	{
		private string columnName;

		private string dbType;

		private string size;

		private string isKey;

		private HttpConnectionFacade.PendingValue allowNull;

		public string ColumnName
		{
			get
			{
				return columnName;
			}
		}

		public string DbType
		{
			get
			{
				return dbType;
			}
		}

		public string Size
		{
			get
			{
				return size;
			}
		}

		public string IsKey
		{
			get
			{
				return isKey;
			}
		}

		public string AllowNull
		{
			get
			{
				return allowNull.Value;
			}
		}

		internal ColumnInfo(DataRow row)
		{
			columnName = EdiHelpers.FormatAsString<object>(MelmeTro.DatabaseOps.AutomationService.GetRowValue<string, DataRow>(row, "ColumnName", 1006, 984), 'Ρ', 999);
			// The DataType entry is treated as a CLR Type and converted through MapToDbType, so an
			// unsupported column type throws while the enumerator is building this row.
			dbType = EdiHelpers.FormatAsString<object>((object)SchemaColumnReader.MapToDbType((Type)MelmeTro.DatabaseOps.AutomationService.GetRowValue<string, DataRow>(row, "DataType", 150, 160)), 'Ɓ', 455);
			size = EdiHelpers.FormatAsString<object>(MelmeTro.DatabaseOps.AutomationService.GetRowValue<string, DataRow>(row, "ColumnSize", 266, 316), 'Ǯ', 424);
			// "true" only when IsKey is present, not DBNull and true; a missing or DBNull entry
			// gives "false".
			isKey = MelmeTro.DatabaseOps.AutomationService.GetRowValue<string, DataRow>(row, "IsKey", 461, 507) != null && !(MelmeTro.DatabaseOps.AutomationService.GetRowValue<string, DataRow>(row, "IsKey", 265, 319) is DBNull) && (bool)MelmeTro.DatabaseOps.AutomationService.GetRowValue<string, DataRow>(row, "IsKey", 571, 525) ? "true" : "false";
			allowNull = default(HttpConnectionFacade.PendingValue);
			allowNull.Value = row["AllowDBNull"] != null && !(row["AllowDBNull"] is DBNull) && (bool)row["AllowDBNull"] ? "true" : "false";
		}
	}

	private sealed class ColumnEnumerator : IEnumerable<ColumnInfo>, IEnumerable, IEnumerator<ColumnInfo>, IEnumerator, IDisposable
	{
		private ColumnInfo current;

		/// <summary>
		/// -2 before enumeration, 0 ready to run the query, 1 walking rows, 2 after yielding a row,
		/// -1 finished.
		/// </summary>
		private int state;

		/// <summary>
		/// Connection, TableName and Provider are working copies set by GetEnumerator from
		/// SourceConnection, TableNameArg and ProviderArg.
		/// </summary>
		public IDbConnection Connection;

		public IDbConnection SourceConnection;

		public string TableName;

		public string TableNameArg;

		public string Provider;

		public string ProviderArg;

		public IDbCommand Command;

		public IDataReader Reader;

		public DataTable SchemaTable;

		public DataRow CurrentRow;

		public SchemaColumnReader Owner;

		public IEnumerator RowEnumerator;

		public IDisposable Disposable;

		/// <summary>
		/// Set only when MoveNext opened the connection itself, so a caller's open connection is
		/// never closed here.
		/// </summary>
		private bool openedConnection;

		private void ReleaseResources()
		{
			// Fields are cleared before disposal so that a second call finds nothing to release;
			// the connection close sits in finally so it runs even if disposing the reader or
			// command throws.
			IDataReader reader = Reader;
			Reader = null;
			IDbCommand command = Command;
			Command = null;
			try
			{
				if (reader != null)
				{
					reader.Dispose();
				}
				if (command != null)
				{
					command.Dispose();
				}
			}
			finally
			{
				if (openedConnection)
				{
					openedConnection = false;
					Connection.Close();
				}
			}
		}

		[DebuggerHidden]
		IEnumerator IEnumerable.GetEnumerator()
		{
			return ((IEnumerable<ColumnInfo>)this).GetEnumerator();
		}

		[DebuggerHidden]
		IEnumerator<ColumnInfo> IEnumerable<ColumnInfo>.GetEnumerator()
		{
			ColumnEnumerator enumerator;
			// The first enumeration claims this instance by swapping state -2 for 0 atomically;
			// later or concurrent calls get a fresh instance in state 0, so each enumeration runs
			// its own query.
			if (System.Threading.Interlocked.CompareExchange(ref state, 0, -2) == -2)
			{
				enumerator = this;
			}
			else
			{
				enumerator = new ColumnEnumerator(0)
				{
					Owner = Owner
				};
			}
			enumerator.Connection = SourceConnection;
			enumerator.TableName = TableNameArg;
			enumerator.Provider = ProviderArg;
			return enumerator;
		}

		bool IEnumerator.MoveNext()
		{
			bool finished = false;
			try
			{
				if (state == 0)
				{
					// State -1 is set before the query runs so that a failure leaves the
					// enumerator finished.
					state = -1;
					// A connection the caller already opened is used as is; one opened here is
					// closed again when enumeration ends or the enumerator is disposed.
					if (Connection.State == ConnectionState.Closed)
					{
						Connection.Open();
						openedConnection = true;
					}
					Command = Connection.CreateCommand();
					TableName = EnumParser.TrimText<string>(TableName, 293, 303);
					// Npgsql names are used without added delimiters; Oracle names get double
					// quotes and MySQL names backticks unless those checks find them already
					// delimited; any other provider gets square brackets under the same rule.
					if (TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(Provider, 'ǩ', 498), "Npgsql", 1000, 991))
					{
						Command.CommandText = PathAndCryptoSupport.JoinPaths<string, string>("SELECT * FROM ", TableName, 176, 151);
					}
					else if (FileUtils.EqualsIgnoreCase(Provider, "oracle.dataaccess.client") && !TextHelper2.Matches<string, string>(TableName, "\"", 782, 822) && !MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(TableName, "\"", 545, 'ȼ'))
					{
						Command.CommandText = TransferPump.ReplaceText<string, string, string>("SELECT * FROM \"", TableName, "\"", '˿', '˴');
					}
					else if (FileUtils.EqualsIgnoreCase(Provider, "mysql.data.mysqlclient") || FileUtils.EqualsIgnoreCase(Provider, "system.data.cdata.mysql"))
					{
						if (!TextHelper2.Matches<string, string>(TableName, "`", 663, 687) && !MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(TableName, "`", 281, 'Ą'))
						{
							Command.CommandText = TransferPump.ReplaceText<string, string, string>("SELECT * FROM `", TableName, "`", 'ı', 'ĺ');
						}
						else
						{
							Command.CommandText = PathAndCryptoSupport.JoinPaths<string, string>("SELECT * FROM ", TableName, 6, 33);
						}
					}
					else if (!TextHelper2.Matches<string, string>(TableName, "[", 172, 148) && !MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(TableName, "]", 442, 'Ƨ'))
					{
						Command.CommandText = TransferPump.ReplaceText<string, string, string>("SELECT * FROM [", TableName, "]", 'ϧ', 'Ϭ');
					}
					else
					{
						Command.CommandText = PathAndCryptoSupport.JoinPaths<string, string>("SELECT * FROM ", TableName, 6, 33);
					}
					// SchemaOnly with KeyInfo returns column metadata, including key information,
					// without reading data rows.
					Reader = Command.ExecuteReader(CommandBehavior.SchemaOnly | CommandBehavior.KeyInfo);
					SchemaTable = Reader.GetSchemaTable();
					RowEnumerator = SchemaTable.Rows.GetEnumerator();
					state = 1;
				}
				else if (state == 2)
				{
					// Returning after a yielded row resumes walking the schema rows.
					state = 1;
				}
				else
				{
					finished = true;
					return false;
				}
				if (RowEnumerator.MoveNext())
				{
					CurrentRow = (DataRow)RowEnumerator.Current;
					current = new ColumnInfo(CurrentRow);
					state = 2;
					finished = true;
					return true;
				}
				// When the rows run out, the row enumerator and the reader, command and any
				// connection opened here are released, and later calls return false.
				state = -1;
				Disposable = RowEnumerator as IDisposable;
				if (Disposable != null)
				{
					Disposable.Dispose();
				}
				ReleaseResources();
				finished = true;
				return false;
			}
			finally
			{
				// finished stays false only when an exception escapes, so the enumerator is
				// disposed before the exception propagates.
				if (!finished)
				{
					((IDisposable)this).Dispose();
				}
			}
		}

		ColumnInfo IEnumerator<ColumnInfo>.Current
		{
			[DebuggerHidden]
			get
			{
				return current;
			}
		}

		[DebuggerHidden]
		void IEnumerator.Reset()
		{
			// A schema query cannot be restarted; call GetColumns again for a new enumeration.
			throw new NotSupportedException();
		}

		void IDisposable.Dispose()
		{
			// Resources are released first, whatever the state.
			ReleaseResources();
			// Only states 1 and 2 hold a row enumerator; disposing in any other state does
			// nothing more.
			switch (state)
			{
				default:
					return;
				case 2:
				case 1:
					break;
			}
			state = -1;
			Disposable = RowEnumerator as IDisposable;
			if (Disposable != null)
			{
				Disposable.Dispose();
			}
		}

		object IEnumerator.Current
		{
			[DebuggerHidden]
			get
			{
				return current;
			}
		}

		[DebuggerHidden]
		public ColumnEnumerator(int state)
		{
			this.state = state;
		}
	}
}
