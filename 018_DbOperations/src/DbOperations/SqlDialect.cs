/*
 * Picks a database dialect from a provider name and uses it to create connections, name column
 * types, quote identifiers and build paging and rename SQL. A static registry maps provider keys
 * to shared dialect instances. GetDialectForProvider looks a key up and returns a new copy from
 * CreateDialect, so callers do not share per-instance caches. Each instance keeps a cached
 * provider identifier that connection creation reads and then overwrites with whichever provider
 * produced a connection. Subclasses supply type names and flags, which GetSyntax collects once
 * into a cached QuoteStyle used for quoting and rendering.
 */
#pragma warning disable 1591

using System;
using System.Data;
using System.Data.Common;
using System.Reflection;

namespace DbOperations {
	
	/// <summary>
	/// Base for every dialect in the registry. Subclasses must supply the type names, precision
	/// limit, flags, rename SQL and CreateDialect; they may override quoting, parameter handling
	/// and paging.
	/// </summary>
	public abstract class SqlDialect {
		
		#region Static全局静态
		
		//act连接类型和具体实现的映射
		private static ProviderRegistry<string, SqlDialect> dialects = new ProviderRegistry<string, SqlDialect>();

		//具体实现
		internal static SqlServerDialect SqlServer = new SqlServerDialect();
		/// <summary>
		/// These shared instances act as prototypes in the registry. GetDialectForProvider never
		/// returns them; it returns what their CreateDialect builds.
		/// </summary>
		internal static SqliteTypeMapping Sqlite = new SqliteTypeMapping();
		internal static SqliteTypeMapper SystemDataSqlite = new SqliteTypeMapper();
		internal static MySqlDialect MySql = new MySqlDialect();
		internal static OracleDialect Oracle = new OracleDialect();		
		internal static OracleProviderInfo OracleClient = new OracleProviderInfo();
		internal static AccessTypeMapper Access = new AccessTypeMapper();
		internal static PostgresTypeMapper Postgres = new PostgresTypeMapper();
		private static JetTypeMapper Jet = new JetTypeMapper();	
		
		/// <summary>
		/// 构造函数处理
		/// </summary>
		static SqlDialect() { 
			// Nine keys are registered. The first six pass through the same FormatUpperName helper
			// that GetDialectForProvider applies to incoming names. The last three are uppercased
			// with ToUpper instead.
			dialects.Store(AccessTypeMapper.FormatUpperName<string>("System.Data.SqlClient", 619, 'Ƞ'), SqlServer);
			dialects.Store(AccessTypeMapper.FormatUpperName<string>("Community.CsharpSqlite.SQLiteClient.SqliteConnection", 72, '\u0003'), Sqlite);
			dialects.Store(AccessTypeMapper.FormatUpperName<string>("System.Data.SQLite", 128, 'Ë'), SystemDataSqlite);
			dialects.Store(AccessTypeMapper.FormatUpperName<string>("MySql.Data.MySqlClient", 436, 'ǿ'), MySql);
			dialects.Store(AccessTypeMapper.FormatUpperName<string>("Oracle.DataAccess.Client", 432, 'ǻ'), Oracle);
			dialects.Store(AccessTypeMapper.FormatUpperName<string>("System.Data.OracleClient", 857, '̒'), OracleClient);
			dialects.Store("Microsoft.ACE.OLEDB.12.0".ToUpper(), Access);
			dialects.Store("Microsoft.Jet.OLEDB.4.0".ToUpper(), Jet);
			dialects.Store("Npgsql".ToUpper(), Postgres);
		}
		#endregion Static全局静态

		#region Properties属性
		
		/// <summary>
		/// Read through IsInitialized, which decides whether SQL Server's ConvertParameterValue
		/// returns null or throws on an out-of-range date. The constructor sets it to false.
		/// </summary>
		private bool initialized;

		/// <summary>
		/// 缓存连接信息
		/// </summary>
		private string cachedConnectionString;

		/// <summary>
		/// 数据库类型
		/// </summary>
		private AccessTypeMapper.ColumnList fallbackProviders;	
		
		/// <summary>
		/// Stays null until the first GetSyntax call fills it. After that, every later call reuses
		/// it.
		/// </summary>
		private QuoteStyle quoteStyle;
		#endregion Properties属性
		
		#region Queryr方法
		
		/// <summary>
		/// Chooses the connection type from the cached provider identifier, not from
		/// connectionString. connectionString is applied afterwards through
		/// IdentifierQuoter.SetConnectionString. If no connection can be created, it throws with
		/// the provider and the error text from CreateConnection.
		/// </summary>
		public virtual DbConnection CreateConnection2(string connectionString) {
			string error;
			DbConnection connection = CreateConnection(out error);
			if (connection == null) { 
				throw Messages.Error("ConnectionException", "Unable to establish a connection using provider [{0}]. Details: {1}", new object[] { GetConnectionString(), error }); 
			}
			IdentifierQuoter.SetConnectionString<DbConnection, string>(connection, connectionString, 575, 520); 
			return connection; 
		}
		public string GetConnectionString() { 
			// If the cached value is null, or the GetTextLength check gives 0 or less, the
			// dialect's own GetProviderName() is used.
			bool hasValue = cachedConnectionString != null && CreateTableStatement.GetTextLength<string>(cachedConnectionString, 288, 'ā') > 0; 
			if (!hasValue) { 
				cachedConnectionString = GetProviderName();
			}
			// With fallback providers, a connection is opened only so that
			// CreateProviderConnection can record the provider that worked in
			// cachedConnectionString. The connection is then disposed at once.
			if (fallbackProviders.Names.Length > 0) { 
				DbConnection connection = CreateDefaultConnection(); 
				if (connection != null) { 
					connection.Dispose(); 
				} 
			}
			return cachedConnectionString; 
		}
		/// <summary>
		/// 设置连接字符串
		/// </summary>
		/// <param name="connectionString"></param>
		public void SetConnectionString(string connectionString) { 
			// The stored value is what CreateConnection later passes to CreateProviderConnection
			// as the provider, so it must name a provider or a "type,assembly" pair.
			cachedConnectionString = connectionString;
		}
		/// <summary>
		/// 单个链接
		/// </summary>
		/// <returns></returns>
		private DbConnection CreateDefaultConnection() { 
			string error;
			return CreateConnection(out error); 
		}
		/// <summary>
		/// 首次链接,多路访死链
		/// </summary>
		/// <param name="error"></param>
		/// <returns></returns>
		private DbConnection CreateConnection(out string error) { 
			// The out parameter must be assigned on every path. The value returned here comes from
			// the primary attempt only; errors from fallback attempts are dropped.
			error = "";
			if (Community.CsharpSqlite.SQLiteClient.SqliteExecutionException.s<string>(cachedConnectionString, 951, 'β')) { 
				cachedConnectionString = GetProviderName();
			}
			DbConnection connection = CreateProviderConnection(cachedConnectionString, out error);
			if (connection == null && fallbackProviders.Names.Length > 0) { 
				// Tries the fallbacks in order and stops at the first provider that yields a
				// connection. If all of them fail, the result is null.
				foreach (string provider in fallbackProviders.Names) {
					connection = TryCreateConnection(provider); 
					if (connection != null) { 
						break; 
					}
				}
			}
			return connection; 
		}
		/// <summary>
		/// 次级链接
		/// </summary>
		/// <param name="provider"></param>
		/// <returns></returns>
		private DbConnection TryCreateConnection(string provider) { 
			string error;
			return CreateProviderConnection(provider, out error); 
		}
		/// <summary>
		/// 创建连接
		/// </summary>
		/// <param name="provider"></param>
		/// <returns></returns>
		private DbConnection CreateProviderConnection(string provider, out string error) {
			// Returns null together with a message instead of throwing, so CreateConnection2 can
			// report the message.
			if (Community.CsharpSqlite.SQLiteClient.SqliteExecutionException.s<string>(provider, 821, '̰')) { 
				error = "The cache provider cannot be empty.";
				return null;
			}
			error = "";
			// A provider that passes the ',' check is treated as a "type,assembly" pair and loaded
			// by reflection, bypassing the built-in SQLite type and the factory path.
			if (ExecStatement.FindIndexOf<string>(provider, ',', 'Ő', 'Ť') > -1) { 
				return LoadConnectionFromAssembly(provider); 
			}
			DbConnection connection = null;
			// When the comparison returns 0, the SQLite client connection is created directly
			// rather than through a provider factory.
			if (TextBuffer.CompareText<string, string>(provider, "Community.CsharpSqlite.SQLiteClient.SqliteConnection", true, 435, 504) == 0) { 
				connection = new Community.CsharpSqlite.SQLiteClient.SqliteConnection();
				cachedConnectionString = provider;
			}
			if (connection == null) { 
				// Only a successful factory lookup overwrites cachedConnectionString. After a
				// failure, the previous value is kept.
				connection = CreateFactoryConnection(provider, out error);
				if (connection != null) { 
					cachedConnectionString = provider; 
				}
			}
			return connection; 
		}
		/// <summary>
		/// Splits the provider on ',' and takes parts[0] as the type name and parts[1] as the
		/// assembly name. For example, "Foo.Factory,FooLib" gives type "Foo.Factory" and assembly
		/// "FooLib". Every failure is swallowed, so the result is either a connection or null.
		/// </summary>
		private DbConnection LoadConnectionFromAssembly(string provider) { 
			string typeName = "";
			string assemblyName = "";
			DbConnection connection = null;
			if (ExecStatement.FindIndexOf<string>(provider, ',', 'Ⱦ', 'Ȋ') > -1) {
				string[] parts = MelmeTro.DbOps.NonQuery.SplitString<string>(provider, new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries, 492, 505); 
				// With fewer than two non-empty parts, assemblyName stays "", and the check below
				// skips all loading.
				if (parts.Length > 1) { 
					typeName = IdentifierQuoter.TrimValue<string>(parts[0], 132, '\u0090');
					assemblyName = IdentifierQuoter.TrimValue<string>(parts[1], 793, '̍');
				}
			}
			if (!Community.CsharpSqlite.SQLiteClient.SqliteExecutionException.s<string>(assemblyName, 229, 'à')) {
				try {
					object loaded = null; 
					try {
						// The first attempt loads a file path built from the current assembly's
						// location and the assembly name plus ".dll".
						string path = OracleProviderInfo.CombinePaths<string, string>(Community.CsharpSqlite.SQLiteClient.SqliteDataReader.m<string>(RecordCursor.GetAssemblyLocation<Assembly>(StringifiableArrayList.GetCurrentAssembly(984, 926), 695, 652), 204, 128), CreateTableStatement.JoinText<string, string>(assemblyName, ".dll", 912, 917), 883, 'Ͳ');
						AssemblyName name = Community.CsharpSqlite.SQLiteClient.SqliteDataAdapter.T<string>(path, 564, 'ɔ') as AssemblyName;
						loaded = SelectStatement.E<AssemblyName>(name, 873, 846);
					}
					catch (Exception) {
					}
					// The second attempt runs only when the path-based load produced no Assembly,
					// and it passes the bare assembly name instead.
					if (loaded as Assembly == null) {
						try {
							loaded = IntHelper.I<string>(assemblyName, 519, 'ɣ');
						}
						catch (Exception) {
						}
					}
					Assembly assembly = loaded as Assembly;
					if (assembly != null) {
						Type type = SqlParameterHelper.ResolveType<string, Assembly>(assembly, typeName, 575, 621) as Type;
						if (type != null) {
							object instance = Community.CsharpSqlite.SQLiteClient.SqliteRowUpdatingEventArgs.CreateInstanceOf<Type>(type, 272, 363);
							// The resolved type may be either a DbProviderFactory, which then
							// creates the connection, or a DbConnection itself. Any other type
							// leaves the connection null.
							if (instance is DbProviderFactory) {
								connection = ((DbProviderFactory)instance).CreateConnection(); 
								cachedConnectionString = provider; 
							}
							else if (instance is DbConnection) { 
								connection = (DbConnection)instance; 
								cachedConnectionString = provider; 
							}
						}
					}
				}
				catch (Exception) { 
				}
			}
			return connection; 
		}
		/// <summary>
		/// 根据映射类型创建连接
		/// </summary>
		/// <param name="provider"></param>
		/// <returns></returns>
		private DbConnection CreateFactoryConnection(string provider, out string error) { 
			// Cleared first so that a null factory without an exception returns null with empty
			// error text.
			error = "";
			try {
				DbProviderFactory factory = RowEnumerator.b<string>(provider, '\\', 27) as DbProviderFactory;
				if (factory != null) { 
					return TextBuffer.CreateConnection<DbProviderFactory>(factory, 761, '˚') as DbConnection; 
				}
			}
			catch (Exception ex) { 
				// The exception is turned into text rather than rethrown. CreateConnection2 puts
				// that text in its own exception.
				error = TextBuffer.GetErrorMessage<Exception>(ex, 'Ć', 355); 
			}
			return null; 
		}
		/// <summary>
		/// The seven virtual answers are read only on the first call. An override whose answer
		/// changes later is not seen by quoting or rendering.
		/// </summary>
		public virtual QuoteStyle GetSyntax() {
			if (quoteStyle == null) {
				quoteStyle = new QuoteStyle(GetIdentifierFormat(), GetParameterPrefix(), SupportsNationalStrings(), RequiresParameterPrefix(), SupportsTransactions(), RequiresSchemaPrefix(), UsesUnicodePrefix()); 
			}
			return quoteStyle;
		}
		public bool IsInitialized() {
			return this.initialized;
		}
		/// <summary>
		/// 根据连接字符串的映射获得具体相关对象
		/// </summary>
		/// <param name="provider"></param>
		/// <returns></returns>
		public static SqlDialect GetDialectForProvider(string provider) {
			// Returns null when the key is not registered. Otherwise it returns a new instance, so
			// the registered prototype's cachedConnectionString and quoteStyle stay untouched.
			SqlDialect dialect = dialects.Lookup(AccessTypeMapper.FormatUpperName<string>(provider, 969, '\u0382')) as SqlDialect;
			if (dialect != null) { 
				dialect = dialect.CreateDialect(); 
			}
			return dialect; 
		}
		#endregion Queryr方法
		
		#region Abstracttr方法
		
		/// <summary>
		/// 获得数据库类型
		/// </summary>
		/// <returns></returns>
		public abstract string GetProviderName();
		/// <summary>
		/// int类型
		/// </summary>
		/// <returns></returns>
		public abstract string GetIntTypeName();
		/// <summary>
		/// byte类型
		/// </summary>
		/// <returns></returns>
		public abstract string GetTinyIntTypeName();
		/// <summary>
		/// bool类型
		/// </summary>
		/// <returns></returns>
		public abstract string GetBitTypeName();
		/// <summary>
		/// bigint类型
		/// </summary>
		/// <returns></returns>
		public abstract string GetBigIntTypeName();
		/// <summary>
		/// double或float类型
		/// </summary>
		/// <returns></returns>
		public abstract string GetFloatTypeName();
		/// <summary>
		/// Upper bound applied to precision in GetDecimalTypeName. It is also the default upper
		/// bound for scale through GetMaxDecimalPrecision.
		/// </summary>
		protected internal abstract int GetMaxPrecision();
		public abstract string GetTimeTypeName();
		/// <summary>
		/// datetime
		/// </summary>
		/// <returns></returns>
		public abstract string GetDateTimeTypeName();
		/// <summary>
		/// varchar,nvchar类型
		/// </summary>
		/// <param name="length"></param>
		/// <returns></returns>
		public abstract string GetVarCharTypeName(int length);
		/// <summary>
		/// These three flags are passed positionally to the QuoteStyle constructor in GetSyntax.
		/// </summary>
		public abstract bool SupportsNationalStrings();
		public abstract bool RequiresParameterPrefix();
		public abstract bool SupportsTransactions();
		/// <summary>
		/// 重命名sql
		/// </summary>
		/// <param name="oldName"></param>
		/// <param name="newName"></param>
		/// <returns></returns>
		public abstract string GetRenameSql(string oldName, string newName);
		/// <summary>
		/// Must return a new instance; GetDialectForProvider relies on it to avoid handing out the
		/// shared prototype.
		/// </summary>
		protected internal abstract SqlDialect CreateDialect();
		#endregion Abstracttr方法

		#region Virtualtr方法
		
		/// <summary>
		/// 分割标识名称
		/// </summary>
		/// <returns></returns>
		public virtual string GetIdentifierFormat() { 
			// A format pattern with a {0} slot for the identifier; the default wraps names in
			// double quotes.
			return "\"{0}\""; 
		}
		/// <summary>
		/// The default passes values through unchanged. SQL Server overrides it to range-check
		/// dates.
		/// </summary>
		public virtual object ConvertParameterValue(object value, DbType dbType) { 
			return value; 
		}
		/// <summary>
		/// 和上一个向对应，某些数据库如Oracle的导DbType与Net的存在数据类型不一致的情况
		/// </summary>
		/// <param name="dbType"></param>
		/// <returns></returns>
		public virtual DbType MapDbType(DbType dbType) { 
			return dbType; 
		}
		/// <summary>
		/// decimal类型
		/// </summary>
		/// <param name="precision"></param>
		/// <param name="scale"></param>
		/// <returns></returns>
		public virtual string GetDecimalTypeName(int precision, int scale) { 
			// Clamps in a fixed order: precision into 1..GetMaxPrecision, then scale into
			// 0..GetMaxDecimalPrecision, then scale to at most precision. On SQL Server (50, -2)
			// becomes (38, 0), and (5, 10) becomes (5, 5). On MySQL (70, 40) becomes (65, 30).
			if (precision < 1) { 
				precision = 1; 
			}
			if (precision > GetMaxPrecision()) { 
				precision = GetMaxPrecision(); 
			}
			if (scale < 0) { 
				scale = 0; 
			}
			if (scale > GetMaxDecimalPrecision()) { 
				scale = GetMaxDecimalPrecision(); 
			}
			if (scale > precision) { 
				scale = precision; 
			}
			return Condition.ConcatValues(new object[] { "decimal(", precision, ", ", scale, ")" }, 648, 'ʪ'); 
		}
		/// <summary>
		/// 数据库自增主键类型
		/// </summary>
		/// <returns></returns>
		public virtual string GetAutoIncrementClause() { 
			// The leading and trailing spaces let callers place the clause directly between a
			// column name and the next text.
			return " INTEGER Primary Key AUTOINCREMENT "; 
		}
		/// <summary>
		/// decimal的精度
		/// </summary>
		/// <returns></returns>
		protected internal virtual int GetMaxDecimalPrecision() { 
			// MySQL overrides this to 30, so there scale can be lower than precision's limit of
			// 65.
			return GetMaxPrecision(); 
		}
		public virtual bool SupportsOutputParameters() { 
			return true; 
		}
		public virtual bool SupportsPaging() { 
			return true; 
		}
		public virtual bool SupportsAliases() { 
			return true; 
		}
		public virtual bool RequiresSchemaPrefix() { 
			return false; 
		}
		public virtual bool UsesUnicodePrefix() { 
			return false; 
		}
		public virtual string GetParameterPrefix() { 
			return "@"; 
		}
		/// <summary>
		/// 根据分页的语句解析具体的分页等语句
		/// </summary>
		/// <param name="statement"></param>
		/// <returns></returns>
		public virtual string GetPagedSql(SqlStatement statement) { 
			// The default renders the statement with this dialect's syntax and does no paging
			// rewrite. SQL Server and Oracle override it.
			return statement.Render(this.GetSyntax()); 
		}
		#endregion Virtualtr方法
		
		#region Constructortr方法
		protected SqlDialect() { 
			this.initialized = false;
			// An empty array makes the Names.Length checks in GetConnectionString and
			// CreateConnection false instead of failing on null.
			fallbackProviders.Names = new string[0];
		}
		#endregion Constructortr方法
		
	}

	//具体实现负责对每一种类型的封装
	#region SqlServer数据库
	internal sealed class SqlServerDialect : SqlDialect {
		
		/// <summary>
		/// Bounds used by ConvertParameterValue for Date, DateTime and DateTimeOffset parameters
		/// holding a DateTime.
		/// </summary>
		public static DateTime MaxDateTime = new DateTime(9999, 12, 31, 23, 59, 59, 0);
		public static DateTime MinDateTime = new DateTime(1753, 1, 1, 0, 0, 0, 0);
		
		#region Constructorb方法
		public SqlServerDialect() {
		}
		#endregion Constructorb方法

		#region Virtualb方法
		public override string GetDateTimeTypeName() { 
			return "datetime"; 
		}
		public override string GetFloatTypeName() { 
			return "float"; 
		}
		public override string GetBigIntTypeName() { 
			return "bigint"; 
		}
		protected internal override int GetMaxPrecision() { 
			return 38; 
		}
		public override string GetTimeTypeName() { 
			return "time"; 
		}
		
		public override string GetIntTypeName() { 
			return "int"; 
		}
		public override string GetTinyIntTypeName() { 
			return "tinyint"; 
		}
		public override string GetBitTypeName() { 
			return "bit"; 
		}
		/// <summary>
		/// Lengths above 4000 switch to the unbounded nvarchar(max) type.
		/// </summary>
		public override string GetVarCharTypeName(int length) { 
			if (length > 4000) { 
				return "nvarchar(max)";
			}
			return Community.CsharpSqlite.SQLiteClient.SqliteSyntaxException.e<object, object, object>("nvarchar(", length, ")", '̲', 880); 
		}
		public override string GetAutoIncrementClause() { 
			return " INT IDENTITY(1,1) Primary Key "; 
		}
		public override string GetProviderName() { 
			return "System.Data.SqlClient"; 
		}
		public override bool SupportsNationalStrings() { 
			return false; 
		}
		public override bool RequiresParameterPrefix() { 
			return true; 
		}
		public override bool SupportsTransactions() { 
			return false; 
		}
		public override string GetIdentifierFormat() { 
			return "[{0}]"; 
		}
		protected internal override SqlDialect CreateDialect() { 
			return new SqlServerDialect(); 
		}
		/// <summary>
		/// Only DateTime values are checked; other values and other DbTypes are returned unchanged.
		/// An out-of-range date becomes null when IsInitialized() is true, and otherwise throws.
		/// </summary>
		public override object ConvertParameterValue(object value, DbType dbType) { 
			switch (dbType) {
			case DbType.Date:
			case DbType.DateTime:
			case DbType.DateTimeOffset:
				if (value is DateTime) { 
					DateTime date = (DateTime)value;
					if (MelmeTro.DbOps.ListTables.IsDateAfter(date, MaxDateTime, 'Ź', 'ž') || Community.CsharpSqlite.SQLiteClient.SqliteTransaction.IsEarlierThan(date, MinDateTime, 612, 554)) { 
						if (IsInitialized()) { 
							return null; 
						}
						throw Messages.Error("SqlException", "Value [{0}] does not fall within the expected range,", new object[] { value.ToString() }); 
					} 
				}
				break;
			}
			return value; 
		}
		/// <summary>
		/// Emits sp_rename with both names bracket-quoted by this dialect's syntax.
		/// </summary>
		public override string GetRenameSql(string oldName, string newName) { 
			TextBuffer buffer = new TextBuffer();
			buffer.Append("sp_rename ");
			buffer.Append(this.GetSyntax().QuoteIdentifier(oldName));
			buffer.Append(",");
			buffer.Append(this.GetSyntax().QuoteIdentifier(newName));
			return Community.CsharpSqlite.SQLiteClient.SqliteSyntaxException.P<object>(buffer, 407, 'Ǐ');
		}
		/// <summary>
		/// 有orderby的先执行，在执行limit
		/// </summary>
		/// <param name="statement"></param>
		/// <returns></returns>
		public override string GetPagedSql(SqlStatement statement) { 
			// Passes countRemaining as true, so a short last page does not repeat rows from the
			// page before.
			return BuildTopNSql(statement, this.GetSyntax(), true); 
		}
		/// <summary>
		/// The statement is rewritten only when Limit and Offset are both positive; otherwise it is
		/// rendered as is. The rewrite needs at least one ORDER BY column and throws without one.
		/// </summary>
		internal static string BuildTopNSql(SqlStatement statement, QuoteStyle style, bool countRemaining = false) {
			SelectQuery2 select = statement.GetSelect();
			if (select == null || select.Limit <= 0 || select.Offset <= 0) { 
				return statement.Render(style); 
			}
			if (statement.GetSelect().OrderBy.Count() <= 0) { 
				throw DbErrors.Create(403); 
			}
			DomainContext order = (DomainContext)select.OrderBy.GetAt(0);
			string column = style.QuoteIdentifier(order.SourceName);
			// The first ORDER BY column decides direction. The middle query sorts it the opposite
			// way and the outer query sorts it back, so the last rows of the inner set come out in
			// the requested order. With countRemaining (SQL Server) the middle TOP is the number of
			// rows left after the offset, so a short last page holds no rows of the page before; Access
			// takes no query in TOP.
			bool ascending = order.Listener == default(EventSink);
			// Example with Offset 20 and Limit 10: the inner query renders with Limit 30. With
			// countRemaining, the middle TOP is COUNT(*) - 20; with 25 rows that is 5. The outer
			// TOP 10 then returns those 5 rows in the requested order.
			int offset = select.Offset;
			int limit = select.Limit;
			select.Limit += offset;
			// Rendered while Limit temporarily holds limit + offset. Without countRemaining, the
			// middle TOP is just limit.
			string inner = statement.Render(style);
			string sql = Condition.ConcatValues(new object[] {
				"SELECT TOP ",
				limit,
				" * FROM (SELECT TOP ",
				countRemaining ? "(SELECT CASE WHEN COUNT(*) > " + offset + " THEN COUNT(*) - " + offset + " ELSE 0 END FROM (" + inner + ") C)" : limit.ToString(),
				" * FROM (",
				inner,
				") M ORDER BY ",
				column,
				ascending ? " DESC " : " ASC ",
				") N ORDER BY ",
				column,
				ascending ? " ASC " : " DESC "
			}, 519, 'ȥ');
			// Puts the original Limit back, because the statement's select object was changed in
			// place before rendering.
			select.Limit = limit;
			return sql; 
		}
		#endregion Virtualb方法
	}
	#endregion SqlServer数据库
		
	#region MySql数据库
	/// <summary>
	/// MySQL dialect: backtick quoting, no parameter prefix, transactions reported as supported,
	/// and a decimal scale limit lower than its precision limit.
	/// </summary>
	internal sealed class MySqlDialect : SqlDialect {
		
		#region Constructorh方法
		public MySqlDialect() {
		}
		#endregion Constructorh方法

		#region Virtualh方法
		public override string GetProviderName() { 
			return "MySql.Data.MySqlClient"; 
		}
		public override string GetAutoIncrementClause() { 
			return " INTEGER PRIMARY KEY AUTO_INCREMENT "; 
		}
		public override string GetDateTimeTypeName() { 
			return "datetime"; 
		}
		public override string GetTimeTypeName() { 
			return "time"; 
		}
		public override string GetFloatTypeName() { 
			return "double"; 
		}
		/// <summary>
		/// GetDecimalTypeName clamps precision to 65 here, while GetMaxDecimalPrecision clamps
		/// scale to 30.
		/// </summary>
		protected internal override int GetMaxPrecision() { 
			return 65; 
		}
		protected internal override int GetMaxDecimalPrecision() { 
			return 30; 
		}
		public override string GetBigIntTypeName() { 
			return "bigint"; 
		}
		public override string GetIntTypeName() { 
			return "int"; 
		}
		public override string GetTinyIntTypeName() { 
			return "tinyint"; 
		}
		public override string GetBitTypeName() { 
			return "bit"; 
		}
		/// <summary>
		/// Lengths above 255 switch to longtext.
		/// </summary>
		public override string GetVarCharTypeName(int length) { 
			if (length > 255) { 
				return "longtext";
			}
			return Community.CsharpSqlite.SQLiteClient.SqliteSyntaxException.e<object, object, object>("varchar(", length, ")", 'ϝ', 927); 
		}
		public override string GetIdentifierFormat() { 
			return "`{0}`"; 
		}
		/// <summary>
		/// Reuses the shared RENAME TABLE builder, but quotes with this dialect's backticks.
		/// </summary>
		public override string GetRenameSql(string oldName, string newName) { 
			return OracleDialect.BuildRenameSql(oldName, newName, this.GetSyntax()); 
		}
		protected internal override SqlDialect CreateDialect() { 
			return new MySqlDialect(); 
		}
		public override bool SupportsNationalStrings() { 
			return true; 
		}
		public override bool RequiresParameterPrefix() { 
			return false; 
		}
		public override bool SupportsTransactions() { 
			return true; 
		}
		#endregion Virtualh方法
	}
	#endregion MySql数据库
		
	#region Oracle数据库
	/// <summary>
	/// Oracle dialect: integer, bit and float columns all map to Number, ':' parameter prefix,
	/// schema prefix required, and ROWNUM-based paging.
	/// </summary>
	internal class OracleDialect : SqlDialect {
		
		#region Constructors方法
		public OracleDialect() {
		}
		#endregion Constructors方法

		#region Virtuals方法
		/// <summary>
		/// Both date-time and time columns map to TIMESTAMP.
		/// </summary>
		public override string GetDateTimeTypeName() { 
			return "TIMESTAMP"; 
		}
		public override string GetTimeTypeName() { 
			return "TIMESTAMP"; 
		}
		public override string GetFloatTypeName() { 
			return "Number"; 
		}
		protected internal override int GetMaxPrecision() { 
			return 31; 
		}
		public override string GetBigIntTypeName() { 
			return "Number"; 
		}
		public override string GetIntTypeName() { 
			return "Number"; 
		}
		public override string GetTinyIntTypeName() { 
			return "Number"; 
		}
		public override string GetBitTypeName() { 
			return "Number"; 
		}
		/// <summary>
		/// Lengths above 4000 switch to CLOB.
		/// </summary>
		public override string GetVarCharTypeName(int length) { 
			if (length > 4000) { 
				return "CLOB";
			}
			return Community.CsharpSqlite.SQLiteClient.SqliteSyntaxException.e<object, object, object>("VARCHAR2(", length, ")", 'H', 10); 
		}
		public override string GetParameterPrefix() { 
			return ":"; 
		}
		public override bool RequiresSchemaPrefix() { 
			return true; 
		}
		public override bool SupportsNationalStrings() { 
			return false; 
		}
		public override bool RequiresParameterPrefix() { 
			return false; 
		}
		public override bool SupportsTransactions() { 
			return false; 
		}
		public override DbType MapDbType(DbType dbType) { 
			if (dbType == DbType.Boolean) { 
				return DbType.Int32;
			}
			return dbType; 
		}
		public override string GetProviderName() { 
			return "Oracle.DataAccess.Client"; 
		}
		protected internal override SqlDialect CreateDialect() { 
			return new OracleDialect(); 
		}
		/// <summary>
		/// Uses the ROWNUM wrapper shared through BuildPagedSql.
		/// </summary>
		public override string GetPagedSql(SqlStatement statement) { 
			return BuildPagedSql(statement, this.GetSyntax()); 
		}
		public override string GetRenameSql(string oldName, string newName) { 
			return "ALTER TABLE " + this.GetSyntax().QuoteIdentifier(oldName) + " RENAME TO " + this.GetSyntax().QuoteIdentifier(newName); 
		}
		#endregion Virtuals方法

		#region か鸅s方法
		/// <summary>
		/// Builds a RENAME TABLE statement with names quoted by the style it is given. MySQL calls
		/// it with its own syntax.
		/// </summary>
		internal static string BuildRenameSql(string oldName, string newName, QuoteStyle style) {
			TextBuffer buffer = new TextBuffer();
			buffer.Append("RENAME TABLE ");
			buffer.Append(style.QuoteIdentifier(oldName));
			buffer.Append(" TO ");
			buffer.Append(style.QuoteIdentifier(newName));
			return Community.CsharpSqlite.SQLiteClient.SqliteSyntaxException.P<object>(buffer, 550, 'ɾ'); 
		}
		/// <summary>
		/// The template's {0} receives the rendered statement and {1} a row_number condition. With
		/// Offset 20 and Limit 10 the condition is "&gt; 20 and row_number &lt;= 30". Offset 20
		/// alone gives "&gt; 20", and Limit 10 alone gives "&lt;= 10". When there is neither, or no
		/// select, the statement is rendered without the wrapper.
		/// </summary>
		internal static string BuildPagedSql(SqlStatement statement, QuoteStyle style) {
			SelectQuery2 select = statement.GetSelect();
			if (select != null) { 
				string sql = "SELECT * FROM ( SELECT sql.*, rownum row_number FROM ({0}) sql ) WHERE row_number {1}";
				if (select.Limit > 0 && select.Offset > 0) { 
					string range = Condition.ConcatValues(new object[] { "> ", select.Offset, " and row_number <= ", select.Limit + select.Offset }, 224, 'Â');
					return InputHelper.FormatArgs(sql, new string[] { statement.Render(style), range }); 
				}
				if (select.Limit > 0 || select.Offset > 0) { 
					if (select.Offset > 0) { 
						string lower = MelmeTro.DbOps.ListViews.ConcatToString<object, object>("> ", select.Offset, '͡', '̠');
						return InputHelper.FormatArgs(sql, new string[] { statement.Render(style), lower }); 
					}
					if (select.Limit > 0) { 
						string upper = MelmeTro.DbOps.ListViews.ConcatToString<object, object>("<= ", select.Limit, '͈', '̉');
						sql = InputHelper.FormatArgs(sql, new string[] { statement.Render(style), upper }); 
					}
					// Reaching this line means Offset was not positive, so Limit was, and sql
					// already holds the filled template.
					return sql; 
				} 
			}
			return statement.Render(style); 
		}
		#endregion か鸅s方法

		/// <summary>
		/// True only for characters for which char.IsLetterOrDigit is true, so '_' or '$' returns
		/// false.
		/// </summary>
		internal static bool IsIdentifierCharacter(char value, int reserved1, int reserved2) {
			return char.IsLetterOrDigit(value);
		}
	}
	#endregion Oracle数据库
}
