/*
 * Wraps an ADO.NET provider name so callers can open connections and attach typed parameters to
 * commands. GetConnection builds a provider factory through CreateFactory, creates the connection,
 * and records in providerType which path succeeded. For the SQLite provider name, any failure
 * falls back to a managed SQLite client connection. AddParam maps a QueryParameter's type code to
 * a DbType and value, then gets the DbParameter from CreateParameter, which reuses the factory or
 * builds it if GetConnection has not run.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Reflection;
using DbOperations;

namespace MelmeTro.DbOps
{
	/// <summary>
	/// Data provider, allows to get connections and create params
	/// </summary>
	public class DataProvider
	{
		/// <summary>
		/// Type codes compared against QueryParameter.GetSize() in AddParam; a code outside this
		/// set matches no case, so the parameter is sent as a String holding DBNull.
		/// </summary>
		private const int PARAM_STRING = 1;
		private const int PARAM_INTEGER = 2;
		private const int PARAM_DOUBLE = 3;
		private const int PARAM_BOOLEAN = 4;
		private const int PARAM_DATETIME = 5;
		private const int PARAM_BLOB = 6;
		private const int PARAM_NULL = 7;
		private const int PARAM_DATE = 8;
		private const int PARAM_TIME = 9;
		private const int PARAM_INTEGER64 = 14;

		int providerType = 0;	// 0 - unknown, 1 - SQLite, 2 - other

		/// <summary>
		/// Built lazily by CreateFactory and shared by GetConnection and CreateParameter.
		/// </summary>
		DbProviderFactory factory = null;

		string provider = "";

		/// <summary>
		/// Creates new instance of data provider
		/// </summary>
		/// <param name="provider">Database provider</param>
		public DataProvider( string provider )
		{
			this.provider = provider;
			this.providerType = 0;
		}

		/// <summary>
		/// Creates a <see cref="DbConnection"/>.
		/// </summary>
		public DbConnection GetConnection()
		{
			DbConnection con = null;

			try
			{
				CreateFactory( );

				// ToLower makes the provider name match case-insensitively here and in every later
				// check.
				if ( provider.ToLower( ).Equals( "system.data.sqlite" ) )
				{
					Assembly assembly = Assembly.LoadWithPartialName( "System.Data.SQLite" );

					Type sqliteConnectionType = assembly.GetType( "System.Data.SQLite.SQLiteConnection", true, true );

					try
					{
						// Tries a constructor taking a string and a bool first, then the
						// parameterless one if that call throws.
						con = (DbConnection) Activator.CreateInstance( sqliteConnectionType, new object[] { "", true } );
					}
					catch ( Exception )
					{
						con = (DbConnection) Activator.CreateInstance( sqliteConnectionType );
					}
				}
				else
				{
					con = factory.CreateConnection( );
				}

				if ( con == null )
				{
					throw new Exception( "Unable to create connection for provider \"" + provider + "\"." );
				}

				// Reached only when the factory or SQLite assembly path produced a non-null
				// connection.
				providerType = 2;
			}
			catch ( Exception ex )
			{
				// Only for the SQLite name, any exception above switches to the managed SQLite
				// client and sets providerType to 1; other providers rethrow.
				if ( provider.ToLower( ).Equals( "system.data.sqlite" ) )
				{
					providerType = 1;
					con = new Community.CsharpSqlite.SQLiteClient.SqliteConnection( );
				}
				else
				{
					throw ex;
				}
			}

			return con;
		}

		/// <summary>
		/// Obtains provider type.
		/// </summary>
		public int GetProviderType( )
		{
			return providerType;
		}

		/// <summary>
		/// Adds new command parameter.
		/// </summary>
		/// 
		/// <param name="command">Database command</param>
		/// <param name="param">Parameter to add to the command</param>
		/// <param name="index">Parameter's index</param>
		public void AddParam( IDbCommand command, QueryParameter param, int index )
		{
			if ( command != null )
			{
				DbType type = DbType.String;
				object v = null;

				switch ( param.GetSize( ) )
				{
					case PARAM_STRING:
						type = DbType.String;
						v = param.GetStringValue( );
						break;
					case PARAM_INTEGER:
						type = DbType.Int32;
						v = param.GetIntValue( );
						break;
					case PARAM_INTEGER64:
						type = DbType.Int64;
						v = param.GetLongValue( );
						break;
					case PARAM_DOUBLE:
						type = DbType.Double;
						v = param.GetDoubleValue( );
						break;
					case PARAM_BOOLEAN:
						// The Boolean, blob and null codes keep the String type and a null value,
						// which becomes DBNull below.
						break;
					case PARAM_BLOB:
						break;
					case PARAM_DATETIME:
						type = DbType.DateTime;
						v = param.FormatDateTime( "yyyy-MM-dd HH:mm:ss.fff" );
						break;
					case PARAM_NULL:
						break;
					case PARAM_DATE:
						type = DbType.Date;
						v = param.FormatDateTime( "yyyy-MM-dd" );
						break;
					case PARAM_TIME:
						type = DbType.Time;
						v = param.FormatDateTime( "" );
						break;
				}

				DbParameter sqlParam = CreateParameter( param.GetName( ) );

				sqlParam.DbType = type;
				// The value is set only for input parameters, so an output parameter, for example,
				// keeps no value and the next check gives it DBNull.
				sqlParam.Direction = (ParameterDirection) param.GetOrdinal( );

				if ( sqlParam.Direction == ParameterDirection.Input )
				{
					sqlParam.Value = v;
				}

				if ( sqlParam.Value == null )
				{
					sqlParam.Value = DBNull.Value;
				}

				// A positive result becomes Size, so 50 sets Size to 50; zero or less leaves the
				// provider default.
				if ( param.GetDirection( ) > 0 )
				{
					sqlParam.Size = param.GetDirection( );
				}

				command.Parameters.Add(sqlParam);
			}
		}

		/// <summary>
		/// Create provider.
		/// </summary>
		private void CreateFactory( )
		{
			if ( provider.ToLower( ).Equals( "system.data.sqlite" ) )
			{
				Assembly assembly = Assembly.LoadWithPartialName( "System.Data.SQLite" );

				// With throwOnError false, a missing type gives null and CreateInstance then
				// throws, which the fallback in GetConnection catches.
				Type sqliteAdapterType = assembly.GetType( "System.Data.SQLite.SQLiteFactory", false, true);

				factory = (DbProviderFactory) Activator.CreateInstance( sqliteAdapterType );
			}
			else
			{
				factory = DbProviderFactories.GetFactory( provider );
			}

			if ( factory == null )
			{
				throw new Exception( "Unable to create instance of provider \"" + provider + "\"." );
			}
		}

		/// <summary>
		/// Create parameter for provider.
		/// </summary>
		/// <param name="name">Parameter's name</param>
		private DbParameter CreateParameter( string name )
		{
			DbParameter param = null;

			try
			{
				if ( factory == null )
				{
					CreateFactory( );
				}

				param = factory.CreateParameter( );

				param.ParameterName = name;

				return param;
			}
			catch ( Exception ex )
			{
				if ( provider.ToLower( ).Equals( "system.data.sqlite" ) )
				{
					param = new Community.CsharpSqlite.SQLiteClient.SqliteParameter( );

					// The fallback client gets an @ prefix, while factory-made parameters keep the
					// name unchanged.
					param.ParameterName = "@" + name;

					return param;
				}
				else
				{
					throw ex;
				}
			}
		}

		internal static long GetStreamLength(System.IO.Stream stream, int reserved1, int reserved2)
		{
			return stream.Length;
		}

		/// <summary>
		/// The DbCommand constraint lets any provider's command type be passed without a cast.
		/// </summary>
		internal static DbParameterCollection GetParameters<T0>(T0 command, int reserved1, int reserved2) where T0 : DbCommand
		{
			return command.Parameters;
		}
	}
}
